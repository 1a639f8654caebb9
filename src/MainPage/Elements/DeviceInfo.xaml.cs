/*
 * Inverts a boolean binding for tooltip display: true becomes false and false becomes true, with
 * null mapped to false.
 */
using System;
using System.Windows.Data;

namespace TaldeNo.MainPage.Elements;

public class ToolTipVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
            return false;

        // A non-null value that is not a bool throws InvalidCastException.
        return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
