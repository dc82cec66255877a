/*
 * Multiplies a double binding value by four for one-way bindings; converting back always throws.
 */
namespace Panacea.MediaPlayer
{
	using System;
	using System.Windows.Data;
	using System.Globalization;

	[ValueConversion(typeof(double), typeof(double))]
	public class HeightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
	        // The unboxing cast needs a boxed double, so an int throws InvalidCastException. For
	        // example, 25.0 becomes 100.0.
	        return ((double)value) * 4;
		}

	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	    {
	        throw new NotSupportedException();
	    }
	}
}
