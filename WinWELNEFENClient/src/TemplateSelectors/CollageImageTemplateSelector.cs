/*
 * Chooses the WPF data template for a collage item by reading the view model's layout mode and
 * fetching the application resource whose key matches that mode. WPF calls SelectTemplate when it
 * needs a template for the item, so TemplateMode must already be set by then. A mode with no case,
 * or a key missing from the resources, yields null.
 */
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.Enums;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.TemplateSelectors
{
    public class CollageImageTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// item must be a CollageViewModel. Any other non-null object throws InvalidCastException
        /// at the cast below, while a null item returns null before the cast is reached.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (null == item) return null;

            DataTemplate dataTemplate = null;

            CollageViewModel collageViewModel = (CollageViewModel)item;
            if (null == collageViewModel) return null;

            // Each case maps one enum member to a resource key spelled the same way:
            // ThreePicTemplate2 looks up "ThreePicTemplate2". The keys are plain strings, so a
            // template renamed in XAML is not caught at compile time and only shows up as a null
            // result.
            CollageTemplateMode templateMode = collageViewModel.TemplateMode;

            switch (templateMode)
            {
                case CollageTemplateMode.OnePicTemplate:
                    // The lookup goes through Application.Current.Resources, including its merged
                    // dictionaries, not the container's own resources, so templates defined only
                    // on a window or control are not found here. An absent key gives null, which
                    // the cast passes through unchanged.
                    dataTemplate = (DataTemplate)Application.Current.Resources["OnePicTemplate"];
                    break;
                case CollageTemplateMode.TwoPicTemplate1:
                    dataTemplate = (DataTemplate)Application.Current.Resources["TwoPicTemplate1"];
                    break;
                case CollageTemplateMode.TwoPicTemplate2:
                    dataTemplate = (DataTemplate)Application.Current.Resources["TwoPicTemplate2"];
                    break;
                case CollageTemplateMode.TwoPicTemplate3:
                    dataTemplate = (DataTemplate)Application.Current.Resources["TwoPicTemplate3"];
                    break;
                case CollageTemplateMode.TwoPicTemplate4:
                    dataTemplate = (DataTemplate)Application.Current.Resources["TwoPicTemplate4"];
                    break;

                case CollageTemplateMode.ThreePicTemplate1:
                    dataTemplate = (DataTemplate)Application.Current.Resources["ThreePicTemplate1"];
                    break;
                case CollageTemplateMode.ThreePicTemplate2:
                    dataTemplate = (DataTemplate)Application.Current.Resources["ThreePicTemplate2"];
                    break;
                case CollageTemplateMode.ThreePicTemplate3:
                    dataTemplate = (DataTemplate)Application.Current.Resources["ThreePicTemplate3"];
                    break;
                case CollageTemplateMode.ThreePicTemplate4:
                    dataTemplate = (DataTemplate)Application.Current.Resources["ThreePicTemplate4"];
                    break;

                case CollageTemplateMode.FourPicTemplate1:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FourPicTemplate1"];
                    break;
                case CollageTemplateMode.FourPicTemplate2:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FourPicTemplate2"];
                    break;
                case CollageTemplateMode.FourPicTemplate3:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FourPicTemplate3"];
                    break;
                case CollageTemplateMode.FourPicTemplate4:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FourPicTemplate4"];
                    break;
                case CollageTemplateMode.FivePicTemplate1:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FivePicTemplate1"];
                    break;
                case CollageTemplateMode.FivePicTemplate2:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FivePicTemplate2"];
                    break;
                case CollageTemplateMode.FivePicTemplate3:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FivePicTemplate3"];
                    break;
                case CollageTemplateMode.FivePicTemplate4:
                    dataTemplate = (DataTemplate)Application.Current.Resources["FivePicTemplate4"];
                    break;
                // Any other mode leaves dataTemplate null, including a member added to
                // CollageTemplateMode later without a matching case here.
                default:
                    break;
            }

            // Returning null means this selector supplies no template, so none of the collage
            // layouts is applied to the item.
            return dataTemplate;
        }

       
    }
}
