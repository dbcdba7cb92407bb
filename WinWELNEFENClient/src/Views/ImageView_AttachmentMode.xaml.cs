/*
 * Code-behind for a user control that hands its data context to LayoutRoot only when that context
 * is exactly an AttachmentViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using Xceed.Wpf.Toolkit;

namespace WinWELNEFENClient.Views
{
    public partial class ImageView_AttachmentMode : UserControl
    {
        public ImageView_AttachmentMode()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AttachmentViewModel viewModel = null;
            // The exact type comparison rejects subclasses, so for them and for null LayoutRoot
            // keeps whatever context it had before.
            if (this.DataContext != null && this.DataContext.GetType() == typeof(AttachmentViewModel))
            {
                viewModel = (AttachmentViewModel)this.DataContext;
                this.LayoutRoot.DataContext = viewModel;
            }
        }
    }
}
