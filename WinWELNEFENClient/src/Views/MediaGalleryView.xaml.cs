/*
 * Code-behind for the media gallery user control, which follows the MediaGalleryViewModel held in
 * DataContext and reacts to its PropertyChanged notifications. A filter change scrolls the shoebox
 * list to the top. A view-mode change loads or blanks the location view and sets the gallery
 * tooltip. When DataContext changes, the previous view model is unsubscribed, the new one is
 * subscribed, and CurrentViewMode is raised again so the view matches the current mode. On Unload
 * the control reads its non-public EffectiveValues array through reflection and nulls every entry,
 * caching the reflected getters in fields.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WinWELNEFENClient.ViewModels;
using System.ComponentModel;
using WinWELNEFENDataLibrary;
using System.Windows.Threading;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for MediaGalleryView.xaml
    /// </summary>
    public partial class MediaGalleryView : UserControl
    {
        /// <summary>
        /// Holds the view model whose PropertyChanged is subscribed. It stays null until
        /// DataContext is exactly a MediaGalleryViewModel.
        /// </summary>
        private MediaGalleryViewModel _ViewModel;

        public MediaGalleryView()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
           
            try
            {
                // Calls the cached EffectiveValues getter on this control. Any failure, including
                // a missing property, ends in the empty catch, so unloading never throws from
                // here.
                Array locals = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (locals == null) throw new InvalidOperationException();

                for (int i = 0; i <= locals.Length - 1; i++)
                {
                    // For an array of value-type entries, SetValue with null resets that element
                    // to its default value.
                    locals.SetValue(null, i);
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
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type in every loaded assembly and takes the first one named
                    // EffectiveValueEntry. The result is cached in the field, so this scan runs
                    // only until a lookup succeeds.
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (effectiveValueEntryType == null) throw new InvalidOperationException();

                    var valueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (valueProperty == null) throw new InvalidOperationException();

                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null) throw new InvalidOperationException();
                }
                return effectiveValueEntryValueGetMethod;

            }
        }

        

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                // Resolved lazily and cached. Each missing piece throws InvalidOperationException
                // instead of returning null.
                if (effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);
                    var effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null) throw new InvalidOperationException();

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null) throw new InvalidOperationException();
                }
                return effectiveValuesGetMethod;
            }
        }

        MethodInfo effectiveValueEntryValueGetMethod;
        MethodInfo effectiveValuesGetMethod;

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "FilteredMediaItems":
                        ShoeBoxControl.ScrollTop(); break;
                    case "CurrentViewMode":
                        {
                            switch (_ViewModel.CurrentViewMode)
                            {
                                case GalleryViewModes.ListView:
                                    // Focusing the main window is queued rather than run inline.
                                    // Send priority puts it ahead of other pending dispatcher
                                    // work.
                                    Dispatcher.BeginInvoke((Action)(() =>
                                     {
                                         try
                                         {
                                             (System.Windows.Application.Current.MainWindow).Focus();
                                         }
                                         catch (Exception ex)
                                         {
                                             WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                                         }
                                     }), DispatcherPriority.Send);

                                    // Leaving location mode blanks the location view.
                                    LocationEnlargedView.NavigateToBlank();
                                    _ViewModel.GalleryToolTip = "Close Content Finder";
                                    break;
                                case GalleryViewModes.Location:
                                    {

                                        LocationEnlargedView.LoadLocation();
                                        _ViewModel.GalleryToolTip = "Switch to Content Finder";
                                    } break;
                                case GalleryViewModes.Carousel:
                                    _ViewModel.GalleryToolTip = "Switch to Content Finder";
                                    break;
                            }
                        } break;
                }

            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Unsubscribes the previous view model first, so it stops driving this view after
                // DataContext changes.
                if (_ViewModel != null)
                    _ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                // The exact type comparison rejects subclasses of MediaGalleryViewModel.
                if (this.DataContext != null && this.DataContext.GetType() == typeof(MediaGalleryViewModel))
                {
                    _ViewModel = this.DataContext as MediaGalleryViewModel;
                    ShoeBoxControl.ScrollTop();
                    if (_ViewModel != null)
                    {
                        // Removing before adding keeps a single subscription even if this view
                        // model was already hooked.
                        _ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                        _ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                    }
                    // Replays the current view mode through ViewModel_PropertyChanged, so the
                    // tooltip and location view are set for the new view model.
                    _ViewModel.RaisePropertyChanged("CurrentViewMode");
                }
                // Runs on every DataContext change, including when DataContext becomes null or
                // another type.
                LocationEnlargedView.NavigateToBlank();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void contactsList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling further up the element tree.
            e.Handled = true;
        }
    }
}
