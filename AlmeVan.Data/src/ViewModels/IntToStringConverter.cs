/*
 * Binding converter that shows a value as text and turns edited text back into an int, returning 0
 * when the text does not parse.
 */
namespace AlmeVan.Data.ViewModels;

public class IntToStringConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value.ToString()!;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (int.TryParse(value.ToString(), out int intValue))
        {
            return intValue;
        }
        else
        {
            return 0;
        }
    }
}
