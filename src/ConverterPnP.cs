using System;
using System.Windows.Data;

namespace ODB_UI
{
    // Classe per que es faci servir en el codi XAML per visibilitzar controls en funció del tipus de màquina.
    [ValueConversion(typeof(bool), typeof(bool))]
    public class ConverterPnP : IValueConverter
    {
        /// <summary>
        /// Compares against "Robot" only; any other string, or null, gives "Collapsed". A
        /// non-string value throws InvalidCastException on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // El binding no fa servir el tipus real de la màquina, sinó una substitució que ho converteix, pertant aquesta condició funciona amb l'expressió "Robot" de la DB.
            if ((string)value == "Robot") return "Visible";
            else return "Collapsed";
        }

        /// <summary>
        /// Reverse direction compares against "P&amp;P" and returns a visibility string, not the
        /// bound source value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // El binding no fa servir el tipus real de la màquina, sinó una substitució que ho converteix, pertant aquesta condició funciona amb l'expressió "P&P" ja substituida.
            if ((string)value == "P&P")
            {
                // Returned as a string, not a Visibility value; the binding must convert it.
                return "Visible";
            }
            else
            {
                return "Collapsed";
            }
        }
    }

}
