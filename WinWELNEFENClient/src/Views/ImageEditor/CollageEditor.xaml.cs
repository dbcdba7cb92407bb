/*
 * Code-behind for a collage editor that sizes a canvas from a CollageViewModel, lets the user pick
 * a background colour and switch template layouts, and on OK renders the canvas to a BitmapImage
 * handed back to the view model. Setting the DataContext drives setup: it subscribes to the view
 * model's property changes and calls InitCanvas, which creates the colour palette view model and
 * shows the remove buttons of the collage items that exist. A TemplateMode change rebuilds the
 * content control's visual tree. OK checks that every grid of the chosen template holds an image,
 * hides the remove buttons, renders, stores FinalImage, detaches the palette handler and runs
 * DoneCommand.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Controls;
using System.Reflection;
using System.Linq;
using System.ComponentModel;
using WinWELNEFENClient.ViewModels;
using System.Windows.Media;
using WinWELNEFENClient.ViewModels.ImageEditor;
using WinWELNEFENClient.Enums;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Interaction logic for CollageEditor.xaml
    /// </summary>
    public partial class CollageEditor : UserControl
    {
        /// <summary>
        /// Created anew by InitCanvas on each DataContext change. Changes to its SelectedColorBrush
        /// feed the collage background.
        /// </summary>
        private ColorPaletteViewModel ColorPaletteVM;
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter of the non-public EffectiveValues property of DependencyObject, looked up
        /// once by EffectiveValuesGetMethod.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public CollageEditor()
        {
            this.InitializeComponent();
            // The control starts on the add-picture panel. The border options panel is only shown
            // after btnBorders is clicked.
            this.grdAddPicture.Visibility = Visibility.Visible;
            this.grdBorderOptions.Visibility = Visibility.Collapsed;
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
            // All view-model wiring waits for a DataContext, so none of the palette or template
            // handling works before one is set.
            this.DataContextChanged += CollageEditor_DataContextChanged;
        }

        //initialize viewmodel for color picker and add handler
        private void InitCanvas()
        {
            try
            {
                ColorPaletteVM = new ColorPaletteViewModel();
                this.colorPalette1.DataContext = this.ColorPaletteVM;
                this.ColorPaletteVM.PropertyChanged += ColorPaletteVM_PropertyChanged;

                // This is a hard cast: a DataContext of another type throws here, and the catch
                // below skips the rest of the setup.
                CollageViewModel collageVM = (CollageViewModel)this.DataContext;

                // Assign the selected canvas size received from invite view to collage canvas width & height proptery
                this.canCollageMain.Width = (int)collageVM.Size.Width;
                // Sizes are truncated to whole pixels, e.g. 800.6 becomes 800, matching the
                // integer size used for the RenderTargetBitmap in OkButton_Click.
                this.canCollageMain.Height = (int)collageVM.Size.Height;

                // Null items are skipped, so only the collage items that exist get a visible
                // remove button.
                if (collageVM.CollageItem1 != null)
                {
                    collageVM.CollageItem1.RemoveButtonVisibility = System.Windows.Visibility.Visible;
                }
                if (collageVM.CollageItem2 != null)
                {
                    collageVM.CollageItem2.RemoveButtonVisibility = System.Windows.Visibility.Visible;
                }
                if (collageVM.CollageItem3 != null)
                {
                    collageVM.CollageItem3.RemoveButtonVisibility = System.Windows.Visibility.Visible;
                }
                if (collageVM.CollageItem4 != null)
                {
                    collageVM.CollageItem4.RemoveButtonVisibility = System.Windows.Visibility.Visible;
                }
                if (collageVM.CollageItem5 != null)
                {
                    collageVM.CollageItem5.RemoveButtonVisibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            { }
        }

        // Reinitialize canvas based on the template mode
        private void CollageEditor_DataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.DataContext == null)
            {
                return;
            }

            // The exact-type test excludes subclasses. Removing before adding keeps a single
            // subscription when the same view model is assigned again.
            if (this.DataContext.GetType() == typeof(CollageViewModel))
            {
                ((CollageViewModel)this.DataContext).PropertyChanged -= CollageEditor_PropertyChanged;
                ((CollageViewModel)this.DataContext).PropertyChanged += CollageEditor_PropertyChanged;
            }

            // This runs for any non-null DataContext, so the palette view model is rebuilt on
            // every change.
            InitCanvas();
        }

        // On selecting color from color picker 
        private void ColorPaletteVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The picked brush is copied straight to the view model's BackGroundBrush. Other
                // palette properties are ignored.
                case "SelectedColorBrush":
                    ((CollageViewModel)this.DataContext).BackGroundBrush = ColorPaletteVM.SelectedColorBrush;
                    break;
            }
        }

        // On selecting template reinit UI accordingly
        private void CollageEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TemplateMode":
                     if(this.DataContext == null)
                     {
                         return;
                     }

                     if (this.DataContext.GetType() == typeof(CollageViewModel))
                     {
                         // Clearing Content first makes the reassignment a real change, so the
                         // ContentControl re-selects its template for the new TemplateMode.
                         // Assigning the same object again on its own would not change the
                         // property.
                         this.contentcontrol.Content = null;
                         this.contentcontrol.Content = this.DataContext;

                         // Resetting the layout on selecting template.
                         this.contentcontrol.UpdateLayout();
                     }
                    break;
            }
        }

        // On unloaded on tabbing to other tabs
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // The cleanup below runs only while the dispatcher is shutting down. An ordinary
            // unload, such as switching tabs, returns here and keeps the control's state.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // Reads the internal EffectiveValues array of DependencyObject through reflection
                // and sets every slot to null, dropping this control's references to its stored
                // property values. A failed lookup or invoke is caught and ignored.
                Array effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null) throw new InvalidOperationException();
                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception err)
            { }
        }

        #region Private Methods

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    Type entryType = AppDomain.CurrentDomain.GetAssemblies()
                                              .SelectMany(a => a.GetTypes())
                                              .Where(t => t.Name == "EffectiveValueEntry")
                                              .FirstOrDefault();
                    if (entryType == null) throw new InvalidOperationException();
                    PropertyInfo valueProperty = entryType.GetProperty("Value", BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
                    if (valueProperty == null) throw new InvalidOperationException();
                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true); 
                    if (effectiveValueEntryValueGetMethod == null) throw new InvalidOperationException();
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                // The getter is looked up once and cached. It throws InvalidOperationException if
                // DependencyObject has no such non-public property or getter.
                if (effectiveValuesGetMethod == null)
                {
                    Type ftype = typeof(DependencyObject);
                    PropertyInfo effectiveValuesProperty = ftype.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
                    if (effectiveValuesProperty == null) throw new InvalidOperationException();
                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null) throw new InvalidOperationException();
                }
                return effectiveValuesGetMethod;
            }
        }

        #endregion

        /// <summary>
        /// Swaps the add-picture panel for the border options; btnBack_Click reverses the swap.
        /// </summary>
        private void btnBorders_Click(object sender, RoutedEventArgs e)
        {
            this.grdAddPicture.Visibility = Visibility.Collapsed;
            this.grdBorderOptions.Visibility = Visibility.Visible;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.grdAddPicture.Visibility = Visibility.Visible;
            this.grdBorderOptions.Visibility = Visibility.Collapsed;
        }

        // Reset canvas
        public void ResetCanvas()
        {
            // This only detaches the palette handler, so later palette picks no longer change the
            // background. InitCanvas must have run first, because ColorPaletteVM is null before
            // that.
            ColorPaletteVM.PropertyChanged -= ColorPaletteVM_PropertyChanged;
        }

        // On ok click, generate the image of all the grids of the template.
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            CollageViewModel vm = (CollageViewModel)this.DataContext;

            // Each template family needs its first N items filled, N being its picture count. For
            // example, a ThreePicTemplate needs items 1 to 3 to hold an Image, and any gap shows
            // the message and stops. Modes outside these families go straight to rendering.
            if (vm.TemplateMode == CollageTemplateMode.OnePicTemplate)
            {
                if (vm.CollageItem1.Image == null)
                {
                    MessageBox.Show("Add images to all the grids to form a collage.", "Message+", MessageBoxButton.OK);
                    return;
                }
            }
            else if (vm.TemplateMode == CollageTemplateMode.TwoPicTemplate1 || vm.TemplateMode == CollageTemplateMode.TwoPicTemplate2 ||
                vm.TemplateMode == CollageTemplateMode.TwoPicTemplate3 || vm.TemplateMode == CollageTemplateMode.TwoPicTemplate4)
            {
                if (vm.CollageItem1.Image == null || vm.CollageItem2.Image == null)
                {
                    MessageBox.Show("Add images to all the grids to form a collage.", "Message+", MessageBoxButton.OK);
                    return;
                }
            }
            else if (vm.TemplateMode == CollageTemplateMode.ThreePicTemplate1 || vm.TemplateMode == CollageTemplateMode.ThreePicTemplate2 ||
                vm.TemplateMode == CollageTemplateMode.ThreePicTemplate3 || vm.TemplateMode == CollageTemplateMode.ThreePicTemplate4)
            {
                if (vm.CollageItem1.Image == null || vm.CollageItem2.Image == null || vm.CollageItem3.Image == null)
                {
                    MessageBox.Show("Add images to all the grids to form a collage.", "Message+", MessageBoxButton.OK);
                    return;
                }
            }
            else if (vm.TemplateMode == CollageTemplateMode.FourPicTemplate1 || vm.TemplateMode == CollageTemplateMode.FourPicTemplate2 ||
                vm.TemplateMode == CollageTemplateMode.FourPicTemplate3 || vm.TemplateMode == CollageTemplateMode.FourPicTemplate4)
            {
                if (vm.CollageItem1.Image == null || vm.CollageItem2.Image == null || vm.CollageItem3.Image == null || vm.CollageItem4.Image == null)
                {
                    MessageBox.Show("Add images to all the grids to form a collage.", "Message+", MessageBoxButton.OK);
                    return;
                }
            }
            else if (vm.TemplateMode == CollageTemplateMode.FivePicTemplate1 || vm.TemplateMode == CollageTemplateMode.FivePicTemplate2 ||
                vm.TemplateMode == CollageTemplateMode.FivePicTemplate3 || vm.TemplateMode == CollageTemplateMode.FivePicTemplate4)
            {
                if (vm.CollageItem1.Image == null || vm.CollageItem2.Image == null || vm.CollageItem3.Image == null
                    || vm.CollageItem4.Image == null || vm.CollageItem5.Image == null)
                {
                    MessageBox.Show("Add images to all the grids to form a collage.", "Message+", MessageBoxButton.OK);
                    return;
                }

            }

            // The remove buttons are hidden before rendering so they do not appear in the output
            // image.
            vm.HideRemoveButton();

            // At 96 DPI one pixel maps to one device-independent unit, so an 800 by 600 size gives
            // an 800 by 600 pixel bitmap.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)vm.Size.Width, (int)vm.Size.Height, 96d, 96d, PixelFormats.Pbgra32);
            bmp.Render(canCollageMain);

            // The render is round-tripped through PNG in memory to produce a BitmapImage.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            BitmapImage image = new BitmapImage();
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);

                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
            }

            ((CollageViewModel)this.DataContext).FinalImage = image;

            // The palette is detached before DoneCommand, so later colour picks no longer reach
            // this view model.
            ResetCanvas();

            vm.DoneCommand.Execute(null);
        }

       /// <summary>
       /// Cancel skips validation and rendering, leaves FinalImage untouched and keeps the palette
       /// handler attached.
       /// </summary>
       private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((CollageViewModel)this.DataContext).CancelCommand.Execute(null);
        }        
    }
}
