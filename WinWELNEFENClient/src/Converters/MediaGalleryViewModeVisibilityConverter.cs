/*
 * Binding converter that returns Visible when the bound gallery view mode equals the mode named by
 * the converter parameter, and Collapsed otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Converters {
    class MediaGalleryViewModeVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            Visibility visibility = Visibility.Collapsed;
            try {
                if (value != null) {
                    GalleryViewModes viewmode = (GalleryViewModes)Enum.Parse(typeof(GalleryViewModes), value.ToString());
                    // With no parameter, a null value, or text that doesn't parse as a
                    // GalleryViewModes name or number, the result stays Collapsed; parse failures
                    // are also logged.
                    if (parameter != null) {
                        GalleryViewModes matchViewMode = (GalleryViewModes)Enum.Parse(typeof(GalleryViewModes), parameter.ToString());
                        if (viewmode == matchViewMode) visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception exp) {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exp.Message.ToString()));
            }
            return (visibility);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
