namespace WinWELNEFENClient.CustomControls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// RichTextBox.Document is not a dependency property, so BoundDocument gives bindings a target
    /// and copies each new value into it.
    /// </summary>
    internal class BindableRichTextBox : RichTextBox {

        /// <summary>
        /// DependencyProperty holding the document bound to the RichTextBox.
        /// </summary>
        public static readonly DependencyProperty BoundDocumentProperty = DependencyProperty.Register(
            "BoundDocument",
            typeof(FlowDocument),
            typeof(BindableRichTextBox),
            new PropertyMetadata(OnBoundDocumentChanged));

        /// <summary>
        /// On Bound Document Changed.
        /// </summary>
        /// <param name="d">Dependecy Object</param>
        /// <param name="e">Dependency Property Changed Event args</param>
        private static void OnBoundDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((RichTextBox)d).Document = (FlowDocument)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the Bound document.
        /// </summary>
        /// <value>
        /// The Bound document.
        /// </value>
        public string BoundDocument {
            // The property is registered as FlowDocument but exposed as string, so these casts
            // only succeed for null.
            get { return (string)this.GetValue(BoundDocumentProperty); }
            set { this.SetValue(BoundDocumentProperty, value); }
        }
    }
}
