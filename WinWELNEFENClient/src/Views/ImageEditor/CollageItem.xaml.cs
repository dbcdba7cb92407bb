/*
 * Shows one collage cell: while its CollageItemViewModel has no Image only the add button is
 * visible, and once an Image is set imgImage and zoombx take its place. The same visibility switch
 * runs in the constructor, on DataContext changes and on PropertyChanged for Image. The add button
 * opens a file dialog whose filter is built from the GDI+ image encoders, loads the chosen file
 * into the view model's Image, and queues a FillToBounds call on zoombx. During dispatcher
 * shutdown, unloading clears the control's non-public EffectiveValues array through lazily cached
 * reflection getters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using WinWELNEFENClient.ViewModels.ImageEditor;
using System.Reflection;
using System.Windows.Media.Effects;
using WinWELNEFENClient.ViewModels;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.Utilities;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Interaction logic for CollageItem.xaml
    /// </summary>
    public partial class CollageItem : UserControl
    {
        /// <summary>
        /// Filled on the first read of EffectiveValueEntryValueGetMethod.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Filled on the first read of EffectiveValuesGetMethod and used by Usercontrol_Unloaded.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public CollageItem()
        {

            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(CollageItem_DataContextChanged);
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);

            // The cast below has no type check, so a non-null DataContext here must be a
            // CollageItemViewModel; when it is null, visibilities are left untouched until
            // DataContextChanged fires.
            if (this.DataContext != null)
            {
                if (((CollageItemViewModel)this.DataContext).Image != null)
                {
                    this.btnAdd.Visibility = System.Windows.Visibility.Collapsed;
                    this.imgImage.Visibility = System.Windows.Visibility.Visible;
                    this.zoombx.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.btnAdd.Visibility = System.Windows.Visibility.Visible;
                    this.imgImage.Visibility = System.Windows.Visibility.Collapsed;
                    this.zoombx.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void CollageItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.DataContext == null)
                    return;
                // The match is exact, so a subclass of CollageItemViewModel is ignored. Removing
                // the handler before adding it keeps a single subscription when the same view
                // model is assigned again, so CollageItem_PropertyChanged runs once per change.
                if (this.DataContext.GetType() == typeof(CollageItemViewModel))
                {
                    ((CollageItemViewModel)this.DataContext).PropertyChanged -= new PropertyChangedEventHandler(CollageItem_PropertyChanged);
                    ((CollageItemViewModel)this.DataContext).PropertyChanged += new PropertyChangedEventHandler(CollageItem_PropertyChanged);

                    // A null Image shows only btnAdd; any Image hides btnAdd and shows imgImage
                    // and zoombx.
                    if (((CollageItemViewModel)this.DataContext).Image != null)
                    {
                        this.btnAdd.Visibility = System.Windows.Visibility.Collapsed;
                        this.imgImage.Visibility = System.Windows.Visibility.Visible;
                        this.zoombx.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.btnAdd.Visibility = System.Windows.Visibility.Visible;
                        this.imgImage.Visibility = System.Windows.Visibility.Collapsed;
                        this.zoombx.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void CollageItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only Image changes matter, and every other property name is ignored; the state
                // is read from the current DataContext, not from sender.
                switch (e.PropertyName)
                {
                    case "Image":
                        if (this.DataContext == null)
                            return;
                        if (this.DataContext.GetType() == typeof(CollageItemViewModel))
                        {
                            if (((CollageItemViewModel)this.DataContext).Image != null)
                            {
                                this.btnAdd.Visibility = System.Windows.Visibility.Collapsed;
                                this.imgImage.Visibility = System.Windows.Visibility.Visible;
                                this.zoombx.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                this.btnAdd.Visibility = System.Windows.Visibility.Visible;
                                this.imgImage.Visibility = System.Windows.Visibility.Collapsed;
                                this.zoombx.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing runs only while the dispatcher is shutting down; an ordinary unload returns
            // here and keeps the values.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // A null array or a failed lookup in EffectiveValuesGetMethod ends in the empty
                // catch below, so unloading never throws from here.
                Array values = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (values == null)
                {
                    throw new InvalidOperationException();
                }
                for (int i = 0; i < values.Length; i++)
                {
                    values.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
           
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Takes the first type in any loaded assembly whose simple name matches; the
                    // scan runs once per control instance.
                    Type effectiveValueEntryType = AppDomain.CurrentDomain
                                                            .GetAssemblies()
                                                            .SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // Each failed step throws InvalidOperationException and leaves the cache null,
                    // so the next read retries the whole lookup.
                    var effectiveValueEntryValueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValueEntryValueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    this.effectiveValueEntryValueGetMethod = effectiveValueEntryValueProperty.GetGetMethod(true);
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
                if (this.effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);
                    // Searches DependencyObject alone; a missing property or getter throws, and
                    // Usercontrol_Unloaded catches it.
                    PropertyInfo effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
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

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // A single-file picker whose filter is assembled below from the encoders GDI+
                // reports.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Title = "Select a picture";
                dlg.Multiselect = false;

                System.Drawing.Imaging.ImageCodecInfo[] info = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                string sep = string.Empty;
                string dlgFilter = "All Supported Files|";
                string Saved_Filter = string.Empty;
                // Two strings grow side by side: dlgFilter joins all extensions with ';', while
                // dlg.Filter gains one 'Name (ext)|ext' pair per encoder, separated by '|'. With
                // extensions *.BMP and *.PNG the final filter is 'All Supported
                // Files|*.BMP;*.PNG|BMP Files (*.BMP)|*.BMP|PNG Files (*.PNG)|*.PNG'.
                foreach (System.Drawing.Imaging.ImageCodecInfo ici in info)
                {
                    dlgFilter += Saved_Filter + ici.FilenameExtension;
                    Saved_Filter = ";";
                    // Drops the first 8 characters, swaps Codec for Files and trims, so 'Built-in
                    // PNG Codec' becomes 'PNG Files'. A name shorter than 8 characters throws, the
                    // outer catch logs it and no dialog is shown.
                    string codecName = ici.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    dlg.Filter = String.Format("{0}{1}{2} ({3})|{3}", dlg.Filter, sep, codecName, ici.FilenameExtension);
                    sep = "|";
                }

                // Puts the combined entry first, so it is the one selected when the dialog opens.
                dlg.Filter = dlgFilter + "|" + dlg.Filter;

                bool? result = dlg.ShowDialog();

                // Any result other than true, such as a cancelled dialog, leaves Image unchanged.
                if (result == true)
                {
                    // Files that IsImage rejects are dropped without a message or a log entry.
                    if(!SharedDataService.IsImage(dlg.FileName))
                    {
                       return;
                    }
                    ((CollageItemViewModel)this.DataContext).Image = new BitmapImage(new Uri(dlg.FileName));
                    // Input priority runs after pending higher-priority dispatcher work such as
                    // data binding and rendering, so zoombx fills to bounds after the new image
                    // has been applied.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                     {
                         try
                         {
                             ZoomToFill();
                         }
                         catch (Exception ex)
                         {
                             Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                         }

                     }));

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        private void ZoomToFill()
        {
            try
            {
                zoombx.FillToBounds();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Fills when zoombx is loaded as well, not only after a file has been picked.
        /// </summary>
        private void zoombx_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                zoombx.FillToBounds();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
