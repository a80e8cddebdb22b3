/*
 * Turns a machine type key into the visible name of the matching entry in Context.TipusMaquines.
 * Null input and unknown keys both yield null, and converting back is not supported.
 */
using System;
using ODB;

namespace ODB_UI.Eines.Converters;

[System.Windows.Data.ValueConversion(typeof(string), typeof(string))]
public class TipusMaquinaToNomTipusConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null) return null;

        // Any bound object is accepted; its ToString output is used as the dictionary key.
        var str = value.ToString();

        TipusMaquina tipusMaquina;
        if (Context.TipusMaquines.TryGetValue(str, out tipusMaquina))
            return tipusMaquina.NomVisible;

        return null;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
