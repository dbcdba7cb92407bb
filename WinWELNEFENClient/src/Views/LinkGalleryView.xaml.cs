/*
 * A WPF user control that shows a link preview for a MediaItem and opens the link on click. On a
 * data context change, it splits the item's MIMEDescription into the title and description text
 * blocks, or shows a fallback title. A click on a Border hands the item's MIMEId to the operating
 * system only when it is an absolute http or https URI. Both handlers log exceptions instead of
 * letting them escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinWELNEFENCommon.Utilities;
using System.Diagnostics;
using WinWELNEFENDataLibrary.Models;




namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for LinkGalleryView.xaml
    /// </summary>
    public partial class LinkGalleryView : UserControl
    {

        public LinkGalleryView()
        {

            this.InitializeComponent();
        }


        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            try
            {
                // The exact type comparison means a type derived from MediaItem is not handled
                // here.
                if (this.DataContext != null && this.DataContext.GetType() == typeof(MediaItem))
                {
                    var vzMediaLinkItem = (MediaItem)this.DataContext;
                    if (vzMediaLinkItem != null && !string.IsNullOrWhiteSpace(vzMediaLinkItem.MIMEDescription) && vzMediaLinkItem.MIMEDescription.Contains("Title=") && vzMediaLinkItem.MIMEDescription.Contains("Description="))
                    {

                        int index = vzMediaLinkItem.MIMEDescription.IndexOf("Description=");

                        // This assumes the text starts with "Title=" (6 characters) and that
                        // "Description=" follows it. For "Title=Foo Description=Bar", index is 10,
                        // so the title is Substring(6, 4), "Foo " with its trailing space.
                        this.LinkTitle.Text = vzMediaLinkItem.MIMEDescription.Substring(6, index - 6);

                        // The offset 12 skips "Description=", so the description is the rest of
                        // the string. In the example, that is "Bar".
                        this.LinkDescription.Text = vzMediaLinkItem.MIMEDescription.Substring(index + 12, (vzMediaLinkItem.MIMEDescription.Length - index - 12));

                    }
                    // This fallback applies when both blocks are blank after the parse step.
                    if (string.IsNullOrWhiteSpace(LinkTitle.Text) && string.IsNullOrWhiteSpace(LinkDescription.Text))
                    {
                        this.LinkTitle.Text = "No Preview Available";
                    }
                }
            }
            catch (Exception ex)
            {
                //log exception
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((sender as Border).DataContext is MediaItem)
                {
                    MediaItem mediaItem = (sender as Border).DataContext as MediaItem;
                    if (mediaItem != null && !string.IsNullOrWhiteSpace(mediaItem.MIMEId))
                    {
                        Uri linkUri;
                        // Only http and https links are opened. Other schemes and relative or
                        // malformed values are ignored.
                        if (Uri.TryCreate(mediaItem.MIMEId, UriKind.Absolute, out linkUri)
                            && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                        {
                            Process.Start(new ProcessStartInfo(mediaItem.MIMEId));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }







    }




}
