/*
 * Drives a window whose DataContext is an ImageEditorViewModel, with one main panel and three
 * sub-editors (caption, sketch, collage). When the view model is assigned, the window subscribes
 * to its PropertyChanged, labels the OK button by mode and sizes mainPanel from the model's Size.
 * Each change of ImageEditorAction swaps which of the four panels is visible. Before the caption
 * or sketch editor opens, mainPanel is rendered into a bitmap that becomes that editor's
 * background. The OK and save-to-gallery handlers render mainPanel to PNG files, and the discard
 * handlers reset sub-editor state and the model's visibility flags. On unload, reflection is used
 * to null the entries of the window's internal effective value array.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using WinWELNEFENCommon.Utilities; 

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Interaction logic for ImageEditorWindow.xaml
    /// </summary>
    public partial class ImageEditorWindow : Window
    {
        #region Private Fields
        /// <summary>
        /// Cached getter for the non-public Value property of a type named EffectiveValueEntry. It
        /// stays null until EffectiveValueEntryValueGetMethod first finds it.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter for DependencyObject's non-public EffectiveValues property.
        /// EffectiveValuesGetMethod fills it on first read, and Usercontrol_Unloaded invokes it.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;
        #endregion
        public ImageEditorWindow()
        {
            // InitializeComponent builds the XAML tree, so mainPanel, btnOkButton and the other
            // named elements exist before any handler below can run.
            InitializeComponent();
            // Subscribed in code rather than in XAML. Unloaded triggers the reflective clearing of
            // effective values.
            Unloaded += Usercontrol_Unloaded;
            // DataContextChanged fires when the owner assigns the view model, and this is where
            // the window wires itself to that model.
            DataContextChanged += ImageEditorWindow_DataContextChanged;
        }
        /// <summary>
        /// Set the dependency properties inside the view
        /// </summary>
        private void ImageEditorWindow_DataContextChanged(object sender,DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext means there is nothing to configure, so the handler leaves the
            // button text and panel size as they are.
            if (DataContext == null)
            {
                return;
            }
            // The types are compared exactly, so a class derived from ImageEditorViewModel would
            // not match and the window would stay unconfigured.
            if (DataContext.GetType() == typeof(WinWELNEFENClient.ViewModels.ImageEditorViewModel))
            {
                try
                {
                    var viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                    //to fix WELNEFEN-1435
                    viewModel.PropertyChanged -= vm_PropertyChanged;
                    // Removing the handler before adding it keeps exactly one subscription when
                    // the same view model is assigned again. Otherwise vm_PropertyChanged would
                    // run once per assignment for every change.
                    viewModel.PropertyChanged += vm_PropertyChanged;
                    // Attach mode labels the button "Attach" and any other mode labels it "Save".
                    // OkButton_Click uses the same mode to choose between calling Attach and
                    // closing the window.
                    if (viewModel.ImgEditorMode == Enums.ImageEditorMode.Attach)
                    {
                        btnOkButton.Content = "Attach";
                        btnOkButton.ToolTip = "Attach";
                    }
                    else
                    {
                        btnOkButton.Content = "Save";
                        btnOkButton.ToolTip = "Save";
                    }
                    // The casts truncate fractions, so a width of 640.7 becomes 640. Every
                    // RenderTargetBitmap below uses the same truncated size at 96 DPI, so a render
                    // covers the panel pixel for pixel.
                    mainPanel.Width = (int)viewModel.Size.Width;
                    mainPanel.Height = (int)viewModel.Size.Height;
                }
                catch (Exception ex)
                {
                    // Any failure is only logged, so the button text and panel size can keep their
                    // XAML defaults.
                    Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// render the background image for Sketch, to show the sketch in Image Editor
        /// </summary>
        private BitmapImage GetSketchBackground()
        {
            // Makes a snapshot of mainPanel without the sketch result, used as the surface the
            // sketch editor draws on. Any exception returns null, which the caller stores as the
            // background.
            try
            {
                WinWELNEFENClient.ViewModels.ImageEditorViewModel viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly
                // Size.Width by Size.Height pixels. Pbgra32 keeps the alpha channel.
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)viewModel.Size.Width,(int)viewModel.Size.Height,96,96,PixelFormats.Pbgra32);
                // SketchFinal is collapsed before Render so that the previous sketch result is not
                // part of the snapshot. If an exception occurs before the line that restores it,
                // the catch returns null and SketchFinal stays collapsed.
                SketchFinal.Visibility = Visibility.Collapsed;

                bitmap.Render(mainPanel);
                PngBitmapEncoder encoder = new PngBitmapEncoder();

                // Encoding to PNG and decoding back turns the render into a plain BitmapImage that
                // no longer depends on the live visual tree.
                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                BitmapImage bmp = new BitmapImage();

                using (MemoryStream ms = new MemoryStream())
                {
                    // The PNG bytes go into memory only; nothing is written to disk here.
                    encoder.Save(ms);

                    // The stream is rewound after Save, because otherwise the decoder would start
                    // at the end and find no data.
                    ms.Seek(0,SeekOrigin.Begin);

                    bmp.BeginInit();
                    // OnLoad makes EndInit read the whole stream immediately. This is required
                    // because the MemoryStream is disposed when the using block ends.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = ms;
                    bmp.EndInit();
                }

                // The sketch layer is shown again so mainPanel looks unchanged once the snapshot
                // is taken.
                SketchFinal.Visibility = Visibility.Visible;

                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// render the background image for Caption, to show the caption in Image Editor
        /// </summary>
        private BitmapImage GetCaptionBackground()
        {
            // Same steps as GetSketchBackground, but it leaves the caption result out of the
            // snapshot. Any exception returns null.
            try
            {
                WinWELNEFENClient.ViewModels.ImageEditorViewModel viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)viewModel.Size.Width,(int)viewModel.Size.Height,96,96,PixelFormats.Pbgra32);
                // CaptionFinal is collapsed so the current caption is not baked into the
                // background the caption editor works on. If an exception occurs, it stays
                // collapsed.
                CaptionFinal.Visibility = Visibility.Collapsed;
                bitmap.Render(mainPanel);

                PngBitmapEncoder encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                BitmapImage bmp = new BitmapImage();
                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);

                    ms.Seek(0,SeekOrigin.Begin);

                    bmp.BeginInit();
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = ms;
                    bmp.EndInit();
                }

                CaptionFinal.Visibility = Visibility.Visible;

                return bmp;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Handler that switches the visible editor panel when the editor action changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void vm_PropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This can still fire from a model that was the DataContext earlier, so the current
            // DataContext is checked instead of the sender.
            if (DataContext == null)
            {
                return;
            }
            if (DataContext.GetType() != typeof(WinWELNEFENClient.ViewModels.ImageEditorViewModel))
            {
                return;
            }

            try
            {
                // Only the ImageEditorAction property name is handled, and every other property
                // change is ignored.
                switch (e.PropertyName)
                {
                    case "ImageEditorAction":
                        {
                            var vm = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                            // Each listed action leaves exactly one of mainPanel, captionPanel,
                            // sketchPanel and collagePanel visible. An action value without a case
                            // changes nothing.
                            switch (vm.ImageEditorAction)
                            {
                                case WinWELNEFENClient.Enums.ImageEditorAction.None:
                                    {
                                        if (vm != null)
                                        {
                                            if (vm.CaptionVM != null)
                                            {
                                                // Setting Source to null first makes the Image take
                                                // the source anew. Assigning the same FinalImage
                                                // instance again by itself would not count as a
                                                // change of the property.
                                                CaptionFinal.Source = null;
                                                CaptionFinal.Source = vm.CaptionVM.FinalImage;
                                            }
                                            if (vm.CollageVM != null)
                                            {
                                                CollageFinal.Source = null;
                                                CollageFinal.Source = vm.CollageVM.FinalImage;
                                            }
                                            if (vm.SketchVM != null)
                                            {
                                                SketchFinal.Source = null;
                                                SketchFinal.Source = vm.SketchVM.FinalImage;
                                            }
                                            // A collage is built on the model's FinalImage as its
                                            // background (see the Collage case), so the plain
                                            // FinalImage layer is hidden while a collage result
                                            // exists. After a collage discard, CollageFinal.Source
                                            // is null and the plain image shows again.
                                            if (CollageFinal.Source == null)
                                            {
                                                FinalImage.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                FinalImage.Visibility = Visibility.Collapsed;
                                            }
                                        }
                                        // Back on the main view every sub-editor panel is
                                        // collapsed, whether or not any sub-editor model exists.
                                        mainPanel.Visibility = Visibility.Visible;
                                        captionPanel.Visibility = Visibility.Collapsed;
                                        sketchPanel.Visibility = Visibility.Collapsed;
                                        collagePanel.Visibility = Visibility.Collapsed;
                                    }
                                    break;

                                case WinWELNEFENClient.Enums.ImageEditorAction.Collage:
                                    {
                                        // Clearing DataContext first makes collagePanel
                                        // re-evaluate all its bindings when CollageVM is set
                                        // again, even if it is the same instance.
                                        collagePanel.DataContext = null;
                                        ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).CollageVM.BackgroundImage = ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).FinalImage;
                                        // The background is assigned before the panel is rebound,
                                        // so it is already present when the bindings re-evaluate.
                                        // Unlike caption and sketch, the collage background is the
                                        // model's FinalImage rather than a render of mainPanel.
                                        collagePanel.DataContext = ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).CollageVM;

                                        mainPanel.Visibility = Visibility.Collapsed;
                                        captionPanel.Visibility = Visibility.Collapsed;
                                        sketchPanel.Visibility = Visibility.Collapsed;
                                        collagePanel.Visibility = Visibility.Visible;
                                    }
                                    break;
                                case WinWELNEFENClient.Enums.ImageEditorAction.Caption:
                                    {
                                        captionPanel.DataContext = null;
                                        ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).CaptionVM.BackgroundImage = GetCaptionBackground();
                                        // The sequence renders once, rebinds, then clears and
                                        // renders again. As a result, the final BackgroundImage
                                        // value is assigned while captionPanel is already bound to
                                        // CaptionVM. If CaptionVM is null, the exception is logged
                                        // by the catch and the panels keep their current
                                        // visibility.
                                        captionPanel.DataContext = ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).CaptionVM;
                                        ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).CaptionVM.BackgroundImage = null;
                                        ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).CaptionVM.BackgroundImage = GetCaptionBackground();
                                        // Only after the background steps succeed is the caption
                                        // editor shown in place of the main panel.
                                        mainPanel.Visibility = Visibility.Collapsed;
                                        captionPanel.Visibility = Visibility.Visible;
                                        sketchPanel.Visibility = Visibility.Collapsed;
                                        collagePanel.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                case WinWELNEFENClient.Enums.ImageEditorAction.Sketch:
                                    {
                                        // Unlike the caption case, the background is cleared and
                                        // set before SketchVM is rebound. A null SketchVM throws
                                        // into the catch before any visibility changes.
                                        sketchPanel.DataContext = null;
                                        ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).SketchVM.BackgroundImage = null;
                                        ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).SketchVM.BackgroundImage = GetSketchBackground();
                                        sketchPanel.DataContext = ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).SketchVM;

                                        // The sketch editor replaces the main panel only after its
                                        // background is in place.
                                        mainPanel.Visibility = Visibility.Collapsed;
                                        captionPanel.Visibility = Visibility.Collapsed;
                                        sketchPanel.Visibility = Visibility.Visible;
                                        collagePanel.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                // Enhance returns to the main panel view without touching any
                                // sub-editor model or final image source.
                                case WinWELNEFENClient.Enums.ImageEditorAction.Enhance:
                                    {
                                        mainPanel.Visibility = Visibility.Visible;
                                        captionPanel.Visibility = Visibility.Collapsed;
                                        sketchPanel.Visibility = Visibility.Collapsed;
                                        collagePanel.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Errors from a missing sub-editor model or a failed render are logged, and the
                // visible panel stays as it was.
                Logger.Log(new LogEntry("Error : In vm_PropertyChanged " + ex.Message + "Stacktrace : " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Clear all effective values on unloaded for the page
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Gets the window's internal effective value array by reflection and sets every entry
            // to null. Any exception is swallowed, including a missing member or a null result, so
            // unloading continues unaffected.
            try
            {
                // Invoke with this window as target and no arguments calls the property getter.
                // Casting to Array lets the loop write elements without knowing their element
                // type.
                var values = this.EffectiveValuesGetMethod.Invoke(this,null) as Array;
                if (values == null)
                {
                    // Thrown only to jump into the empty catch when the getter returns nothing
                    // usable as an Array.
                    throw new InvalidOperationException();
                }

                // Runs over indices 0 to Length-1. For reference-type elements, SetValue(null, i)
                // stores null, and for value-type elements it stores the type's default value.
                for (int i = 0;i <= values.Length - 1;i++)
                {
                    values.SetValue(null,i);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get a MethodInfo using reflection.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                // The lookup runs once per window instance, and later reads return the cached
                // MethodInfo.
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // The first type with the short name EffectiveValueEntry in assembly
                    // enumeration order wins, whatever assembly or namespace it comes from.
                    Type type = AppDomain.CurrentDomain.GetAssemblies()
                      .SelectMany(a => a.GetTypes())
                      .Where(t => t.Name == "EffectiveValueEntry")
                      .FirstOrDefault();
                    if (type == null) { throw new InvalidOperationException(); }

                    // NonPublic | Instance finds the internal instance property, and DeclaredOnly
                    // ignores members inherited from base types.
                    PropertyInfo mi = type.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance);
                    if (mi == null) { throw new InvalidOperationException(); }

                    // Passing true lets GetGetMethod return a non-public getter.
                    this.effectiveValueEntryValueGetMethod = mi.GetGetMethod(true);
                    // If any lookup step fails, an InvalidOperationException is thrown. The field
                    // is then null or left null, so the next read repeats the whole search.
                    if (effectiveValueEntryValueGetMethod == null) { throw new InvalidOperationException(); }
                }
                return this.effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Get a MethodInfo using reflection.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    // The search starts from DependencyObject itself because DeclaredOnly would
                    // not see the property through the window's own type, which only inherits it.
                    Type t = typeof(System.Windows.DependencyObject);

                    PropertyInfo pi = t.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance);
                    if (pi == null) { throw new InvalidOperationException(); }

                    this.effectiveValuesGetMethod = pi.GetGetMethod(true);
                    // The result is cached in an instance field, so each window repeats this
                    // reflection once.
                    if (effectiveValuesGetMethod == null) { throw new InvalidOperationException(); }
                }
                return this.effectiveValuesGetMethod;
            }
        }

        // Method for the command Minimize
        void MinimizeWindow(object sender,RoutedEventArgs e)
        {
            try
            {
                // Setting WindowState raises StateChanged. Window_StateChanged only reacts to
                // Maximized, so minimizing goes through.
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                // Failures go to the common exception handler at low priority rather than to the
                // logger.
                WinWELNEFENCommon.Utilities.ExceptionHandler.HandleException(ex, "Error occurred while Minimizing the Window", WinWELNEFENCommon.Enums.ExceptionPriority.Low);
            }
        }

        // Method for the Command called Close
        /// <summary>
        /// Invokes cancel Method, if the Edit mode was Attachment otherwise closes the window
        /// </summary>
        private void CloseButton_Click(object sender,RoutedEventArgs e)
        {
            // A null or other-typed DataContext throws here, and OnCloseClick catches and logs it.
            var viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
            if (viewModel.ImgEditorMode == Enums.ImageEditorMode.Attach)
            {
                // In Attach mode the window is not closed here, and leaving it to the model's
                // Cancel.
                viewModel.Cancel();
            }
            else
            {
                Close();
            }
        }

        // Method for the dragging operation of the MainWindow
        private void Grid_MouseDown(object sender,MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, which is why it is guarded by the
            // check and wrapped in the catch.
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove returns only when the button is released. Marking the event handled
                    // stops it from bubbling to the window's ancestors.
                    DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.ExceptionHandler.HandleException(ex, "Error occurred while dragging the Window", WinWELNEFENCommon.Enums.ExceptionPriority.Low);
            }
        }
        #region EventHandler
        /// <summary>
        /// Calls minimize window method on click of minimize button
        /// </summary>       
        private void OnMinimizeClick(object sender,RoutedEventArgs e)
        {
            try
            {
                // MinimizeWindow reports its own failures, so this catch only logs anything that
                // escapes it.
                MinimizeWindow(sender,e);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Method executed when close button is clicked on image editor window
        /// </summary>       
        private void OnCloseClick(object sender,RoutedEventArgs e)
        {
            try
            {
                // Close requests are routed through CloseButton_Click, and anything it throws is
                // logged, such as an InvalidCastException when DataContext is not the view model.
                CloseButton_Click(sender,e);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Event executed when collage is clicked in image editor
        /// </summary>
        private void btnCollage_Click(object sender,RoutedEventArgs e)
        {
            // This only sets the action. Switching panels and preparing the collage background is
            // done by vm_PropertyChanged, which reacts to the ImageEditorAction property name.
            try
            {
                ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).ImageEditorAction = Enums.ImageEditorAction.Collage;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Event executed when cpation editor is clicked in image editor
        /// </summary>
        private void btnCaption_Click(object sender,RoutedEventArgs e)
        {
            // The caption background render happens in vm_PropertyChanged once this action value
            // is set.
            try
            {
                ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).ImageEditorAction = Enums.ImageEditorAction.Caption;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Event executed when sketch editor is clicked in image editor
        /// </summary>
        private void btnSketch_Click(object sender,RoutedEventArgs e)
        {
            // The sketch background render happens in vm_PropertyChanged once this action value is
            // set.
            try
            {
                ((WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext).ImageEditorAction = Enums.ImageEditorAction.Sketch;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Event executed when Enahnce Image is clicked in image editor
        /// </summary>
        private void btnEnhance_Click(object sender,RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Event executed when Ok button is clicked in Image editor for any
        /// type of Editing done
        /// </summary>
        private void OkButton_Click(object sender,RoutedEventArgs e)
        {
            // Writes the result into a temp folder under the attachment root and stores that path
            // in FinalImagePath. It then either attaches or closes depending on the editor mode,
            // and any failure is logged with the window left open.
            try
            {
                WinWELNEFENClient.ViewModels.ImageEditorViewModel viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                // The file name is the current time down to milliseconds, followed by the
                // extension of the original file.
                var commonString = string.Format("{0}",DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));
                string fileName = commonString + Path.GetExtension(viewModel.OriginalPath);
                var fileINfo = new FileInfo(viewModel.OriginalPath);
                // The temp folder is not created here. If it is missing, CopyTo or the FileStream
                // throws, and the catch logs it without attaching or closing.
                string filePath = WinWELNEFENDataLibrary.Models.UserSettings.RootAttachmentPath + "\\temp";
                string targetPath = System.IO.Path.Combine(filePath,fileName);
                
                //unedited images are copied as they are
                //otheriwse, we save a png version
                if(!viewModel.IsCaption && !viewModel.IsCollage && !viewModel.IsSketch)
                {
                    // Images with no caption, collage or sketch are copied byte for byte. CopyTo
                    // does not overwrite, so an existing file with the same name throws into the
                    // catch.
                    fileINfo.CopyTo(targetPath);
                    viewModel.FinalImagePath = targetPath;
                }
                else
                {
                    // The same render as the background helpers, but with every result layer
                    // visible, so the file holds the composite that mainPanel currently shows.
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)viewModel.Size.Width,(int)viewModel.Size.Height,96,96,PixelFormats.Pbgra32);

                    bitmap.Render(mainPanel);
                    PngBitmapEncoder encoder = new PngBitmapEncoder();

                    encoder.Frames.Add(BitmapFrame.Create(bitmap));

                    BitmapImage bmp = new BitmapImage();

                    using (MemoryStream ms = new MemoryStream())
                    {
                        encoder.Save(ms);

                        ms.Seek(0,SeekOrigin.Begin);

                        bmp.BeginInit();
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.StreamSource = ms;
                        bmp.EndInit();
                    }

                    // A new encoder writes the render to disk. FileMode.Create replaces any file
                    // that already has this name.
                    using (FileStream fs = new FileStream(targetPath,FileMode.Create,FileAccess.Write))
                    {
                        PngBitmapEncoder enc = new PngBitmapEncoder();
                        enc.Frames.Add(BitmapFrame.Create(bitmap));
                        enc.Save(fs);
                        fs.Close();
                    }

                    viewModel.FinalImagePath = targetPath;
                }

                // FinalImagePath is assigned in both branches before this point, so Attach and
                // whatever handles the closed window can read it.
                if (viewModel.ImgEditorMode == Enums.ImageEditorMode.Attach)
                {
                    viewModel.Attach();
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Event executed when cancel button is clicked in image editor
        /// </summary>
        private void btnCancelButton_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                // Same decision as CloseButton_Click: Attach mode defers to the model's Cancel and
                // other modes close. Here a bad DataContext is logged by this handler's own catch.
                var viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                if (viewModel.ImgEditorMode == Enums.ImageEditorMode.Attach)
                {
                    viewModel.Cancel();
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Event executed on change of the window state,
        /// a maximized window is set back to normal
        /// </summary>
        private void Window_StateChanged(object sender,System.EventArgs e)
        {
            // Whenever the window becomes Maximized, it is set back to Normal at once, so the
            // editor keeps its size. Topmost is set before that change and cleared after it.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.Topmost = true;
                this.WindowState = WindowState.Normal;
                this.Topmost = false;
            }
        }

        /// <summary>
        /// Event executed when collage items are discarded
        /// </summary>
        private void DicardCollagebtn_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                // Resets the collage to a single item, the background it was built on. It then
                // clears the collage flags, recomputes the model's button visibilities and returns
                // to the main view.
                WinWELNEFENClient.ViewModels.ImageEditorViewModel viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                if (viewModel != null)
                {
                    // Clearing and then adding BackgroundImage as the first item leaves exactly
                    // one collage item.
                    viewModel.CollageVM.ClearAllCollageItems();
                    viewModel.CollageVM.OnAddFirstItem(viewModel.CollageVM.BackgroundImage);
                    
                    viewModel.CollageVM.ChangeTemplateMode();
                    //Update the Layout of CollagePanel to apply DataBinding
                    this.collagePanel.UpdateLayout();
                    //To prompt loading of final image, after clearing previous image
                    viewModel.CollageVM.FinalImage = null;
                    // The collage flag and its discard button are cleared before
                    // HandleDiscardOptionsVisibility runs, so the recomputation sees the collage
                    // as gone.
                    viewModel.IsCollage = false;
                    viewModel.DiscardCollageVisibility = Visibility.Collapsed;
                    viewModel.HandleDiscardOptionsVisibility();
                    // Depending on the recomputed DiscardOptionsVisibility, the action buttons and
                    // discard-changes button are either both hidden or both shown.
                    if (viewModel.DiscardOptionsVisibility == Visibility.Visible)
                    {
                        viewModel.ImageEditorActionsVisibility = Visibility.Collapsed;
                        viewModel.DiscardChangesVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        viewModel.ImageEditorActionsVisibility = Visibility.Visible;
                        viewModel.DiscardChangesVisibility = Visibility.Visible;
                        // Both Handle calls run after the two visibilities are set, so they see
                        // the new values.
                        viewModel.HandleDiscardOptionsVisibility();
                        viewModel.HandleDiscardChangesVisibility();
                    }
                    // Going back to None lets vm_PropertyChanged reload CollageFinal from
                    // CollageVM.FinalImage, which is now null. That hides the collage result and
                    // shows the plain FinalImage again.
                    viewModel.ImageEditorAction = Enums.ImageEditorAction.None;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Event executed when caption items are discarded
        /// </summary>
        private void DiscardCaptionbtn_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                WinWELNEFENClient.ViewModels.ImageEditorViewModel viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                // Runs only when a caption edit exists. Unlike the collage discard, it drops
                // CaptionVM entirely and leaves ImageEditorAction unchanged.
                if (viewModel != null && viewModel.IsCaption)
                {
                    // The panel's UI is reset before CaptionVM is set to null. CaptionFinal is
                    // cleared directly because the None case only reloads it when CaptionVM is not
                    // null.
                    captionPanel.ResetUI();
                    CaptionFinal.Source = null;
                    viewModel.CaptionVM = null;
                    viewModel.IsCaption = false;
                    viewModel.DiscardCaptionVisibility = Visibility.Collapsed;
                    viewModel.HandleDiscardOptionsVisibility();
                    // The button visibility logic is the same as in the collage discard, applied
                    // after the caption flag and its discard button are cleared.
                    if (viewModel.DiscardOptionsVisibility == Visibility.Visible)
                    {
                        viewModel.ImageEditorActionsVisibility = Visibility.Collapsed;
                        viewModel.DiscardChangesVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        viewModel.ImageEditorActionsVisibility = Visibility.Visible;
                        viewModel.DiscardChangesVisibility = Visibility.Visible;
                        viewModel.HandleDiscardOptionsVisibility();
                        viewModel.HandleDiscardChangesVisibility();
                    }
                  
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Event executed when sketch items are discarded
        /// </summary>
        private void DiscardSketchbtn_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                WinWELNEFENClient.ViewModels.ImageEditorViewModel viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                // Runs only when a sketch edit exists. It drops SketchVM and leaves
                // ImageEditorAction unchanged, in the same way as the caption discard.
                if (viewModel != null && viewModel.IsSketch)
                {
                    // The sketch panel's UI is reset before SketchVM is set to null. SketchFinal
                    // is cleared directly because the None case only reloads it when SketchVM is
                    // not null.
                    sketchPanel.ResetSketchUI();
                    SketchFinal.Source = null;
                    viewModel.SketchVM = null;
                    viewModel.IsSketch = false;
                    viewModel.DiscardSketchVisibility = Visibility.Collapsed;
                    viewModel.HandleDiscardOptionsVisibility();
                    // The button visibility logic is the same as in the other discard handlers,
                    // applied after the sketch flag and its discard button are cleared.
                    if (viewModel.DiscardOptionsVisibility == Visibility.Visible)
                    {
                        viewModel.ImageEditorActionsVisibility = Visibility.Collapsed;
                        viewModel.DiscardChangesVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        viewModel.ImageEditorActionsVisibility = Visibility.Visible;
                        viewModel.DiscardChangesVisibility = Visibility.Visible;
                        viewModel.HandleDiscardOptionsVisibility();
                        viewModel.HandleDiscardChangesVisibility();
                    }                   
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Saves the current image to the gallery
        /// </summary>
        private void SaveToGallery_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                // Renders mainPanel once and writes it as a PNG into a folder under the common
                // Pictures folder. Success and failure each show a message box, and failures are
                // also logged.
                WinWELNEFENClient.ViewModels.ImageEditorViewModel viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)viewModel.Size.Width,(int)viewModel.Size.Height,96,96,PixelFormats.Pbgra32);

                bitmap.Render(mainPanel);
                PngBitmapEncoder encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                BitmapImage bmp = new BitmapImage();

                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);

                    ms.Seek(0,SeekOrigin.Begin);

                    bmp.BeginInit();
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = ms;
                    bmp.EndInit();
                }

                // The folder sits under the all-users Pictures folder rather than the current
                // user's, and CreateDirectory runs only when it is missing.
                string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonPictures).ToString() + "\\Dalradex Messages";

                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }


                // The file name has one-second resolution, so two saves within the same second
                // target the same path. FileMode.Create then replaces the earlier file.
                string path = folderPath + "\\" + "WELNEFEN_" + DateTime.Now.ToString("ddMMyyHHmmss") + ".png";

                using (FileStream fs = new FileStream(path,FileMode.Create,FileAccess.Write))
                {
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bitmap));
                    enc.Save(fs);
                    fs.Close();
                }

                MessageBox.Show("Image successfully saved to Gallery","Message+",MessageBoxButton.OK);

            }
            catch(Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                MessageBox.Show("Unable to save image to the Gallery","Message+",MessageBoxButton.OK);
            }
        }

        private void Window_PreviewKeyDown(object sender,System.Windows.Input.KeyEventArgs e)
        {
            // This runs in the tunnelling phase before the focused element gets the key. While the
            // caption editor is active, any key press moves focus to the caption text box.
            var viewModel = (WinWELNEFENClient.ViewModels.ImageEditorViewModel)DataContext;
            if(viewModel.ImageEditorAction == Enums.ImageEditorAction.Caption)
            {
                captionPanel.txtCaption.Focus();
            }
        }

        /// <summary>
        /// Stop the double click event handler at the top level
        /// </summary>
        private void btnCaption_MouseDoubleClick(object sender,MouseButtonEventArgs e)
        {            
            // Marking the double click handled stops it from routing on to the button's ancestors.
            e.Handled = true;
        }

        private void btnSketch_MouseDoubleClick(object sender,MouseButtonEventArgs e)
        {            
            // Marking the double click handled stops it from routing on to the button's ancestors,
            // in the same way as for the caption button.
            e.Handled = true;
        }
        #endregion
    }
}
