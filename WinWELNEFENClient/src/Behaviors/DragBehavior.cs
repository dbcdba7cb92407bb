/*
 * Lets a user drag an element whose data context is an IDragable out of the application as a copy.
 * A left-button press arms the drag, and the next mouse move starts it. A borderless,
 * click-through, topmost window showing a half-opaque snapshot of the element is created. It is
 * kept centred on the cursor through QueryContinueDrag while DragDrop.DoDragDrop blocks, and
 * closed once the drop ends. The payload is either a text identifier or a one-file drop list,
 * chosen from the data context's type and attachment type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;



using WinWELNEFENClient.Utilities;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Behaviors {
    public class DragBehavior : Behavior<FrameworkElement> {
        /// <summary>
        /// Set by a left-button press and cleared by the release and by the end of any mouse move,
        /// so each press starts at most one drag.
        /// </summary>
        private bool _IsMouseClicked;
        private bool _IsDragging = false;
        /// <summary>
        /// The drag image window; it exists only between CreateDragDropWindow and
        /// DestroyDragDropWindow and is null otherwise, which UpdateWindowLocation checks.
        /// </summary>
        private Window _DragDropWindow;

        protected override void OnAttached() {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += AssociatedObject_MouseLeftButtonUp;
            AssociatedObject.MouseMove += AssociatedObject_MouseMove;
        }

        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            _IsMouseClicked = true;
        }

        private void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            _IsMouseClicked = false;
        }

        private void AssociatedObject_MouseMove(object sender, MouseEventArgs e) {

            try {
                if (_IsMouseClicked) {
                    // A one-element array because DataFormats.FileDrop data is a list of paths;
                    // its single slot takes the attachment's file path below.
                    string[] paths = { "" };

                    // An element whose data context is not an IDragable never starts a drag,
                    // though the press flag is still cleared below.
                    IDragable dragObject = AssociatedObject.DataContext as IDragable;
                    if (dragObject != null) {
                        _IsDragging = true;
                        CreateDragDropWindow(AssociatedObject);
                        // Hooked only for the length of this drag; QueryContinueDrag fires
                        // repeatedly while DoDragDrop runs, and each call moves the drag image.
                        AssociatedObject.QueryContinueDrag += AssociatedObject_QueryContinueDrag;
                        DataObject dataObject = new DataObject();
                
                        // The type tests are exact, so a subclass of AttachmentViewModel or
                        // MediaItem, or any other IDragable, is dragged with an empty DataObject.
                        // A location map travels as its MIMEId text, and every other attachment
                        // type travels as a file drop of its FilePath.
                        if (AssociatedObject.DataContext.GetType() == typeof(AttachmentViewModel)) {
                            if (((AttachmentViewModel)AssociatedObject.DataContext).Attachment.MIMEType == WinWELNEFENDataLibrary.Enums.AttachmentType.LocationMap) {
                                string stringval = ((AttachmentViewModel)AssociatedObject.DataContext).Attachment.MIMEId;
                                dataObject.SetData(DataFormats.Text, stringval);
                            }
                            else {
                                paths[0] = ((AttachmentViewModel)AssociatedObject.DataContext).Attachment.FilePath;
                                dataObject.SetData(DataFormats.FileDrop, paths);
                            }
                        }
                        else if (AssociatedObject.DataContext.GetType() == typeof(MediaItem)) {
                            if (((MediaItem)AssociatedObject.DataContext).MediaType == WinWELNEFENDataLibrary.Enums.AttachmentType.LocationMap) {
                                string stringval = ((MediaItem)AssociatedObject.DataContext).MIMEId;
                                dataObject.SetData(DataFormats.Text, stringval);
                            }
                            else {
                                paths[0] = ((MediaItem)AssociatedObject.DataContext).FilePath;
                                dataObject.SetData(DataFormats.FileDrop, paths);
                            }
                        }
                        _DragDropWindow.Show();
                        // Blocks until the drop completes or is cancelled, offering only a copy,
                        // so the cleanup after it runs once the drag is over.
                        DragDrop.DoDragDrop(AssociatedObject, dataObject, DragDropEffects.Copy);


                        DestroyDragDropWindow();
                        _IsDragging = false;
                        AssociatedObject.QueryContinueDrag -= AssociatedObject_QueryContinueDrag;
                    }
                }
                // Cleared after every move, so later moves during the same press do not start
                // another drag.
                _IsMouseClicked = false;
            }
            catch (Exception) {
            }
            finally {
                // Also runs after an exception has been swallowed, so the drag image window is
                // closed on every path out of the handler.
                DestroyDragDropWindow();
                _IsDragging = false;
            }
        }

        private void AssociatedObject_QueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
            UpdateWindowLocation();
        }

        private void CreateDragDropWindow(Visual dragElement) {
            _DragDropWindow = new Window { 
                WindowStyle = WindowStyle.None, 
                AllowsTransparency = true, 
                AllowDrop = false, 
                Background = null, 
                IsHitTestVisible = false, 
                SizeToContent = SizeToContent.WidthAndHeight, 
                Topmost = true, 
                ShowInTaskbar = false
            };
            // Runs once the window has a native handle, which must exist before its extended style
            // can be changed.
            _DragDropWindow.SourceInitialized += (object sender, EventArgs args) => {
                var hwndSource = (PresentationSource)PresentationSource.FromVisual(_DragDropWindow);
                var hwnd = ((System.Windows.Interop.HwndSource)hwndSource).Handle;
                const int GWL_EXSTYLE = -20;
                const int WS_EX_TRANSPARENT = 0x20;
                const int WS_EX_LAYERED = 0x00080000;
                //https://blogs.msdn.microsoft.com/wpfsdk/2006/10/26/uncommon-dialogs-semi-transparent-wpf-window/

                int extendedStyle = Win32.GetWindowLong(hwnd, GWL_EXSTYLE);
                // WS_EX_LAYERED with WS_EX_TRANSPARENT lets mouse input pass through to whatever
                // lies beneath, so the drag image under the cursor does not itself become the drop
                // target.
                Win32.SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_LAYERED | WS_EX_TRANSPARENT);
                UpdateWindowLocation();
            };

            // The VisualBrush paints the element scaled into a fixed 128 by 128 square at half
            // opacity, whatever the element's own size.
            Rectangle rect = new Rectangle { Width = 128, Height = 128, Fill = new VisualBrush(dragElement), Opacity = 0.5 };
            _DragDropWindow.Content = rect;
            UpdateWindowLocation();
        }

        private void UpdateWindowLocation() {
            if (_DragDropWindow != null) {
                Win32.POINT pos;
                // If the cursor position can't be read, the window stays where it is.
                if (!Win32.GetCursorPos(out pos)) {
                    return;
                }
                // With SizeToContent, Width stays NaN, so the laid-out size is used. GetCursorPos
                // gives pixels while Left and Top are in device-independent units, so the cursor
                // position is converted once the window has a presentation source.
                Point cursor = new Point(pos.X, pos.Y);
                PresentationSource source = PresentationSource.FromVisual(_DragDropWindow);
                if (source != null && source.CompositionTarget != null) {
                    cursor = source.CompositionTarget.TransformFromDevice.Transform(cursor);
                }
                // Centres the window on the cursor: for a 128 by 128 window with the cursor at
                // (500, 300), Left becomes 436 and Top 236. Before layout ActualWidth and
                // ActualHeight are 0, so the window's corner sits at the cursor until a later
                // call.
                _DragDropWindow.Left = cursor.X - _DragDropWindow.ActualWidth / 2;
                _DragDropWindow.Top = cursor.Y - _DragDropWindow.ActualHeight / 2;
            }
        }

        /// <summary>
        /// Does nothing once the field is null, so the second call from the finally block after the
        /// normal cleanup has no effect.
        /// </summary>
        private void DestroyDragDropWindow() {
            if (_DragDropWindow != null) {
                _DragDropWindow.Close();
                _DragDropWindow = null;
            }
        }
    }
} 
