/*
 * Hosts a freehand sketch editor: an InkCanvas drawn over a background image taken from a
 * SketchViewModel, with a colour palette, six pen widths, a stroke eraser and undo. Assigning a
 * SketchViewModel as DataContext triggers InitCanvas, which wires the palette and canvas events.
 * While those handlers are attached, each stroke change and each selection resize is queued on a
 * CommandStack as a command item stamped with the current mouse-gesture count. OK renders only the
 * ink, at the image's size, into FinalImage, writes a temporary PNG around DoneCommand, and
 * detaches the handlers. Cancel also clears the strokes and drops the command stack before running
 * CancelCommand.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.ViewModels.ImageEditor;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Interaction logic for SketchEditor.xaml
    /// </summary>
    public partial class SketchEditor : UserControl
    {
        /// <summary>
        /// Created anew by each InitCanvas and bound to the colour palette; its SelectedColorBrush
        /// supplies the pen colour.
        /// </summary>
        private ColorPaletteViewModel ColorPaletteVM;
        /// <summary>
        /// Undo history over inkCanvas1.Strokes. It is kept across InitCanvas calls and set to null
        /// only by a cancel reset, so the next InitCanvas builds a fresh one.
        /// </summary>
        private CommandStack _cmdStack;
        /// <summary>
        /// Gesture counter, incremented on each canvas mouse-up and never reset. Command items
        /// queued during one drag share a value, and the next gesture's items carry a value one
        /// higher.
        /// </summary>
        private int _editingOperationCount;

        public SketchEditor()
        {
            this.InitializeComponent();
            this.Unloaded += Usercontrol_Unloaded;
            // Canvas setup waits for the DataContext because InitCanvas needs the
            // SketchViewModel's background image.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SketchEditor_DataContextChanged);

        }

        

        /// <summary>
        /// Requires a SketchViewModel as DataContext; the handlers attached here stay until
        /// ResetCanvas removes them.
        /// </summary>
        private void InitCanvas()
        {
            ColorPaletteVM = new ColorPaletteViewModel();
            colorPalette1.DataContext = ColorPaletteVM;
            ColorPaletteVM.PropertyChanged += ColorPaletteVM_PropertyChanged;

            if (_cmdStack == null)
            {
                _cmdStack = new CommandStack(inkCanvas1.Strokes);
            }


            inkCanvas1.MouseUp += canvas_MouseUp;
            inkCanvas1.Strokes.StrokesChanged += Strokes_StrokesChanged;
            inkCanvas1.SelectionResizing += canvas_SelectionMovingOrResizing;
            SketchViewModel sketchViewModel = ((SketchViewModel)base.DataContext);

            
            // Sizes the canvas to the background image, truncating to whole units: a 640.7 by 480
            // image gives a 640 by 480 canvas. OkButton_Click renders at the same truncated size.
            inkCanvas1.Width = (int)sketchViewModel.BackgroundImage.Width;
            inkCanvas1.Height = (int)sketchViewModel.BackgroundImage.Height;
            inkCanvas1.Cursor = System.Windows.Input.Cursors.Pen;

            this.inkCanvas1.Background = new ImageBrush(sketchViewModel.BackgroundImage);
            this.editorViewBx.Cursor = System.Windows.Input.Cursors.Pen;
            // Shows width 1 as selected and applies it, using the palette view model created
            // above.
            radBtn1.IsChecked = true;
            SetPenThickness(1);

        }

        

        #region Unloaded Handler

        /// <summary>
        /// Any failure is swallowed so that unloading never throws. This includes the
        /// InvalidOperationException thrown for a null array or a missing reflected member.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clear all property values on unload to reset state
            // IMPORTANT: WPF framework will attempt to feed UI state to
            // controls even after they have been unloaded!
            // We need to clear all values explicitly!
            try
            {
                var array = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (array == null) throw new InvalidOperationException();

                for (var i = 0; i <= (array.Length - 1); i++)
                {
                    // When the element type is a value type, Array.SetValue with null stores that
                    // type's default value.
                    array.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Reflection-based methods (only for unload)

        /// <summary>
        /// Finds the first type named EffectiveValueEntry across every loaded assembly and caches
        /// the getter of its non-public Value property. Throws InvalidOperationException if the
        /// type, property or getter is not found.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (type == null) throw new InvalidOperationException();
                    var propertyInfo = type.GetProperty("Value",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (propertyInfo == null) throw new InvalidOperationException();
                    effectiveValueEntryValueGetMethod = propertyInfo.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null) throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Resolves the non-public getter of the EffectiveValues property declared on
        /// DependencyObject once; later calls reuse the cached MethodInfo.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var type = typeof(DependencyObject);
                    var propertyInfo = type.GetProperty("EffectiveValues",
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (propertyInfo == null) throw new InvalidOperationException();
                    effectiveValuesGetMethod = propertyInfo.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null) throw new InvalidOperationException();
                }
                return effectiveValuesGetMethod;
            }
        }
        #endregion

        /// <summary>
        /// Lazily filled caches for the two reflection lookups; null means not yet resolved.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        #endregion

        /// <summary>
        /// Closes the current gesture, so command items queued after this carry the next count.
        /// </summary>
        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _editingOperationCount++;
        }

        /// <summary>
        /// Runs for each change to the canvas stroke collection while attached, whether from
        /// drawing, erasing or clearing. It queues one StrokesAddedOrRemovedCI with new collections
        /// of the added and removed strokes, the editing mode and the gesture count.
        /// </summary>
        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            var added = new StrokeCollection(e.Added);
            // Tags each added stroke with its position in the canvas collection before the command
            // item is built.
            IndexAllStrokes(e.Added);

            var removed = new StrokeCollection(e.Removed);
            if (e.Removed.Count > 0)
            {
                var remStrokeClonePropCount = e.Removed[0].GetPropertyDataIds().Count();
                if (remStrokeClonePropCount > 0)
                {
                    var indexStrokeClone = (int)e.Removed[0].GetPropertyData(CommandItem.STROKE_INDEX_PROPERTY);
                }
            }


            CommandItem cmdItem = new StrokesAddedOrRemovedCI(_cmdStack,
                inkCanvas1.EditingMode, added, removed,
                _editingOperationCount);

            _cmdStack.Enqueue(cmdItem);
        }

        /// <summary>
        /// StrokesChanged fires after the collection has changed, so IndexOf finds the new stroke.
        /// For example, drawing a fourth stroke onto three stores index 3; a stroke not found would
        /// store -1.
        /// </summary>
        private void IndexAllStrokes(StrokeCollection added)
        {
            int index;
            foreach (Stroke stroke in added)
            {
                index = inkCanvas1.Strokes.IndexOf(stroke);
                stroke.AddPropertyData(CommandItem.STROKE_INDEX_PROPERTY, index);
            }
        }

        /// <summary>
        /// Keeps a resized selection from crossing the canvas's top or left edge. It then queues a
        /// SelectionMovedOrResizedCI with the selected strokes and the rectangles.
        /// </summary>
        private void canvas_SelectionMovingOrResizing(object sender, InkCanvasSelectionEditingEventArgs e)
        {
            var newRect = e.NewRectangle;
            var oldRect = e.OldRectangle;

            if (newRect.Top < 0 || newRect.Left < 0)
            {
                // Shifts the rectangle rather than shrinking it: a new rect at left -5, top 10, 50
                // wide becomes left 0, top 10, still 50 wide.
                var fixedRect =
                    new Rect(newRect.Left < 0 ? 0 : newRect.Left,
                        newRect.Top < 0 ? 0 : newRect.Top,
                        newRect.Width,
                        newRect.Height);
                // Writing NewRectangle back makes the canvas apply the clamped bounds.
                e.NewRectangle = fixedRect;
            }

            CommandItem cmdItem = new SelectionMovedOrResizedCI(_cmdStack,
                inkCanvas1.GetSelectedStrokes(),
                newRect, oldRect,
                _editingOperationCount);

            _cmdStack.Enqueue(cmdItem);
        }

        #region UI Handlers

        /// <summary>
        /// Applies a newly chosen palette colour to the default pen and returns to ink mode, only
        /// while the eraser button is unchecked. A null IsChecked also skips this, and other
        /// property names are ignored.
        /// </summary>
        void ColorPaletteVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedColorBrush":
                    {
                        if (eraserBtn.IsChecked == false)
                        {
                            inkCanvas1.DefaultDrawingAttributes.Color = ColorPaletteVM.SelectedColorBrush.Color;

                            if (this.inkCanvas1.EditingMode != InkCanvasEditingMode.Ink)
                            {
                                this.inkCanvas1.EditingMode = InkCanvasEditingMode.Ink;
                            }
                        }
                    }
                    break;



                default:
                    break;
            }
        }

        #region Editing Tools

        /// <summary>
        /// Switches to whole-stroke erasing and unchecks all six width buttons. Unchecking raises
        /// no Checked event, so the pen attributes stay as they were.
        /// </summary>
        private void btnErase_Click(object sender, RoutedEventArgs e)
        {
            inkCanvas1.EditingMode = InkCanvasEditingMode.EraseByStroke;
            radBtn1.IsChecked = false;
            radBtn2.IsChecked = false;
            radBtn3.IsChecked = false;
            radBtn4.IsChecked = false;
            radBtn5.IsChecked = false;
            radBtn6.IsChecked = false;
        }
        /// <summary>
        /// Does nothing after a cancel has dropped the command stack. An InvalidOperationException
        /// from Undo is ignored, so the click simply has no effect.
        /// </summary>
        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            if (_cmdStack != null)
            {
                try
                {
                    _cmdStack.Undo();
                }
                catch (InvalidOperationException)
                {

                }
            }
        }

        /// <summary>
        /// Each width button passes its number straight to SetPenThickness as the tip diameter.
        /// </summary>
        private void btnThickness1_Click(object sender, RoutedEventArgs e)
        {
            SetPenThickness(1);
        }

        private void btnThickness2_Click(object sender, RoutedEventArgs e)
        {
            SetPenThickness(2);
        }

        private void btnThickness3_Click(object sender, RoutedEventArgs e)
        {
            SetPenThickness(3);
        }

        private void btnThickness4_Click(object sender, RoutedEventArgs e)
        {
            SetPenThickness(4);
        }

        private void btnThickness5_Click(object sender, RoutedEventArgs e)
        {
            SetPenThickness(5);
        }

        private void btnThickness6_Click(object sender, RoutedEventArgs e)
        {
            SetPenThickness(6);
        }

        /// <summary>
        /// Replaces the default drawing attributes instead of editing them, keeps the current
        /// palette colour, and forces the pen cursor on the view box. Does nothing until InitCanvas
        /// has created the palette view model.
        /// </summary>
        private void SetPenThickness(int height)
        {
            if (ColorPaletteVM == null) return;
            // Equal width and height with an ellipse tip give a round tip of that diameter.
            // Pressure is ignored so the width stays constant, and curve fitting smooths each
            // stroke.
            var attributes = new DrawingAttributes
                             {
                                 Width = height,
                                 Height = height,
                                 Color = ColorPaletteVM.SelectedColorBrush.Color,
                                 IsHighlighter = false,
                                 IgnorePressure = true,
                                 StylusTip = StylusTip.Ellipse,
                                 FitToCurve = true
                             };
            this.inkCanvas1.DefaultDrawingAttributes = attributes;
            inkCanvas1.EditingMode = InkCanvasEditingMode.Ink;
            this.editorViewBx.ForceCursor = true;
            this.editorViewBx.Cursor = System.Windows.Input.Cursors.Pen;
        }

        /// <summary>
        /// The render must contain the canvas alone at the background image's size. The background
        /// element is hidden and the canvas background removed first, so the transparent Pbgra32
        /// bitmap holds only ink.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string returnFilePath = null;
            try
            {
                var model = ((SketchViewModel)base.DataContext);
                var imageSize = new Size((int)model.BackgroundImage.Width, (int)model.BackgroundImage.Height);
                backgroundImg.Visibility = System.Windows.Visibility.Collapsed;
                inkCanvas1.Background = new SolidColorBrush(Colors.Transparent);
                inkCanvas1.Background = null;

                inkCanvas1.InvalidateVisual();
                // Measure, Arrange and UpdateLayout force a layout pass at the exact image size
                // before rendering.
                inkCanvas1.Measure(imageSize);
                inkCanvas1.Arrange(new Rect(imageSize));

                this.UpdateLayout();

                // At 96 dpi one unit is one pixel, so a 640 by 480 image gives a 640 by 480
                // bitmap.
                var bitmap = new RenderTargetBitmap((int)imageSize.Width, (int)imageSize.Height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(inkCanvas1);

                var pngImage = new PngBitmapEncoder();
                pngImage.Frames.Add(BitmapFrame.Create(bitmap));
                var fixedDestDrawing = new BitmapImage();

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    pngImage.Save(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    fixedDestDrawing.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the BitmapImage stays
                    // usable after the memory stream is disposed.
                    fixedDestDrawing.CacheOption = BitmapCacheOption.OnLoad; fixedDestDrawing.StreamSource = memoryStream;
                    fixedDestDrawing.EndInit();
                }
                // FinalImage receives the decoded ink image. ResetCanvas(false) then detaches the
                // handlers but keeps the strokes and the command stack, so edits are not recorded
                // again until InitCanvas runs on a later DataContext change.
                model.FinalImage = fixedDestDrawing;

                // Reset sketch UI
                ResetCanvas(false);
                backgroundImg.Visibility = System.Windows.Visibility.Visible;
                string myPhotos = Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures).ToString() + "\\Dalradex Messages";
                if (!Directory.Exists(myPhotos))
                {
                    Directory.CreateDirectory(myPhotos);
                }
                // The file name is INK_ plus a twelve-digit day, month, year, hour, minute and
                // second stamp. FileMode.Create overwrites a file written in the same second.
                returnFilePath = myPhotos + @"\" + "INK_" + DateTime.Now.ToString("ddMMyyHHmmss") + ".png";
                using (FileStream stream5 = new FileStream(returnFilePath, FileMode.Create, FileAccess.Write))
                {
                    PngBitmapEncoder encoder5 = new PngBitmapEncoder();
                    // Encodes the decoded FinalImage, not the render target, as PNG.
                    encoder5.Frames.Add(BitmapFrame.Create((BitmapSource)model.FinalImage));
                    encoder5.Save(stream5);
                    stream5.Close();
                }
                model.DoneCommand.Execute(null);
                // The file exists only while DoneCommand runs. It is deleted as soon as that call
                // returns, and it is removed as well if an exception occurs on the way.
                System.IO.File.Delete(returnFilePath);
            }
            catch (Exception ex)
            {
                // On failure, the background is shown again and any temporary PNG is removed, with
                // errors from that delete ignored. The message and stack trace are then logged,
                // and no command is executed.
                backgroundImg.Visibility = System.Windows.Visibility.Visible;
                try
                {
                    if (returnFilePath != null && File.Exists(returnFilePath))
                    {
                        File.Delete(returnFilePath);
                    }
                }
                catch (Exception)
                {
                }
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// The width radio buttons mirror the width buttons: checking radio button N sets a pen
        /// width of N.
        /// </summary>
        private void RadioButton1_Checked(object sender, RoutedEventArgs e)
        {
          
            SetPenThickness(1);
        }

        private void RadioButton2_Checked(object sender, RoutedEventArgs e)
        {
           
            SetPenThickness(2);
        }

        private void RadioButton3_Checked(object sender, RoutedEventArgs e)
        {
           
            SetPenThickness(3);
        }

        private void RadioButton4_Checked(object sender, RoutedEventArgs e)
        {
           
            SetPenThickness(4);
        }

        private void RadioButton5_Checked(object sender, RoutedEventArgs e)
        {
           
            SetPenThickness(5);
        }

        private void RadioButton6_Checked(object sender, RoutedEventArgs e)
        {
           
            SetPenThickness(6);
        }

        /// <summary>
        /// Clears the strokes and the command stack through ResetCanvas(true) before notifying the
        /// view model. A later InitCanvas therefore starts from an empty canvas and fresh history.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var model = ((SketchViewModel)base.DataContext);

            // Reset sketch UI
            ResetCanvas(true);

            // Notify caller we've cancelled sketching
            model.CancelCommand.Execute(null);
        }

        /// <summary>
        /// Eraser choice: lets the canvas show its own cursor instead of the forced pen cursor and
        /// erases whole strokes. The eraser shape is a 12 by 10 rectangle rotated 45 degrees, and
        /// all six width buttons are unchecked.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

            this.editorViewBx.ForceCursor = false;
            inkCanvas1.EditingMode = InkCanvasEditingMode.EraseByStroke;
            this.inkCanvas1.EraserShape = new RectangleStylusShape(12, 10, 45);
            radBtn1.IsChecked = false;
            radBtn2.IsChecked = false;
            radBtn3.IsChecked = false;
            radBtn4.IsChecked = false;
            radBtn5.IsChecked = false;
            radBtn6.IsChecked = false;
        }

        #endregion

        #endregion
        /// <summary>
        /// Public entry for the cancel-style reset: detaches handlers, drops the undo history and
        /// clears the ink.
        /// </summary>
        public void ResetSketchUI()
        {
            ResetCanvas(true);
        }
        // Sets ink canvas to clean state
        private void ResetCanvas(bool IsFromCancel)
        {
            // Remove ink canvas event  handlers
            ColorPaletteVM.PropertyChanged -= ColorPaletteVM_PropertyChanged;
            inkCanvas1.MouseUp -= canvas_MouseUp;
            inkCanvas1.Strokes.StrokesChanged -= Strokes_StrokesChanged;
            inkCanvas1.SelectionMoving -= canvas_SelectionMovingOrResizing;
            inkCanvas1.SelectionResizing -= canvas_SelectionMovingOrResizing;

            // Only a cancel discards work; an OK reset keeps the strokes and the command stack.
            // StrokesChanged was detached above, so clearing the strokes queues no removal
            // command.
            if (IsFromCancel)
            {
                // Reset command stack
                _cmdStack = null;

                // Reset ink canvas
                inkCanvas1.Strokes.Clear();
                // Restores the default width of 1 with the current palette colour.
                radBtn1.IsChecked = true;
                SetPenThickness(1);
            }
        }
       

       
        

        /// <summary>
        /// Initializes only when the DataContext's exact runtime type is SketchViewModel. Null, or
        /// any other type including a subclass, is ignored.
        /// </summary>
        private void SketchEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((this.DataContext == null) || (this.DataContext.GetType() != typeof(SketchViewModel)))
            {
                return;
            }
            InitCanvas();

        }
        
    }

   
}
