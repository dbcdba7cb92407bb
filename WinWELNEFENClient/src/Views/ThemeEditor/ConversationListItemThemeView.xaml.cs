/*
 * Theme preview of a conversation list item: the constructor puts a fixed sample message, 12-point
 * and left-aligned, into the Document of tbMessage, and on Unload the control uses reflection on
 * WPF internals to clear every entry of its own DependencyObject effective-value array.
 * EffectiveValuesGetMethod finds and caches the non-public getter of
 * DependencyObject.EffectiveValues; EffectiveValueEntryValueGetMethod locates a type named
 * EffectiveValueEntry across all loaded assemblies and caches its non-public Value getter. A
 * failed lookup throws InvalidOperationException, which the Unloaded handler swallows.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.Utilities;
using WinWELNEFENDataLibrary.Models;
using System.Linq;
using System;
using WinWELNEFENClient.Converters;

namespace WinWELNEFENClient.Views.ThemeEditor
{
    /// <summary>
    /// Interaction logic for ConversationListItemThemeView.xaml
    /// </summary>
    public partial class ConversationListItemThemeView : UserControl
    {
        public ConversationListItemThemeView()
        {
            this.InitializeComponent();

            // Subscribed in the constructor so the cleanup runs each time the control is unloaded.
            this.Unloaded += this.ConversationListItemView_Unloaded;
            FlowDocument document = new FlowDocument();
            document.TextAlignment = TextAlignment.Left;
            document.FontSize = 12;
            // The same font settings are repeated on the paragraph, so its own values apply to the
            // sample text whatever the document defaults are.
            document.FontFamily = new FontFamily("Segoe UI Regular");
            document.PagePadding = new Thickness(2.0, 2.0, 2.0, 2.0);
            try
            {

                string strMessageText = "Hello Test Message";
                Paragraph p = new Paragraph();

                p.FontSize = 12;
                p.TextAlignment = System.Windows.TextAlignment.Left;
                p.Margin = new Thickness(0, 0, 0, 0);
                p.FontFamily = new FontFamily("Segoe UI Regular");
                p.Inlines.Add(new Run(strMessageText));

                document.Blocks.Add(p);
                tbMessage.Document = document;
            }
            catch (Exception exc)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exc.Message.ToString()));
            }


        }

        private void ConversationListItemView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // free the graph. workaround for a memory leak 
                // which Microsoft didn't fixed at the moment.
                var values = this.EffectiveValuesGetMethod.Invoke(this, null) as System.Array;
                // A null or non-array result becomes an InvalidOperationException, which the empty
                // catch below absorbs so the Unloaded handler never propagates it.
                if (values == null)
                {
                    throw new InvalidOperationException();
                }

                // Clears each slot in place, e.g. a five-entry array has indexes 0 to 4 set to
                // null; for a value-type element type, SetValue with null resets the slot to its
                // default value.
                for (var i = 0; i <= values.Length - 1; ++i)
                {
                    values.SetValue(null, i);
                }
            }
            catch (Exception)
            {

            }
        }


        #region Nested Type: EffectiveValueEntry

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                // Resolved once and cached in the field; the search scans every type of every
                // loaded assembly and takes the first with that simple name, so the first call is
                // costly.
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    var effectiveValueEntryType =
                        AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(
                            t => t.Name == "EffectiveValueEntry").FirstOrDefault();

                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    var valueProperty = effectiveValueEntryType.GetProperty("Value",
                                                                            BindingFlags.NonPublic | BindingFlags.Instance
                                                                            | BindingFlags.DeclaredOnly);
                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (this.effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                // Cached after the first lookup; DeclaredOnly limits the search to members
                // declared on DependencyObject itself, not inherited ones.
                if (this.effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);
                    var effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues",
                                                                                   BindingFlags.NonPublic
                                                                                   | BindingFlags.Instance
                                                                                   | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValuesGetMethod;
            }
        }
        #endregion

        /// <summary>
        /// Caches for the two getters, each filled on first access to its matching property.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;

        private MethodInfo effectiveValuesGetMethod;

    }
}
