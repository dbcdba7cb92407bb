/*
 * Attached properties that let XAML bind a string to a TextBlock and have EmojiHelper.ParseText
 * process it at a chosen emoji icon size. Setting FormattedText replaces the block's text and
 * passes the block to ParseText with its EmojiIconSize, which defaults to Normal.
 */
namespace WinWELNEFENClient.Helpers {
	using System.Windows;
	using System.Windows.Controls;
	using WinWELNEFENClient.Utilities;

	internal class EmojiTextblockFormattedText
	{
		public static readonly DependencyProperty FormattedTextProperty =
			DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(EmojiTextblockFormattedText),
			new PropertyMetadata("", FormattedTextChanged));

		/// <summary>
		/// Has no change callback and is read only when FormattedText changes, so a later size
		/// change does not reprocess text already shown.
		/// </summary>
		public static readonly DependencyProperty EmojiIconSizeProperty =
			DependencyProperty.RegisterAttached("EmojiIconSize", typeof(EmojiHelper.EmojiIconSize),
			typeof(EmojiTextblockFormattedText), new PropertyMetadata(EmojiHelper.EmojiIconSize.Normal));

		public static string GetFormattedText(DependencyObject obj)
		{
			return (string)obj.GetValue(FormattedTextProperty);
		}

		/// <summary>
		/// The setter takes an Inline, but the property is typed string, so the Inline's text
		/// is stored.
		/// </summary>
		public static void SetFormattedText(DependencyObject obj, System.Windows.Documents.Inline value)
		{
			obj.SetValue(FormattedTextProperty, value == null ? null
				: new System.Windows.Documents.TextRange(value.ContentStart, value.ContentEnd).Text);
		}

		public static EmojiHelper.EmojiIconSize GetEmojiIconSize(DependencyObject obj)
		{
			return (EmojiHelper.EmojiIconSize)obj.GetValue(EmojiIconSizeProperty);
		}

		public static void SetEmojiIconSize(DependencyObject obj, EmojiHelper.EmojiIconSize value)
		{
			obj.SetValue(EmojiIconSizeProperty, value);
		}

		public static void FormattedTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			// Ignored on anything but a TextBlock.
			var tblock = obj as TextBlock;
			if (tblock == null)
				return;

			var newValue = (string)e.NewValue;
			// Null or empty text clears the inlines and skips ParseText. In the other branch,
			// setting Text first replaces any inlines left from a previous value.
			if (string.IsNullOrEmpty(newValue))
			{
				tblock.Inlines.Clear();
				return;
			}
			
			tblock.Text = newValue;
			
			EmojiHelper.ParseText(tblock, GetEmojiIconSize(obj));
		}
	}
}
