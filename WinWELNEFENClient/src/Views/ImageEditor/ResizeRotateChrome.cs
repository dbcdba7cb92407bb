/*
 * Declares a control with no visuals of its own; its appearance comes from a style keyed to its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WinWELNEFENClient.Views.ImageEditor
{
    public class ResizeRotateChrome : Control
    {
        //---------------------------------------------------------------------
        #region Constructors
        //---------------------------------------------------------------------
        static ResizeRotateChrome()
        {
            // Overriding the default style key makes WPF look up a style for ResizeRotateChrome
            // instead of Control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome), new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
        }
        #endregion     
    }
}
