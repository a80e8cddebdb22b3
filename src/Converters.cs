using System;
using System.Windows.Data;

namespace ODB_UI
{
    // Classe per que es faci servir en el codi XAML i visibilitzar controls en funció del tipus de màquina.
    [ValueConversion(typeof(bool), typeof(bool))]
    public class Converters : IValueConverter
    {
        /// <summary>
        /// Only the exact, case-sensitive string "MXP" gives "Visible"; null or any other text
        /// collapses the control.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // El binding no fa servir el tipus real de la màquina, sinó una substitució que ho converteix, pertant aquesta condició funciona amb l'expressió "MXP" ja substituida.
            if ((string)value == "MXP") return "Visible";
            else return "Collapsed";
        }

        /// <summary>
        /// Same pattern as Convert but keyed on "P&amp;P"; a non-string value throws on the cast.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // El binding no fa servir el tipus real de la màquina, sinó una substitució que ho converteix, pertant aquesta condició funciona amb l'expressió "P&P" ja substituida.
            if ((string)value == "P&P") return "Visible";
            else return "Collapsed";
        }
    }
}
