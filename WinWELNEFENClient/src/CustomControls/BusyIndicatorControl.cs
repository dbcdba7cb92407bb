/*
 * Wraps content and overlays a caller-supplied element as a busy indicator in the adorner layer
 * above it, switched by IsBusyIndicatorVisible. The flag can be set directly, through
 * ShowBusyIndicator and HideBusyIndicator, or by the two routed commands bound at class level.
 * Each of these routes ends in the flag's change callback, which calls
 * ShowOrHideBusyIndicatorInternal. Showing builds one BusyIndicatorElement from the content,
 * placement and offset properties and adds it to the adorner layer; hiding removes it and drops
 * the reference. The control's DataContext is copied onto the indicator content so the content's
 * bindings resolve against the same data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace WinWELNEFENClient.CustomControls
{
    public class BusyIndicatorControl : System.Windows.Controls.ContentControl
    {
        #region static initializers
        static BusyIndicatorControl()
        {
            // No default value is given, so the flag starts false and the indicator starts hidden.
            BusyIndicatorControl.IsBusyIndicatorVisibleProperty =
                DependencyProperty.Register("IsBusyIndicatorVisible",
                                            typeof(Boolean),
                                            typeof(BusyIndicatorControl),
                                            new FrameworkPropertyMetadata(
                                                                            new PropertyChangedCallback(IsBusyIndicatorVisible_PropertyChanged)
                                                                         )
                                            );
            BusyIndicatorControl.BusyIndicatorContentProperty =
                DependencyProperty.Register("BusyIndicatorContent",
                                            typeof(FrameworkElement),
                                            typeof(BusyIndicatorControl),
                                            new FrameworkPropertyMetadata(
                                                                            new PropertyChangedCallback(BusyIndicatorContent_PropertyChanged)
                                                                          )
                                           );
            // Placement and offsets have no change callback. They are read only in
            // ShowBusyIndicatorInternal when an indicator is created, so changing them while one
            // is shown leaves that indicator as it was built.
            BusyIndicatorControl.HorizontalBusyIndicatorPlacementProperty =
                DependencyProperty.Register("HorizontalBusyIndicatorPlacement",
                                            typeof(BusyIndicatorPlacement),
                                            typeof(BusyIndicatorControl),
                                            new FrameworkPropertyMetadata(BusyIndicatorPlacement.Inside)
                                           );
            BusyIndicatorControl.VerticalBusyIndicatorPlacementProperty =
                DependencyProperty.Register("VerticalBusyIndicatorPlacement",
                                            typeof(BusyIndicatorPlacement),
                                            typeof(BusyIndicatorControl),
                                            new FrameworkPropertyMetadata(BusyIndicatorPlacement.Inside)
                                           );
            // Registered without metadata, so both offsets default to 0.0.
            BusyIndicatorControl.BusyIndicatorOffsetXProperty =
                DependencyProperty.Register("BusyIndicatorOffsetX",
                                            typeof(Double),
                                            typeof(BusyIndicatorControl)
                                           );
            BusyIndicatorControl.BusyIndicatorOffsetYProperty =
                DependencyProperty.Register("BusyIndicatorOffsetY",
                                            typeof(Double),
                                            typeof(BusyIndicatorControl)
                                           );

            // Routed commands let a descendant or a XAML button trigger show or hide without a
            // reference to the control. The command is handled when it routes to a
            // BusyIndicatorControl.
            ShowBusyIndicatorCommand = new RoutedCommand("ShowBusyIndicator", typeof(BusyIndicatorControl));
            HideBusyIndicatorCommand = new RoutedCommand("HideBusyIndicator", typeof(BusyIndicatorControl));

            ShowBusyIndicatorCommandBinding = new CommandBinding(BusyIndicatorControl.ShowBusyIndicatorCommand, ShowBusyIndicatorCommand_Executed);
            HideBusyIndicatorCommandBinding = new CommandBinding(BusyIndicatorControl.HideBusyIndicatorCommand, HideBusyIndicatorCommand_Executed);

            // Class-level bindings apply to every instance, so no per-instance CommandBindings
            // entry is needed.
            CommandManager.RegisterClassCommandBinding(typeof(BusyIndicatorControl), ShowBusyIndicatorCommandBinding);
            CommandManager.RegisterClassCommandBinding(typeof(BusyIndicatorControl), HideBusyIndicatorCommandBinding);

        }
        #endregion

        #region public constructors
        /// <summary>
        /// Subscribes to DataContext changes so the indicator content follows the control's data,
        /// and to Unloaded so those handlers can be detached.
        /// </summary>
        public BusyIndicatorControl()
            : base()
        {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(BusyIndicatorControl_DataContextChanged);
            this.Unloaded += new RoutedEventHandler(BusyIndicatorControl_Unloaded);
        }
        #endregion public constructors

        #region implementation
        /// <summary>
        /// Removes both handlers. After this, the indicator content no longer tracks DataContext
        /// changes on this instance.
        /// </summary>
        void BusyIndicatorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DataContextChanged -= new DependencyPropertyChangedEventHandler(BusyIndicatorControl_DataContextChanged);
            this.Unloaded -= new RoutedEventHandler(BusyIndicatorControl_Unloaded);
        }
        #endregion private methods

        #region implementation
        void BusyIndicatorControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateBusyIndicatorDataContext();
        }

        /// <summary>
        /// Copies the control's DataContext onto the indicator content and does nothing while no
        /// content is set. Called when DataContext changes and right after an indicator is added.
        /// </summary>
        void UpdateBusyIndicatorDataContext()
        {
            if (this.BusyIndicatorContent != null)
            {
                this.BusyIndicatorContent.DataContext = this.DataContext;
            }
        }
        #endregion private methods

        #region public methods
        /// <summary>
        /// Equivalent to setting IsBusyIndicatorVisible; the property's change callback does the
        /// adorner work.
        /// </summary>
        public void ShowBusyIndicator()
        {
            this.IsBusyIndicatorVisible = true;
        }

        public void HideBusyIndicator()
        {
            this.IsBusyIndicatorVisible = false;
        }
        #endregion public methods

        #region public properties
        public Boolean IsBusyIndicatorVisible
        {
            get { return (Boolean)GetValue(IsBusyIndicatorVisibleProperty); }
            set { SetValue(IsBusyIndicatorVisibleProperty, value); }
        }
        public FrameworkElement BusyIndicatorContent
        {
            get { return (FrameworkElement)GetValue(BusyIndicatorContentProperty); }
            set { SetValue(BusyIndicatorContentProperty, value); }
        }
        public BusyIndicatorPlacement HorizontalBusyIndicatorPlacement
        {
            get { return (BusyIndicatorPlacement)GetValue(HorizontalBusyIndicatorPlacementProperty); }
            set { SetValue(HorizontalBusyIndicatorPlacementProperty, value); }
        }
        public BusyIndicatorPlacement VerticalBusyIndicatorPlacement
        {
            get { return (BusyIndicatorPlacement)GetValue(VerticalBusyIndicatorPlacementProperty); }
            set { SetValue(VerticalBusyIndicatorPlacementProperty, value); }
        }
        public double BusyIndicatorOffsetX
        {
            get { return (double)GetValue(BusyIndicatorOffsetXProperty); }
            set { SetValue(BusyIndicatorOffsetXProperty, value); }
        }
        public double BusyIndicatorOffsetY
        {
            get { return (double)GetValue(BusyIndicatorOffsetYProperty); }
            set { SetValue(BusyIndicatorOffsetYProperty, value); }
        }
        #endregion public properties

        #region private properties and commands

        /// <summary>
        /// The target is the element the class binding fired on. It is a BusyIndicatorControl
        /// because the binding is registered for that type.
        /// </summary>
        private static void ShowBusyIndicatorCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            BusyIndicatorControl control = (BusyIndicatorControl)target;
            control.ShowBusyIndicator();
        }

        private static void HideBusyIndicatorCommand_Executed(object target, ExecutedRoutedEventArgs e)
        {
            BusyIndicatorControl control = (BusyIndicatorControl)target;
            control.HideBusyIndicator();
        }

        /// <summary>
        /// Both callbacks re-read the current flag instead of using e.NewValue. So if the flag is
        /// already true and content is set afterwards, the content callback creates the indicator
        /// at that point.
        /// </summary>
        private static void IsBusyIndicatorVisible_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BusyIndicatorControl busyIndicatorControl = (BusyIndicatorControl)o;
            busyIndicatorControl.ShowOrHideBusyIndicatorInternal();
        }

        private static void BusyIndicatorContent_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            BusyIndicatorControl busyIndicatorControl = (BusyIndicatorControl)o;
            busyIndicatorControl.ShowOrHideBusyIndicatorInternal();
        }

        public static readonly DependencyProperty IsBusyIndicatorVisibleProperty;
        public static readonly DependencyProperty BusyIndicatorContentProperty;
        public static readonly DependencyProperty HorizontalBusyIndicatorPlacementProperty;
        public static readonly DependencyProperty VerticalBusyIndicatorPlacementProperty;
        public static readonly DependencyProperty BusyIndicatorOffsetXProperty;
        public static readonly DependencyProperty BusyIndicatorOffsetYProperty;

        public static readonly RoutedCommand ShowBusyIndicatorCommand;
        public static readonly RoutedCommand HideBusyIndicatorCommand;
        private static readonly CommandBinding ShowBusyIndicatorCommandBinding;
        private static readonly CommandBinding HideBusyIndicatorCommandBinding;

        #endregion

        #region private properties and methods
        /// <summary>
        /// Cached adorner layer and the live indicator. A non-null busyIndicator means an indicator
        /// is currently in the layer.
        /// </summary>
        private AdornerLayer adornerLayer;
        private BusyIndicatorElement busyIndicator;

        private void ShowOrHideBusyIndicatorInternal()
        {
            if (this.IsBusyIndicatorVisible)
            {
                ShowBusyIndicatorInternal();
            }
            else
            {
                HideBusyIndicatorInternal();
            }
        }

        /// <summary>
        /// Returns early if an indicator already exists, so repeated shows add only one adorner.
        /// Nothing is shown without content, or when GetAdornerLayer finds no layer above the
        /// control, such as before it is in a visual tree. OnApplyTemplate tries again later.
        /// </summary>
        private void ShowBusyIndicatorInternal()
        {
            if (this.busyIndicator != null)
            {
                return;
            }
            if (this.BusyIndicatorContent != null)
            {
                if (this.adornerLayer == null)
                {
                    this.adornerLayer = AdornerLayer.GetAdornerLayer(this);
                }
                if (this.adornerLayer != null)
                {
                    this.busyIndicator = new BusyIndicatorElement(
                                                                    this.BusyIndicatorContent,
                                                                    this,
                                                                    this.HorizontalBusyIndicatorPlacement,
                                                                    this.VerticalBusyIndicatorPlacement,
                                                                    this.BusyIndicatorOffsetX,
                                                                    this.BusyIndicatorOffsetY
                                                                 );
                    // The data context is pushed after adding, so the new element binds to the
                    // control's current data.
                    this.adornerLayer.Add(this.busyIndicator);
                    UpdateBusyIndicatorDataContext();
                }
            }
        }

        /// <summary>
        /// Removing the indicator and nulling busyIndicator lets the next show build a fresh
        /// element. adornerLayer is cleared too, so it is looked up again on the next show.
        /// </summary>
        private void HideBusyIndicatorInternal()
        {
            if ((this.adornerLayer == null) || (this.busyIndicator == null))
            {
                return;
            }
            this.adornerLayer.Remove(this.busyIndicator);
            this.busyIndicator.DisconnectChild();
            this.busyIndicator = null;
            this.adornerLayer = null;
        }

        /// <summary>
        /// Re-applies the current flag once the template exists. This covers a show that was
        /// requested before an adorner layer could be found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowOrHideBusyIndicatorInternal();
        }
        #endregion private properties and methods       
    }
}
