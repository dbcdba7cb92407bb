/*
 * Shows a location picture for whatever item is set as this view's data context. When the context
 * changes, the handler finds an attachment and binds LocationImage to its file path through
 * ImageToStreamConverter. For a MediaItem, the attachment is looked up by the item's message id.
 * For an AttachmentViewModel, it is taken directly from the view model, and when no attachment is
 * found the image falls back to the media item's thumbnail. Two reflection getters each look up a
 * non-public WPF member on first read, cache it, and throw InvalidOperationException if any lookup
 * step finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.Converters;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for LocationView.xaml
    /// </summary>
    public partial class LocationView : UserControl
    {
        #region Declarations

        /// <summary>
        /// Cached getter of the non-public Value property of a type named EffectiveValueEntry,
        /// filled on the first read of EffectiveValueEntryValueGetMethod.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter of DependencyObject's non-public EffectiveValues property, filled on the
        /// first read of EffectiveValuesGetMethod.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {

                    // Scans every type in every assembly loaded into the domain and matches on the
                    // simple name only, so the namespace is not checked and the first match wins.
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => a.GetTypes())
                        .Where(t => t.Name == "EffectiveValueEntry")
                        .FirstOrDefault();

                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // DeclaredOnly with NonPublic and Instance finds only a non-public instance
                    // property declared on that type itself, not one it inherits.
                    PropertyInfo valueProperty = effectiveValueEntryType.GetProperty("Value",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // Passing true lets a non-public getter be returned; without it this lookup
                    // would give null and throw below.
                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);

                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                // After the first successful read, later reads return the cached value without
                // repeating the assembly scan.
                return effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    // The type here is known at compile time, so unlike the getter above no
                    // assembly scan is needed.
                    var dependencyObjectType = typeof(DependencyObject);

                    PropertyInfo effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues",
                            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);

                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValuesGetMethod;
            }
        }

        #endregion

        public LocationView()
        {
            InitializeComponent();
            // Subscribes in code to Unloaded; the handler below has an empty body.
            this.Unloaded += new RoutedEventHandler(this.Usercontrol_Unloaded);
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            List<Attachment> lstAttachment = null;
            MediaItem objMediaItem = null;
            Attachment attachment = null;
            try
            {
                // Exact type comparison, so a subclass of MediaItem takes neither branch.
                if (this.DataContext.GetType() == typeof(MediaItem))
                {
                    objMediaItem = (MediaItem)this.DataContext;
                    lstAttachment = QueryManager.GetAttachmentByMessageId(objMediaItem.MessageId);
                    // Takes the first attachment whose MIME type is Map or Image; FirstOrDefault
                    // gives null when none matches, which sends control to the thumbnail branch.
                    attachment = lstAttachment.Where(x => x.MIMEType == AttachmentType.Map || x.MIMEType == AttachmentType.Image).FirstOrDefault();
                }
                else if (this.DataContext.GetType() == typeof(AttachmentViewModel))
                {
                    AttachmentViewModel objAttachmentViewModel = (AttachmentViewModel)this.DataContext;
                    attachment = objAttachmentViewModel.Attachment;
                }

                if (attachment != null)
                {
                    // The path string itself is the binding source, and the converter turns it
                    // into the image value.
                    this.LocationImage.SetBinding(Image.SourceProperty, new Binding()
                    {
                        Source = attachment.FilePath,
                        Converter = new ImageToStreamConverter()
                    });
                }
                else
                {
                    this.LocationImage.SetBinding(Image.SourceProperty, new Binding()
                    {
                        Source = objMediaItem.ThumbnailPath,
                        Converter = new ImageToStreamConverter()
                    });
                }
            }
            catch (Exception ex)
            {
                //handle exception
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
