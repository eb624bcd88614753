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
            // Only the radio button that gets checked writes its integer; the one that unchecks
            // leaves the bound value alone.
            return (bool)value ? int.Parse(parameter.ToString()) : Binding.DoNothing;
        }

    }
}
