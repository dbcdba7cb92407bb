// Stand-in for the WPF toolkit's AutoCompleteBox (not served by any registry here). While the user
// types, it filters ItemsSource by the text with ItemFilter (else by a case-insensitive prefix of each
// item's text) and lists the matches in a drop-down below the text box (template in Themes/Generic.xaml).
// Up/Down pick a match (SelectedItem, and Text becomes its text), Enter or a click commits it and closes
// the drop-down, Escape or leaving the box closes it; text that equals a match's text selects it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]

namespace System.Windows.Controls
{
    /// <summary>
    /// Imitates the WPF toolkit's text box with a filtered suggestion drop-down. This argument type
    /// is empty here, whereas the toolkit's RoutedPropertyChangingEventArgs&lt;T&gt; carries the
    /// old and new values and a Cancel flag.
    /// </summary>
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
    }

    /// <summary>Reports the drop-down list's picks (SelectionChanged) and commits (Commit).</summary>
    public class SelectorSelectionAdapter
    {
        public SelectorSelectionAdapter(ListBox selector)
        {
            selector.SelectionChanged += (sender, e) =>
            {
                if (selector.SelectedItem != null)
                    SelectionChanged?.Invoke(sender, e);
            };
            // The items take no focus, so that it stays in the text box: a click picks and commits here.
            selector.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                DependencyObject source = e.OriginalSource as DependencyObject;
                ListBoxItem item = source == null ? null : ItemsControl.ContainerFromElement(selector, source) as ListBoxItem;
                if (item == null)
                    return;
                selector.SelectedItem = selector.ItemContainerGenerator.ItemFromContainer(item);
                RaiseCommit();
            };
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public event RoutedEventHandler Commit;

        internal void RaiseCommit()
        {
            Commit?.Invoke(this, new RoutedEventArgs());
        }
    }

    [TemplatePart(Name = "Text", Type = typeof(TextBox))]
    [TemplatePart(Name = "Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "Selector", Type = typeof(ListBox))]
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(AutoCompleteBox), new PropertyMetadata("", (d, e) => ((AutoCompleteBox)d).OnTextChanged()));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox));

        private TextBox textBox;
        private Popup popup;
        private ListBox selector;
        private bool isDropDownOpen;
        private bool userTyping;
        private bool picking;

        static AutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteBox), new FrameworkPropertyMetadata(typeof(AutoCompleteBox)));
        }

        public event RoutedEventHandler TextChanged;

        /// <summary>
        /// Handlers here cannot keep the drop-down open, because the arguments have no Cancel to
        /// set. In the toolkit, setting Cancel stops the close, and a DropDownClosed event follows
        /// a close that goes ahead.
        /// </summary>
        public event EventHandler<RoutedPropertyChangingEventArgs<bool>> DropDownClosing;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>The text the drop-down was last filtered by.</summary>
        public string SearchText { get; private set; } = "";

        /// <summary>
        /// This is a plain property here, so bindings and styles cannot target it and no
        /// SelectionChanged event reports its changes. In the toolkit, SelectedItem is a dependency
        /// property.
        /// </summary>
        public object SelectedItem { get; set; }

        /// <summary>(search text, item) =&gt; whether the item matches.</summary>
        public Func<string, object, bool> ItemFilter { get; set; }

        protected internal SelectorSelectionAdapter SelectionAdapter { get; set; }

        public bool IsDropDownOpen
        {
            get { return isDropDownOpen; }
            set
            {
                if (value == isDropDownOpen)
                    return;
                if (!value)
                    DropDownClosing?.Invoke(this, new RoutedPropertyChangingEventArgs<bool>());
                isDropDownOpen = value;
                if (popup != null)
                    popup.IsOpen = value;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            popup = GetTemplateChild("Popup") as Popup;
            selector = GetTemplateChild("Selector") as ListBox;
            textBox = GetTemplateChild("Text") as TextBox;
            if (textBox != null)
            {
                textBox.Text = Text;
                textBox.TextChanged += (sender, e) =>
                {
                    if (textBox.Text == Text)
                        return;
                    userTyping = true;
                    Text = textBox.Text;
                    userTyping = false;
                };
            }
            if (selector != null)
            {
                SelectionAdapter = new SelectorSelectionAdapter(selector);
                SelectionAdapter.SelectionChanged += (sender, e) =>
                {
                    SelectedItem = selector.SelectedItem;
                    picking = true;
                    Text = SelectedItem.ToString();
                    picking = false;
                };
                SelectionAdapter.Commit += (sender, e) => IsDropDownOpen = false;
            }
        }

        private void OnTextChanged()
        {
            if (textBox != null && textBox.Text != Text)
            {
                textBox.Text = Text;
                textBox.CaretIndex = textBox.Text.Length;
            }
            TextChanged?.Invoke(this, new RoutedEventArgs());
            if (picking)
                return;
            SearchText = Text ?? "";
            Func<string, object, bool> filter = ItemFilter
                ?? ((search, item) => ("" + item).StartsWith(search, StringComparison.CurrentCultureIgnoreCase));
            List<object> matches = SearchText.Length == 0 || ItemsSource == null ? new List<object>()
                : ItemsSource.Cast<object>().Where(item => filter(SearchText, item)).ToList();
            if (selector != null)
                selector.ItemsSource = matches;
            SelectedItem = matches.FirstOrDefault(item => ("" + item) == SearchText);
            if (userTyping || matches.Count == 0)
                IsDropDownOpen = matches.Count > 0;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!IsDropDownOpen || selector == null)
                return;
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                int index = selector.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                selector.SelectedIndex = Math.Max(0, Math.Min(selector.Items.Count - 1, index));
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsDropDownOpen = false;
                e.Handled = true;
            }
        }

        // Enter reaches here only when no PreviewKeyDown handler of the caller has taken it.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter && IsDropDownOpen && SelectionAdapter != null)
            {
                SelectionAdapter.RaiseCommit();
                e.Handled = true;
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!IsKeyboardFocusWithin)
                IsDropDownOpen = false;
        }
    }
}
