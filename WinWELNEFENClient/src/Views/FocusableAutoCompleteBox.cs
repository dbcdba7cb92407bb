/*
 * Extends AutoCompleteBox so that its inner text box named "Text" takes focus when the template is
 * applied and whenever Focus is called. It keeps the highlighted suggestion scrolled into view and
 * turns a committed pick into a bubbling ItemClick routed event. The drop-down handlers are
 * attached in OnApplyTemplate, after the base class has built the template and its selection
 * adapter.
 */
using System.Windows;
using System.Windows.Controls;

namespace WinWELNEFENClient.Views
{
    public partial class FocusableAutoCompleteBox : AutoCompleteBox
    {
        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(
            "ItemClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FocusableAutoCompleteBox));

        public override void OnApplyTemplate()
        {
            // The base call must come first because SelectionAdapter is only available once the
            // template has been applied.
            base.OnApplyTemplate();
            var selectionAdapter = SelectionAdapter;
            selectionAdapter.SelectionChanged += selectionAdapter_SelectionChanged;
            selectionAdapter.Commit += selectionAdapter_Commit;
            var textBox = this.Template.FindName("Text", this) as TextBox;
            if (textBox != null)
                textBox.Focus();
        }

        private void selectionAdapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The drop-down is expected to be a ListBox. Scrolling its selected item into view
            // keeps keyboard highlighting visible in a long list.
            var listBox = e.OriginalSource as ListBox;
            listBox.ScrollIntoView(listBox.SelectedItem);
        }

        /// <summary>
        /// A pick committed in the drop-down list (click or Enter) is raised as ItemClick, with
        /// the picked item as its source.
        /// </summary>
        private void selectionAdapter_Commit(object sender, RoutedEventArgs e)
        {
            RaiseTapEvent(SelectedItem);
        }

        /// <summary>
        /// This method is declared without override, so it hides the inherited Focus and runs only
        /// when called through this type. It moves focus to the inner text box rather than to the
        /// control itself.
        /// </summary>
        public void Focus()
        {
                var textBox = this.Template.FindName("Text", this) as TextBox;
                if (textBox != null)
                    textBox.Focus();
        }

        public event RoutedEventHandler ItemClick
        {
            add { AddHandler(ItemClickEvent, value); }
            remove { RemoveHandler(ItemClickEvent, value); }
        }

        /// <summary>
        /// The passed object becomes the event's Source, so ItemClick handlers read the picked item
        /// from e.Source.
        /// </summary>
        void RaiseTapEvent(object sender)
        {
            var newEventArgs = new RoutedEventArgs(FocusableAutoCompleteBox.ItemClickEvent, sender);
            RaiseEvent(newEventArgs);
        }
    }

}
