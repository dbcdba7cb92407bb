/*
 * Shows a notification pop-up near the top-right of the primary screen that fades itself out after
 * a timeout unless the pointer is over it. Window_Loaded starts a thread-pool timer, and its first
 * tick disables further ticks and, on the UI thread, marks closing as started and runs DoClose.
 * DoClose's half-second opacity animation on MyBorder ends in fadeOutStoryboard_Completed, which
 * closes the window. Window_Closing cancels any close attempted before a fade has completed.
 * Hovering pauses the fade and leaving restarts it, while clicks on the close button, the text or
 * the list close it regardless of the pointer, and a "Notifications" change from the shared
 * service rearms the timer and resets the fade state so the window can be reused.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WinWELNEFENClient.Utilities;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for NotificationView.xaml
    /// </summary>
    public partial class NotificationView : Window
    {
        #region Members

        /// <summary>
        /// Set only when a fade-out finishes; until then Window_Closing cancels every close
        /// request, including ones not started by this class.
        /// </summary>
        private bool _HasFadeOutStoryBoradFinished = false;
        private Storyboard _FadeOutStoryboard;
        /// <summary>
        /// Created in Window_Loaded and disposed when a fade completes; its callback runs on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private Timer _CloseTimeoutWaitTimer;
        /// <summary>
        /// True once a timeout or click has asked to close; fade completion closes the window only
        /// when this is set, and mouse leave restarts the fade only when it is set.
        /// </summary>
        private bool _HasClosingStarted;
        private bool _IsMouseOver;
        /// <summary>
        /// Set by user clicks; once true, mouse enter and leave no longer pause or restart the
        /// fade, until a "Notifications" change clears it.
        /// </summary>
        private bool _IsCloseExplicit;
        /// <summary>
        /// Reflection getters cached on first use by the two properties below, so the lookup cost
        /// is paid once per window.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        #endregion

        #region Constructor

        public NotificationView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that Width already holds the value from the
            // markup.
            SetWindowPosition();
            // Subscription is removed again in both Usercontrol_Unloaded and Window_Closed.
            SharedDataService.Notifications.PropertyChanged += Notifications_PropertyChanged;
            Unloaded += Usercontrol_Unloaded;
        }

        #endregion

        #region Methods

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SharedDataService.Notifications.PropertyChanged -= Notifications_PropertyChanged;

                // Calls the non-public EffectiveValues getter of DependencyObject on this window
                // and nulls every slot of the returned array; any failure, including a missing
                // member, is swallowed by the empty catch.
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                    throw new InvalidOperationException();

                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            {
                // Ignore Exception
            }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type in every loaded assembly and takes the first whose simple
                    // name is "EffectiveValueEntry"; each missing piece below raises
                    // InvalidOperationException and leaves the cache empty, so the next call
                    // searches again.
                    Type effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    PropertyInfo valueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (valueProperty == null)
                        throw new InvalidOperationException();

                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);

                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);
                    // DeclaredOnly restricts the lookup to members declared on DependencyObject
                    // itself, not inherited ones.
                    PropertyInfo effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);

                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// Notifications PropertyChanged handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Notifications_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                string propName = e.PropertyName;

                switch (propName)
                {
                    // Only a change to the Notifications property matters; other property names
                    // fall through with no effect.
                    case "Notifications":

                        //Window is reusable, so like spawning a new Window,
                        //need to stop any running Storyboard

                        _CloseTimeoutWaitTimer.Change(8000, 8000);

                        // Runs the reset synchronously on the window's dispatcher thread, which
                        // owns the flags' UI-side users, Opacity and the storyboard.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                _IsCloseExplicit = false;
                                _HasClosingStarted = false;
                                if (_FadeOutStoryboard != null)
                                    _FadeOutStoryboard.Stop();
                                _HasFadeOutStoryBoradFinished = false;
                                // Restores the window's own opacity; the fade itself animates
                                // MyBorder, not the window.
                                this.Opacity = 1;
                            }
                            catch (Exception ex)
                            {
                                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                            }
                        }));
                        break;
                }

            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Set Windows Position
        /// </summary>
        private void SetWindowPosition()
        {
            // Anchors the right edge 10 pixels inside the primary screen; with a 1920-wide screen
            // and Width 300, Left is 1920 - 310 = 1610.
            Left = System.Windows.SystemParameters.PrimaryScreenWidth - (this.Width + 10);
            Top =  20;
        }

        #endregion

        #region UIEvents

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both flags are set before the fade so completion closes the window and hovering
                // cannot interrupt it.
                _HasClosingStarted = true;
                _IsCloseExplicit = true;
                DoClose();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void DoClose()
        {
            try
            {
                // A fresh storyboard is built on every call, so a restarted fade always runs the
                // full 1.0 to 0.0 range.
                this._FadeOutStoryboard = new Storyboard();
                this._FadeOutStoryboard.Completed += fadeOutStoryboard_Completed;

                DoubleAnimation fadeOutAnimation = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(0.5)));
                // Window.OpacityProperty is the Opacity property inherited from UIElement, so it
                // applies to the MyBorder element targeted here.
                Storyboard.SetTarget(fadeOutAnimation, MyBorder);
                Storyboard.SetTargetProperty(
                    fadeOutAnimation,
                    new PropertyPath(Window.OpacityProperty));

                _FadeOutStoryboard.Children.Add(fadeOutAnimation);

                _FadeOutStoryboard.Begin();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel the closing until the fade-out animation has finished.
            if (!_HasFadeOutStoryBoradFinished)
                e.Cancel = true;
        }

        private void fadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            try
            {
                // The flag must be set before Close so that Window_Closing lets this close
                // through; disposing the timer stops any further ticks.
                _HasFadeOutStoryBoradFinished = true;
                if (_CloseTimeoutWaitTimer != null)
                    _CloseTimeoutWaitTimer.Dispose();
                // A fade that completes without a close request leaves the window open but
                // invisible.
                if (_HasClosingStarted)
                    Close();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Start timer to wait for a timeout milliseconds before active closing of the window =8000 which is interval for which notification should be displayed 
            _CloseTimeoutWaitTimer = new Timer(OnTimerCallback, null, 8000, 3000);
        }

        private void OnTimerCallback(object state)
        {
            try
            {
                // Passing -1 for both due time and period stops the timer until a "Notifications"
                // change rearms it.
                _CloseTimeoutWaitTimer.Change(-1, -1);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        _HasClosingStarted = true;
                        // If the pointer is over the window, only the flag is set;
                        // Window_MouseLeave then starts the fade.
                        if (!_IsMouseOver)
                            DoClose();
                    }
                    catch (Exception ex)
                    {
                        WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                    }
                }));
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless pop-up by pressing on this panel.
            DragMove();
        }

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Explicit closes ignore hovering so a clicked-away notification still fades out.
                if (!_IsCloseExplicit)
                {
                    _IsMouseOver = true;
                    if (_HasClosingStarted)
                    {
                        // Halts the running fade and puts the border back at full opacity; with
                        // the flag cleared, Window_Closing again cancels closes.
                        _FadeOutStoryboard.Stop();
                        _HasFadeOutStoryBoradFinished = false;

                        this.MyBorder.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (!_IsCloseExplicit)
                {
                    _IsMouseOver = false;
                    // Restarts the fade only after a timeout or click has asked to close, which
                    // also covers a tick skipped while the pointer was over the window.
                    if (_HasClosingStarted)
                    {
                        DoClose();
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Once the window is really closed, the shared service is left with no notifications and
        /// marked as not showing.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                SharedDataService.Notifications.PropertyChanged -= Notifications_PropertyChanged;
                WinWELNEFENClient.Utilities.SharedDataService.Notifications.ClearNotifications();
                WinWELNEFENClient.Utilities.SharedDataService.Notifications.IsShowing = false;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Sets ShowAll and raises its change notification by hand before fading this
                // pop-up out.
                SharedDataService.Notifications.ShowAll = true;
                SharedDataService.Notifications.RaisePropertyChanged("ShowAll");
                _IsCloseExplicit = true;
                _HasClosingStarted = true;
                DoClose();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any selection change in the list counts as an explicit close, so hovering cannot
                // stop the fade.
                _IsCloseExplicit = true;
                _HasClosingStarted = true;
                DoClose();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        #endregion

    }
}
