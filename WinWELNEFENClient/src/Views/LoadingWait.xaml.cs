using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Draws a number of ellipses organised in a circle ("C0" to "C8"), 
    /// each placed at a multiple of 36 degrees; the circle is rotated 
    /// by 36 degrees on every timer tick.
    /// </summary>
    public partial class LoadingWait : UserControl
    {
        // The timer that will drive the gauge animation.
        private readonly DispatcherTimer animationTimer;

        // A reflection based property used to reach the internal
        // value entry of a DependencyObject.
        private MethodInfo effectiveValueEntryValueGetMethod;

        // A reflection based property used in Usercontrol_Unloaded() to clear
        // the internal values of the control so that it can be reused.
        private MethodInfo effectiveValuesGetMethod;

        /// <summary>
        /// Initializes a new instance of the LoadingWait class.
        /// </summary>
        public LoadingWait()
        {
            this.InitializeComponent();
            // The timer runs on this control's dispatcher, so ticks may set SpinnerRotate
            // directly. At 75 ms per tick, a full turn takes 10 ticks (750 ms).
            this.animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            this.animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);

            // This handler is separate from HandleUnloaded on the Canvas, and both run on unload.
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        /// <summary>
        /// UserControl_Unloaded resets the Control to prepare for reusage/sharing.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param> 
        /// <param name="e">The event data.</param>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clear the local values so that this instance can be reused.
            try
            {
                var values = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (values == null)
                {
                    // This throw, like any reflection failure, is swallowed by the empty catch
                    // below, so unloading never fails because of it.
                    throw new InvalidOperationException();
                }

                for (int i = 0; i <= (values.Length - 1); i++)
                {
                    // When the element type is a value type, setting null stores its default value
                    // instead.
                    values.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets an internal method value for clearing the DependencyObject.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Matches the first type with this simple name across every loaded assembly. A
                    // failed lookup is not cached, so the scan repeats on each call.
                    Type entryType = (from a in AppDomain.CurrentDomain.GetAssemblies()
                                      from t in a.GetTypes()
                                      where t.Name == "EffectiveValueEntry"
                                      select t).FirstOrDefault();

                    if (entryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    PropertyInfo valueProperty = entryType.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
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

        /// <summary>
        /// Gets an internal method value for clearing the DependencyObject.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    Type depObjType = typeof(DependencyObject);

                    // DeclaredOnly works here because the lookup is made on
                    // typeof(DependencyObject), not on this.GetType().
                    PropertyInfo valueProperty = depObjType.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValuesGetMethod = valueProperty.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// When a gauge is visible, start the timer, otherwise stop it.
        /// <code>HandleVisibleChanged</code> is attached in Xaml. 
        /// </summary>
        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the boxed bool of IsVisible.
            var isVisible = (Boolean)e.NewValue;
            if (isVisible)
            {
                this.Start();
            }
            else
            {
                this.Stop();
            }
        }

        #region Start and Stop

        /// <summary>
        /// The timer will either start or stop the animation.
        /// </summary>
        private void Start()
        {
            // Each Start adds another Tick subscription and Stop removes one, so they must
            // alternate. Otherwise each tick turns the angle by 36 degrees per subscription.
            this.animationTimer.Tick += new EventHandler(this.HandleAnimationTick);
            this.animationTimer.Start();
        }

        /// <summary>
        /// The timer will either start or stop the animation.
        /// </summary>
        private void Stop()
        {
            this.animationTimer.Stop();
            Mouse.SetCursor(Cursors.Arrow);
            // A new delegate for the same target and method matches the existing one. Removing it
            // when it is not subscribed does nothing, so Stop can run on both hide and unload.
            this.animationTimer.Tick -= new EventHandler(this.HandleAnimationTick);
        }

        #endregion

        /// <summary>
        /// When the animation timer ticks, increment the position of the gauge.
        /// <code>HandleAnimationTick</code> is attached in Start().
        /// </summary>
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // The modulo keeps the angle in [0, 360): 324 + 36 gives 0. The canvas turns about its
            // centre because of RenderTransformOrigin 0.5,0.5.
            this.SpinnerRotate.Angle = (this.SpinnerRotate.Angle + 36) % 360;

        }

        #region Ellipse Calculations

        /// <summary>
        /// Calculate the displaced location x position per given values.
        /// </summary>
        /// <param name="ellipse">The ellipse to be moved.</param>
        /// <param name="offset">The starting angle of the ellipse in radian.</param>
        /// <param name="posOffSet">The original position.</param>
        /// <param name="step">The amount of movement per step.</param>
        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Each dot sits on a circle of radius 50 centred at (50,50); with 20-unit ellipses
            // this fills the 120-unit canvas. The step is 36 degrees (pi/5), so C0, at angle pi,
            // lands at Left 50 and Top 0 (top centre).
            ellipse.SetValue(Canvas.LeftProperty, 50.0 + Math.Sin(offset + posOffSet * step) * 50.0);
            ellipse.SetValue(Canvas.TopProperty, 50.0 + Math.Cos(offset + posOffSet * step) * 50.0);
        }

        #endregion

        #region Loaded and Unloaded

        /// <summary>
        /// When the gauge is loaded, move the ellipses into place. 
        /// Location of ellipses determined by math, cannot use relative x and y premitives.
        /// <code>HandleLoaded</code> is attached in Xaml. 
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // When the control is loaded, move into its placements.
            // Staring at multiples of 36, congregate around available radian in circle.
            // Note offset is controlling the start element radian. use to change rotation.
            this.SetPosition(C0, Math.PI, 0.0, (36.0 / 360.0) * (2.0 * Math.PI));
            // C1 sits at pi + pi/5, giving Left ≈ 20.6 and Top ≈ 9.5. With nine dots in ten
            // 36-degree slots, one slot stays empty and leaves a gap.
            this.SetPosition(C1, Math.PI, 1.0, (36.0 / 360.0) * (2.0 * Math.PI));
            this.SetPosition(C2, Math.PI, 2.0, (36.0 / 360.0) * (2.0 * Math.PI));
            this.SetPosition(C3, Math.PI, 3.0, (36.0 / 360.0) * (2.0 * Math.PI));
            this.SetPosition(C4, Math.PI, 4.0, (36.0 / 360.0) * (2.0 * Math.PI));
            this.SetPosition(C5, Math.PI, 5.0, (36.0 / 360.0) * (2.0 * Math.PI));
            this.SetPosition(C6, Math.PI, 6.0, (36.0 / 360.0) * (2.0 * Math.PI));
            this.SetPosition(C7, Math.PI, 7.0, (36.0 / 360.0) * (2.0 * Math.PI));
            this.SetPosition(C8, Math.PI, 8.0, (36.0 / 360.0) * (2.0 * Math.PI));
        }

        /// <summary>
        /// When the gauge is unloaded, stop its animation.
        /// <code>HandleUnloaded</code> is attached in Xaml. 
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            this.Stop();
        }

        #endregion
    }
}
