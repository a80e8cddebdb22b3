using System.Collections.Generic;

namespace ODB_UI.Eines.Converters;

/// <summary>
/// True when the first value is a list of strings holding the second one, e.g. the IDs a variable
/// writes and the ID of the current variable.
/// </summary>
public class ListContainsStringMultiBindingConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return values[0] is ICollection<string> llista && values[1] is string id && llista.Contains(id);
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
