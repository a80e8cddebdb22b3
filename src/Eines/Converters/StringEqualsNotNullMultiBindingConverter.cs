/*
 * Multi-binding converter that yields true only when the first bound value is non-null and every
 * bound value equals it. Converting back is not supported.
 */
using System.Linq;

namespace ODB_UI.Eines.Converters;

public class StringEqualsNotNullMultiBindingConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (values[0] == null) return false;

        // For example, {"A","A"} gives true and {"A","B"} gives false.
        return values.All(o => object.Equals(o, values[0]));
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
