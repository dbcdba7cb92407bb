/*
 * Turns a Notification into a FlowDocument for display. Convert decodes the message text with
 * MessageBodyToDecodeConverter, places it in one Run inside a 12pt paragraph, and passes that
 * paragraph to FindEmoji. FindEmoji changes the paragraph in place: it cuts matching text out of
 * Runs and inserts inline content at the same position. FindLink follows the same cut-and-insert
 * pattern for URLs, inserting Hyperlinks instead of images. Each method catches and logs its own
 * exceptions, so a paragraph left half-processed by a failure is still shown.
 */
#region Namespace Directives

using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.Models;
using System.Globalization;
using WinWELNEFENClient.Utilities;

#endregion

namespace WinWELNEFENClient.Converters
{
    /// <summary>
    /// Builds a FlowDocument from a Notification: the decoded message text in one paragraph, with
    /// known emoji codes replaced by inline images.
    /// </summary>
    class MessageTextToFlowDocumentConverter : IValueConverter
    {
        #region Private Methods

        /// <summary>
        /// For each URL match in body, walks the paragraph's top-level Runs, deletes the first copy
        /// of the match in each Run, and inserts a Hyperlink holding the match text at that spot;
        /// any exception is logged and the remaining matches are skipped.
        /// </summary>
        internal void FindLink(ref Paragraph p, string body, double fontSize)
        {
            // A match needs one of the three schemes followed by "://"; because of IgnoreCase,
            // upper-case schemes also match.
            Regex LinkRegex = new Regex(@"(http|ftp|https)://([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?",
                                RegexOptions.IgnoreCase);
            try
            {
                MatchCollection mc = LinkRegex.Matches(body);
                foreach (Match c in mc)
                {
                    // Only top-level inlines are walked, so the Run nested inside an inserted
                    // Hyperlink is not searched again and its text is never re-linked.
                    for (int i = 0; i < p.Inlines.Count; i++)
                    {
                        var b = p.Inlines.ElementAt(i);
                        if (b is Run)
                        {
                            Run r = b as Run;
                            // Every Run visited gets this font and size, whether or not it
                            // contains the match.
                            r.FontSize = fontSize;
                            r.FontFamily = new FontFamily("Segoe UI Regular");
                            string s = r.Text;
                            var cc = c.Value;
                            var tr = new TextRange(r.ContentStart, r.ContentEnd);
                            // Matching is case-insensitive, so the removed span can differ in case
                            // from the match text.
                            var start = r.Text.IndexOf(cc, StringComparison.OrdinalIgnoreCase);

                            if (start >= 0)
                            {
                                TextPointer startRef = null;
                                startRef = tr.Start.GetPositionAtOffset(start);
                                TextPointer end = tr.Start.GetPositionAtOffset(start + c.Value.Length);

                                TextRange linkRange = new TextRange(startRef, end);
                                // Clearing the range removes the URL text, leaving startRef at the
                                // point where the Hyperlink goes.
                                linkRange.Text = "";
                                Run run = new Run(c.ToString());
                                run.FontSize = fontSize;
                                run.FontFamily = new FontFamily("Segoe UI Regular");
                                // Passing startRef makes the constructor insert the Hyperlink into
                                // the paragraph at that position.
                                Hyperlink hl = new Hyperlink(run, startRef);
                                if (c.ToString().StartsWith("http://") || c.ToString().StartsWith("https://") || c.ToString().StartsWith("ftp://"))
                                {
                                    hl.NavigateUri = new Uri(c.ToString());
                                }
                                else
                                {
                                    hl.NavigateUri = new Uri("http://" + c.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Scans only bodies containing "0x"; for each emoji key, the first occurrence in each Run
        /// is cut out and an image inserted at that spot, and any error is logged and the rest
        /// skipped.
        /// </summary>
        internal void FindEmoji(ref Paragraph p, string body, EmojiHelper.EmojiIconSize emojiIconSize)
        {
            try
            {
                // Bodies without "0x" skip the whole key scan.
                if (body.Contains("0x"))
                {
                    // Each key is handled across every Run before the next key starts; text
                    // already replaced by an image is no longer in a Run, so a later key cannot
                    // match it.
                    foreach (var item in EmojiHelper.EmojiList.Keys)
                    {
                        // Inlines.Count is reread each pass because removing text and inserting
                        // the image changes the inline list during the loop.
                        for (int i = 0; i < p.Inlines.Count; i++)
                        {
                            var b = p.Inlines.ElementAt(i);
                            if (b is Run)
                            {
                                Run r = b as Run;
                                string s = r.Text;
                                var cc = item;
                                var tr = new TextRange(r.ContentStart, r.ContentEnd);
                                // Cutting out a match and inserting the image splits the Run into
                                // before and after parts. The loop reaches the after part later,
                                // so for a Run "K x K" with key K, both copies become images.
                                var start = r.Text.IndexOf(cc, StringComparison.OrdinalIgnoreCase);
                                if (start >= 0)
                                {
                                    TextPointer startRef = null;
                                    startRef = tr.Start.GetPositionAtOffset(start);
                                    // The span removed is exactly the key's length, starting at
                                    // its case-insensitive position.
                                    TextPointer end = tr.Start.GetPositionAtOffset(start + item.Length);
                                    TextRange linkRange = new TextRange(startRef, end);
                                    linkRange.Text = "";

                                    //Include the Iamge of the Emoji
                                    string image = EmojiHelper.EmojiList[item].Icon;
                                    var theImage = new Image();
                                    var theBitmapImage = new BitmapImage();
                                    // UriSource is only applied between BeginInit and EndInit, so
                                    // the image loads when EndInit runs.
                                    theBitmapImage.BeginInit();
                                    // Icon paths are resolved as application resources through the
                                    // pack URI.
                                    theBitmapImage.UriSource = new Uri(@"pack://application:,,," + image, UriKind.RelativeOrAbsolute);
                                    theBitmapImage.EndInit();
                                    theImage.Source = theBitmapImage;
                                    // Small is 16, Normal 22 and Large 32 pixels square; any other
                                    // value leaves the image at its natural size.
                                    switch (emojiIconSize)
                                    {
                                        case EmojiHelper.EmojiIconSize.Small:
                                            theImage.Width = 16;
                                            theImage.Height = 16;
                                            break;
                                        case EmojiHelper.EmojiIconSize.Large:
                                            theImage.Width = 32;
                                            theImage.Height = 32;
                                            break;
                                        case EmojiHelper.EmojiIconSize.Normal:
                                            theImage.Width = 22;
                                            theImage.Height = 22;
                                            break;
                                    }
                                    theImage.Stretch = Stretch.Fill;
                                    // The constructor inserts the image container at startRef,
                                    // where the key text was removed.
                                    InlineUIContainer imgIcon = new InlineUIContainer(theImage, startRef);
                                    // Centres the image vertically against the surrounding line of
                                    // text.
                                    imgIcon.BaselineAlignment = BaselineAlignment.Center;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message only; keys not yet processed are skipped, and changes already
                // made to the paragraph remain.
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        #endregion

        #region IValueConverter Members

        /// <summary>
        /// Always returns a document; a non-Notification value, blank text or any error yields an
        /// empty one.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Created before the try block so the caller gets a document even when decoding or
            // emoji handling throws.
            FlowDocument fd = new FlowDocument();

            try
            {
                if (value != null && value is Notification)
                {
                    Notification notification = (Notification)value;
                    if (!string.IsNullOrWhiteSpace(notification.MessageText))
                    {
                        //Get the Decode Text
                        MessageBodyToDecodeConverter messageBodyToDecodeConverter = new MessageBodyToDecodeConverter();
                        // The decoder receives the whole Notification; if it returns something
                        // other than a string, the cast throws and the result is an empty
                        // document.
                        string messageBody = (string)messageBodyToDecodeConverter.Convert(notification, typeof(string), null, CultureInfo.CurrentCulture);

                        Paragraph p = new Paragraph();
                        // Runs inherit this size; the Small emoji size used below (16 pixels)
                        // keeps images close to the 12pt text height.
                        p.FontSize = 12;
                        p.FontFamily = new FontFamily("Segoe UI Regular");
                        // The whole body starts as one Run; emoji replacement then splits it.
                        p.Inlines.Add(new Run(messageBody));
                        FindEmoji(ref p, messageBody, EmojiHelper.EmojiIconSize.Small);
                        // The paragraph is added even if FindEmoji stopped partway, so some emoji
                        // codes may still show as text.
                        fd.Blocks.Add(p);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }

            return fd;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way; binding a document back to a Notification is not
            // supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}
