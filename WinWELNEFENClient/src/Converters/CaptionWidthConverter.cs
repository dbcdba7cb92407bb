/*
 * Binding converter that halves a width, so a double 300 becomes 150. A value that isn't a boxed
 * double fails the cast and is returned unchanged; converting back is not supported.
 */
namespace WinWELNEFENClient.Converters {
   using System;
   using System.Windows;
   using System.Globalization;
   using System.Windows.Data;

   public class CaptionWidthConverter : IValueConverter {

      // output = input / 2
      object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) {
         try {
            double width = ((double)value) / 2;
            return width;
         }
         catch (Exception) {
            return value;
         }
      }

      object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
         throw new NotImplementedException();
      }
   }
}
