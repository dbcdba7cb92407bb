/*
 * Replaces emoji code strings in RichTextBox and TextBlock text with inline icon images, and turns
 * a FlowDocument holding such images back into plain text. ParseText starts a BackgroundWorker
 * whose DoWork moves onto the element's dispatcher to reach the paragraphs or inlines.
 * ProcessInlines then queues the actual edits on the application dispatcher at Background
 * priority, so replacement happens after ParseText has returned. Emoji are matched through
 * EmojiList, keyed by byte string, and each icon is a pack URI built from the emoji's Icon path,
 * which GetPlainText strips off again to map images back to byte strings.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;
using System.Text;

#endregion


namespace WinWELNEFENClient.Utilities
{
    public static class EmojiHelper
    {
        /// <summary>
        /// Lookup keyed by EmojiByteString, filled from SharedDataService.Emojies by the EmojiList
        /// getter.
        /// </summary>
        private static Dictionary<string, Emoji> _emojies;
        private static bool _isLoaded = false;
        /// <summary>
        /// Chooses the square size ProcessInlines gives each inserted icon: Small 16, Normal 22,
        /// Large 32.
        /// </summary>
        public enum EmojiIconSize
        {
            Normal,
            Small,
            Large
        }

        public static Dictionary<string, Emoji> EmojiList
        {
            get
            {
                // While _isLoaded is false the getter builds a new dictionary; Dictionary.Add
                // throws ArgumentException if two emojis share a byte string, and nothing here
                // catches it.
                if (!_isLoaded)
                {
                    _emojies = new Dictionary<string, Emoji>();
                    foreach (var item in SharedDataService.Emojies)
                    {
                        _emojies.Add(item.EmojiByteString, item);
                    }
                }

                return _emojies;
            }
        }

        /// <summary>
        /// Each Run adds its text, and each Image inside an InlineUIContainer adds the byte string
        /// of the emoji whose Icon equals the image URI without its pack prefix. Only Paragraph
        /// blocks are read. An unmatched image adds nothing, since FirstOrDefault gives null and
        /// appending null does nothing. Any exception ends the walk and is logged, and the text
        /// gathered so far is returned.
        /// </summary>
        public static string GetPlainText(FlowDocument doc)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                foreach (Block block in doc.Blocks)
                {
                    Paragraph p = block as Paragraph;
                    if (p != null)
                    {
                        foreach (Inline item in p.Inlines)
                        {
                            if (item is Run)
                            {
                                Run r = item as Run;
                                if (r != null)
                                {
                                    builder.Append(r.Text);
                                }
                            }

                            else if (item is InlineUIContainer)
                            {
                                InlineUIContainer container = item as InlineUIContainer;
                                if (container != null && container.Child is Image)
                                {
                                    BitmapImage bitmapImage = ((Image)(container.Child)).Source as BitmapImage;
                                    if (bitmapImage != null)
                                    {
                                        string path = bitmapImage.UriSource.ToString();
                                        path = path.Replace("pack://application:,,,", "");
                                        string emoji = SharedDataService.Emojies.Where(emo => emo.Icon == path).Select(emo => emo.EmojiByteString).FirstOrDefault();
                                        builder.Append(emoji);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "In GetPlainText -EmojiHelper StackTrace :  " + ex.StackTrace));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Same walk as the other overload, but the path comes from the string form of the Image's
        /// Source. IsEmojiPresent is only ever set to true, when any Image container is met, so the
        /// caller's starting value is kept otherwise.
        /// </summary>
        public static string GetPlainText(FlowDocument doc, ref bool IsEmojiPresent)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                foreach (Block block in doc.Blocks)
                {
                    Paragraph p = block as Paragraph;
                    if (p != null)
                    {
                        foreach (Inline item in p.Inlines)
                        {
                            if (item is Run)
                            {
                                Run r = item as Run;
                                if (r != null)
                                {
                                    builder.Append(r.Text);
                                }
                            }

                            else if (item is InlineUIContainer)
                            {
                                InlineUIContainer container = item as InlineUIContainer;
                                if (container != null && container.Child is Image)
                                {
                                    IsEmojiPresent = true;
                                    Image image = (Image)(container.Child);
                                    if (image != null)
                                    {
                                        string path = image.Source.ToString();
                                        path = path.Replace("pack://application:,,,", "");
                                        string emoji = SharedDataService.Emojies.Where(emo => emo.Icon == path).Select(emo => emo.EmojiByteString).FirstOrDefault();
                                        builder.Append(emoji);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "In GetPlainText -EmojiHelper StackTrace :  " + ex.StackTrace));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the lowest index at or after startIndex where any EmojiList key occurs and puts
        /// that key in emoticonFound; -1 with an empty string means none. Text without "0x"
        /// anywhere returns -1 without scanning. On a tie the key met first in the dictionary
        /// stays, because only a strictly smaller position replaces it. Example: keys found at 7
        /// and 3 give 3 and the second key.
        /// </summary>
        private static int FindFirstEmoticon(string text, int startIndex, out string emoticonFound)
        {
            emoticonFound = string.Empty;
            int first = -1;
            try
            {
                if (text.Contains("0x"))
                {
                    foreach (var item in EmojiList.Keys)
                    {
                        string emojiText = item;

                        int pos = text.IndexOf(emojiText, startIndex);
                        if (pos >= 0)
                        {
                            if (first < 0 || pos < first)
                            {
                                first = pos;
                                emoticonFound = emojiText;
                            }
                        } 
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "In FindFirstEmoticon -EmojiHelper StackTrace :  " + ex.StackTrace));
            }
            
            return first;
        }


        /// <summary>
        /// Runs on a background thread. The element's document is read on the element's dispatcher
        /// thread, and every document change is queued to the UI thread inside ProcessInlines.
        /// </summary>
        private static void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument == null)
                return;

            try
            {
                // The argument is the two-item array built by ParseText, element then size; any
                // other shape throws and is logged below.
                var arg = (object[])e.Argument;
                var element = (FrameworkElement)arg[0];
                if (element == null)
                    return;

                var emojiIconSize = (EmojiIconSize)arg[1];

                TextBlock txt = null;
                // A RichTextBox is tried first, then a TextBlock; any other element ends the work
                // without changes.
                RichTextBox textBox = element as RichTextBox;
                if (textBox == null)
                    txt = element as TextBlock;

                if (textBox == null && txt == null)
                    return;
                // Invoke blocks the worker until the element's own thread has walked the document,
                // since these WPF objects can only be touched on their dispatcher thread.
                element.Dispatcher.Invoke(new Action(() =>
                {
                if (textBox != null)
                {
                    FlowDocument doc = textBox.Document;
                    try
                    {
                        // Each Paragraph's inlines are passed on, and other block types are left
                        // alone; for a TextBlock null is passed as textBox because there is no
                        // caret to keep.
                        for (int i = 0; i < doc.Blocks.Count; i++)
                        {
                            Block block = doc.Blocks.ElementAt(i);
                            Paragraph p = block as Paragraph;
                            if (p != null)
                            {
                                ProcessInlines(textBox, p.Inlines, emojiIconSize);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + " Stacktrace : " + ex.StackTrace));
                    }
                }
                else
                    ProcessInlines(null, txt.Inlines, emojiIconSize);
                }));
            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "In bw_DoWork -EmojiHelper StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns at once, starting a new BackgroundWorker per call, so the icons appear some time
        /// after this method returns.
        /// </summary>
        public static void ParseText(FrameworkElement element, EmojiIconSize emojiIconSize = EmojiIconSize.Normal)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            object[] arguments = new object[] { element, emojiIconSize };
            bw.RunWorkerAsync(arguments);
        }

        /// <summary>
        /// Queues the replacement on Application.Current.Dispatcher at Background priority instead
        /// of running it, so it runs after higher-priority work such as input and rendering.
        /// </summary>
        private static void ProcessInlines(RichTextBox textBox, InlineCollection inlines, EmojiIconSize emojiIconSize = EmojiIconSize.Normal)
        {
            try
            {
                Dispatcher UIdispatcher = Application.Current.Dispatcher;

                DispatcherPriority priority = DispatcherPriority.Background;
                Action action = () =>
                {
                    try
                    {
                        // Count is re-read on every pass, so inlines added by the edits below are
                        // visited too; each visit replaces at most the first emoticon in a Run.
                        for (int i = 0; i < inlines.Count; i++)
                        {
                            Inline inline = inlines.ElementAt(i);
                            if (inline is Run)
                            {
                                Run run = inline as Run;
                                string txt = run.Text;
                                string emoticonFound = string.Empty;
                                int index = FindFirstEmoticon(txt, 0, out emoticonFound);
                                if (index >= 0)
                                {
                                    var startPosition = inline.ContentStart;
                                    // Steps one insertion position at a time until the rest of the
                                    // run begins with the emoticon, giving a pointer to its first
                                    // character.
                                    while (!startPosition.GetTextInRun(LogicalDirection.Forward).StartsWith(emoticonFound))
                                    {
                                        startPosition = startPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                                    }

                                    var endPosition = startPosition;
                                    // Steps one insertion position per character to the emoticon's
                                    // end; a 6-character key takes 6 steps.
                                    for (int j = 0; j < emoticonFound.Length; j++)
                                    {
                                        endPosition = endPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                                    }

                                    TextRange tr = new TextRange(startPosition, endPosition);
                                    var endOfEmoji = false;
                                    if (textBox != null)
                                    {
                                        // The caret is checked before the text is removed, so it
                                        // can be restored after the image once the range has
                                        // changed.
                                        endOfEmoji = textBox.CaretPosition.CompareTo(tr.End) == 0;
                                    }

                                    // Removing the text leaves startPosition at the spot where the
                                    // image is then inserted.
                                    tr.Text = string.Empty;
                                    if (!string.IsNullOrWhiteSpace(emoticonFound))
                                    {
                                        if (EmojiList.ContainsKey(emoticonFound))
                                        {
                                            string iconPath = EmojiList[emoticonFound].Icon;
                                            var image = new Image();
                                            var bitmapImage = new BitmapImage();
                                            bitmapImage.BeginInit();
                                            // The pack prefix plus Icon is the same URI form that
                                            // GetPlainText strips to map the image back to its
                                            // byte string.
                                            bitmapImage.UriSource =
                                                new Uri("pack://application:,,," + iconPath,
                                                    UriKind.RelativeOrAbsolute);
                                            bitmapImage.EndInit();

                                            image.Source = bitmapImage;
                                            switch (emojiIconSize)
                                            {
                                                case EmojiIconSize.Small:
                                                    image.Width = 16;
                                                    image.Height = 16;
                                                    break;
                                                case EmojiIconSize.Large:
                                                    image.Width = 32;
                                                    image.Height = 32;
                                                    break;
                                                case EmojiIconSize.Normal:
                                                    image.Width = 22;
                                                    image.Height = 22;
                                                    break;
                                            }

                                            image.Stretch = Stretch.Fill;
                                            // This constructor inserts the container into the
                                            // document at startPosition, so no separate Add is
                                            // needed.
                                            var run1 = new InlineUIContainer(image, startPosition);
                                            run1.BaselineAlignment = BaselineAlignment.Center;
                                        }
                                    }

                                    if (textBox != null)
                                    {
                                        if (endOfEmoji)
                                        {
                                            // Places the caret just past the new image, so typing
                                            // goes on after the emoji rather than before it.
                                            textBox.CaretPosition =
                                                startPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + "In ProcessInlines -EmojiHelper StackTrace :  " + ex.StackTrace));
                    }
                };
                // BeginInvoke returns immediately; errors inside the action are logged there, and
                // this catch only covers fetching the dispatcher and queuing.
                UIdispatcher.BeginInvoke(priority, action);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message+ " Stacktrace : " + ex.StackTrace));
            }
        }
    }
}
