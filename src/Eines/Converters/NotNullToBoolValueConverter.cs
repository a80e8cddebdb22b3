using System;
using System.Windows.Data;

namespace ODB_UI.Eines.Converters;

/// <summary>
/// Returns false for null and true for any other value, including empty strings and zero.
/// </summary>
[ValueConversion(typeof(object), typeof(bool))]
public class NotNullToBoolValueConverter : System.Windows.Data.IValueConverter
{
    #region Implementation of IValueConverter

    /// <summary>
    ///     Converteix un objecte a "true" si és diferent a null
    /// </summary>
    /// <returns>
    ///     A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    /// <param name="value">
    ///     The value produced by the binding source.
    /// </param>
    /// <param name="targetType">
    ///     The type of the binding target property.
    /// </param>
    /// <param name="parameter">
    ///     The converter parameter to use.
    /// </param>
    /// <param name="culture">
    ///     The culture to use in the converter.
    /// </param>
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value != null;
    }

    /// <summary>
    ///     Converts a value.
    /// </summary>
    /// <returns>
    ///      Retorna el mateix valor per tal de no fer-lo servir en ambdues direccions
    /// </returns>
    /// <param name="value">
    ///     The value that is produced by the binding target.
    /// </param>
    /// <param name="targetType">
    ///     The type to convert to.
    /// </param>
    /// <param name="parameter">
    ///     The converter parameter to use.
    /// </param>
    /// <param name="culture">
    ///     The culture to use in the converter.
    /// </param>
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Passes the value back unchanged rather than trying to rebuild the source.
        return value;
    }

    #endregion
}
