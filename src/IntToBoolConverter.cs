using System;
using System.Windows.Data;

namespace CaltaTo.Pages
{
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntToBoolConverter : IValueConverter

    {

        /// <summary>
        /// The parameter names the value a radio stands for: "2", "3" or "5". Any other value acts
        /// as "2". A null parameter throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int s = (int)value;
            switch (parameter.ToString())
            {
                case "2":
                    return s == 2;
                case "3":
                    return s == 3;
                case "5":
                    return s == 5;
                default:
                    return s == 2;
            }
        }

        /// <summary>
        /// A checked radio yields its parameter as an int, so "5" gives 5. Unchecking leaves the
        /// source as it is, so the radio checked in its place keeps its value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool s = (bool)value;
            if (s)
            {
                return System.Convert.ToInt32(parameter);
            }
            else
            {
                return Binding.DoNothing;
            }
        }
    }
}
