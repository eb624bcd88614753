using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RalleVan
{
    public class RadioBoolToIntConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The parameter is the radio button's integer, as text. The button is checked when it
            // equals the bound value, and int.Parse throws if the text is not an integer.
            return ((int)value) == int.Parse(parameter.ToString());
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Returns the parameter unchanged, still as its original text or object rather than an
            // int.
            return parameter;
        }

    }
}
