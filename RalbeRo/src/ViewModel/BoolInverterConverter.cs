/*
 * A binding converter that negates a bool in both directions, so a control can show and write back
 * the opposite of a flag. Null or any other value that is not a bool throws on the cast.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RalbeRo.ViewModel
{
    public class BoolInverterConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        #endregion
    }
}
