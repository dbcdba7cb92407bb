/*
 * Lets the user lay a coloured, styled text caption over a background image and bake it into a new
 * bitmap. When the data context becomes a CaptionViewModel, InitCanvas links a colour palette view
 * model and a font selector view model to the caption text box, sizes the canvas to the image and
 * centres the text panel. For a model marked as coming from a postcard, the selected template's
 * colour and font are also preset. OK renders the canvas to PNG, stores the result as the model's
 * FinalImage and runs DoneCommand, while Cancel resets the UI and runs CancelCommand. Both buttons
 * detach the change handlers that InitCanvas attached.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using WinWELNEFENClient.ViewModels.ImageEditor;
using System.ComponentModel;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Interaction logic for CaptionEditor.xaml
    /// </summary>
    public partial class CaptionEditor : UserControl
    {
        #region variables
        /// <summary>
        /// Created on the first InitCanvas call and reused on later data context changes, so
        /// selections carry over until ResetUI.
        /// </summary>
        private ColorPaletteViewModel ColorPaletteVM;
        private FontSelectorViewModel FontSelectorVM;
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public CaptionEditor()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(CaptionEditor_Loaded); 
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(CaptionEditor_DataContextChanged); 
        }
         #endregion

        #region "Events"
        /// <summary>
        /// Loaded Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CaptionEditor_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        void CaptionEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;

            // The type must match exactly, so a subclass of CaptionViewModel is ignored as well.
            if(DataContext.GetType() != typeof(CaptionViewModel))
                return;

            InitCanvas();

            // Runs after InitCanvas, which creates the palette and font view models these calls
            // need.
            if (((CaptionViewModel)(this.DataContext)).IsFromPostCard)
            {
                if (((CaptionViewModel)(this.DataContext)).SelectedTemplate == null)
                    return;
                var selectedColor = ((CaptionViewModel)(this.DataContext)).SelectedTemplate.Color;
                ColorPaletteVM.SetSelectedColor(selectedColor);
                var selectedFont = ((CaptionViewModel)(this.DataContext)).SelectedTemplate.Font;
                FontSelectorVM.SetSelectedFont(selectedFont);
            }
        }
        #endregion

        #region "Methods"
        void ColorPaletteVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedColorBrush":
                    // A new brush is built from the selected colour rather than assigning the
                    // palette's brush object itself.
                    this.txtCaption.Foreground = new SolidColorBrush(ColorPaletteVM.SelectedColorBrush.Color);
                    break;
                default:
                    break;
            }
        }

        void FontSelectorVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The name string must match the selector's property name exactly, or the caption
                // font is never updated.
                case "SelecetdFont":
                    // The selected font string serves as both the base URI and the family name;
                    // new Uri throws if the string isn't an absolute URI, unlike the TryCreate
                    // guard in InitCanvas.
                    this.txtCaption.FontFamily = new FontFamily(new Uri(FontSelectorVM.SelecetdFont), FontSelectorVM.SelecetdFont);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each call adds the two change handlers again, while each ResetCanvas call removes one
        /// subscription of each.
        /// </summary>
        private void InitCanvas()
        {
            // Any exception, for example from a model whose BackgroundImage is null, silently
            // skips every later step, including sizing and positioning.
            try
            {
                if (ColorPaletteVM == null)
                {
                    ColorPaletteVM = new ColorPaletteViewModel();
                }

                colorPalette1.DataContext = ColorPaletteVM;

                ColorPaletteVM.PropertyChanged += new PropertyChangedEventHandler(ColorPaletteVM_PropertyChanged);

                if (FontSelectorVM == null)
                {
                    FontSelectorVM = new FontSelectorViewModel();
                }

                fontSelector1.DataContext = FontSelectorVM;

                FontSelectorVM.PropertyChanged += new PropertyChangedEventHandler(FontSelectorVM_PropertyChanged);

                Uri fontUri;
                // Only an absolute URI string changes the font here; otherwise the text box keeps
                // its current family.
                if (Uri.TryCreate(FontSelectorVM.SelecetdFont, UriKind.Absolute, out fontUri))
                {
                    this.txtCaption.FontFamily = new FontFamily(fontUri, FontSelectorVM.SelecetdFont);
                }
                this.txtCaption.Foreground = new SolidColorBrush(ColorPaletteVM.SelectedColorBrush.Color);
                this.txtCaption.HorizontalAlignment = HorizontalAlignment.Center;
                this.txtCaption.VerticalAlignment = VerticalAlignment.Center;

                CaptionViewModel viewModel = (CaptionViewModel)this.DataContext;

                // The canvas takes the image's size in device-independent units, the same size
                // OkButton_Click later renders.
                this.canvas1.Width = viewModel.BackgroundImage.Width;
                this.canvas1.Height = viewModel.BackgroundImage.Height;

                if (viewModel.IsFromPostCard == true)
                {
                    BackButton.Visibility = Visibility.Visible;
                }
                else
                {
                    BackButton.Visibility = Visibility.Collapsed;
                }

                this.canvas1.Background = new ImageBrush(viewModel.BackgroundImage);

                // Actual sizes come from the last layout pass, so on first load they can still be
                // zero.
                double LeftPosition = (this.canvas1.ActualWidth - this.txtPanel.ActualWidth) / 2;
                double TopPosition = (this.canvas1.ActualHeight - this.txtPanel.ActualHeight) / 2;


                // A zero offset is treated as not yet laid out and replaced by fixed defaults:
                // with canvas and panel both 0 wide the offset is (0 − 0) / 2 = 0, so the panel
                // goes to left 200, top 150.
                if (LeftPosition == 0)
                {
                    LeftPosition = 200;
                }

                if (TopPosition == 0)
                {
                    TopPosition = 150;
                }

                this.txtPanel.SetValue(Canvas.TopProperty, TopPosition);
                this.txtPanel.SetValue(Canvas.LeftProperty, LeftPosition);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removing with a newly created delegate works because delegates to the same instance
        /// method compare equal.
        /// </summary>
        private void ResetCanvas()
        {
            ColorPaletteVM.PropertyChanged -= new PropertyChangedEventHandler(ColorPaletteVM_PropertyChanged);
            FontSelectorVM.PropertyChanged -= new PropertyChangedEventHandler(FontSelectorVM_PropertyChanged);
        }

        /// <summary>
        /// Unlike InitCanvas, the centring here has no zero fallback: a canvas that hasn't been
        /// laid out puts the panel at 0,0, and a panel wider than the canvas gets a negative
        /// offset.
        /// </summary>
        public void ResetUI()
        {
            txtCaption.Text = String.Empty;
            double LeftPosition = (this.canvas1.ActualWidth - this.txtPanel.ActualWidth) / 2;
            double TopPosition = (this.canvas1.ActualHeight - this.txtPanel.ActualHeight) / 2;
            this.txtPanel.SetValue(Canvas.TopProperty, TopPosition);
            this.txtPanel.SetValue(Canvas.LeftProperty, LeftPosition);

            ColorPaletteVM.SetSelectedColor("#ffffff");
            FontSelectorVM.SetSelectedFont("Ashbury");

            //Reset rotation angle
            RotateTransform rt = new RotateTransform();
            rt.Angle = 0;

            // Replaces the whole render transform, so any rotation or other transform on the panel
            // is dropped.
            TransformGroup tg = new TransformGroup();
            tg.Children.Add(rt);

            txtPanel.RenderTransform = tg;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns o itself or the first RotateThumb
        /// found among its descendants, or null when there is none.
        /// </summary>
        public static DependencyObject GetMoveThumb(DependencyObject o)
        {
            if (o is RotateThumb)
            {
                return o;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject subObject = VisualTreeHelper.GetChild(o, i);
                DependencyObject result = GetMoveThumb(subObject);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        void txtCaption_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The panel counts as selected only while the caption has focus; errors are logged
                // and not rethrown.
                Selector.SetIsSelected(txtPanel, false);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        void txtCaption_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Selector.SetIsSelected(txtPanel, true);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        #endregion

        #region Nested events
        /// <summary>
        /// When the control unloads during dispatcher shutdown, sets every entry of its non-public EffectiveValues array to
        /// null. Any failure, including a missing member, is ignored.
        /// </summary>
        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // The property getter throws InvalidOperationException if the member can't be
                // found; the empty catch below absorbs that as well.
                var array = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (array == null)
                {
                    throw new InvalidOperationException();
                }

                for (var i = 0; i <= array.Length - 1; i++)
                {
                    array.SetValue(null, i); // value
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Looks up, once, the getter of a non-public Value property on the first loaded type named
        /// EffectiveValueEntry; each missing step throws InvalidOperationException, and only a
        /// successful lookup is cached.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type of every loaded assembly and matches by simple name only,
                    // so a same-named type in any assembly could be picked first.
                    var effectiveValueType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (effectiveValueType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    var propertyInfo = effectiveValueType.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (propertyInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValueEntryValueGetMethod = propertyInfo.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// DeclaredOnly limits the lookup to DependencyObject itself; the getter is cached after
        /// the first success.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var type = typeof(DependencyObject);
                    var pi = type.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (pi == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValuesGetMethod = pi.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValuesGetMethod;
            }
        }

        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;
        #endregion

        #region "Events"
        /// <summary>
        /// Raised by the back button without a null check, so it needs a subscriber before that
        /// button is clicked.
        /// </summary>
        public event EventHandler NavigateToPostCards;
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Any exception abandons the operation silently, leaving FinalImage unset and
            // DoneCommand not run.
            try
            {
                CaptionViewModel viewModel = (CaptionViewModel)this.DataContext;
                // A transparent caption background means only the text, not its box, appears in
                // the rendered bitmap.
                this.txtCaption.Background = new SolidColorBrush(Colors.Transparent);
                // The size is truncated to whole units; for example, an image 640.7 wide renders
                // 640 pixels.
                Size canvassize = new Size((int)viewModel.BackgroundImage.Width, (int)viewModel.BackgroundImage.Height);
                //if iam editing image on send screen, i need to clear background
                if (!viewModel.IsFromPostCard)
                {
                    this.canvas1.Background = null;
                    this.canvas1.Background = new SolidColorBrush(Colors.Transparent);
                }
                // A blank or whitespace-only caption is hidden so its box isn't drawn; it is made
                // visible again after rendering.
                if (String.IsNullOrWhiteSpace(this.txtCaption.Text))
                {
                    this.txtCaption.Visibility = Visibility.Collapsed;
                }
                // Forcing measure and arrange at the image size lays the canvas out at that size
                // before rendering, whatever size it has on screen.
                canvas1.Measure(canvassize);
                canvas1.Arrange(new Rect(canvassize));
                this.canvas1.UpdateLayout();

                // At 96 DPI one device-independent unit equals one pixel, so the bitmap matches
                // the canvas size.
                RenderTargetBitmap renderBitmapTarget = new RenderTargetBitmap((int)canvassize.Width,
                                                                                (int)canvassize.Height,
                                                                                96,
                                                                                96,
                                                                                System.Windows.Media.PixelFormats.Pbgra32);
                renderBitmapTarget.Render(this.canvas1);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderBitmapTarget));

                BitmapImage image = new BitmapImage();
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    image.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                    // when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }

                viewModel.FinalImage = image;
                this.txtCaption.Visibility = Visibility.Visible;
                // Handlers are detached before DoneCommand runs; a later data context change
                // reattaches them through InitCanvas.
                ResetCanvas();
                viewModel.DoneCommand.Execute(null);

                // Restores the image background cleared for non-postcard edits, after the final
                // bitmap has already been captured.
                this.canvas1.Background = new ImageBrush(viewModel.BackgroundImage);
            }
            catch (Exception ex)
            {
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as the data context handler: without a CaptionViewModel the click does
            // nothing.
            if (DataContext == null)
                return;

            if (DataContext.GetType() != typeof(CaptionViewModel))
                return;

            CaptionViewModel viewModel = (CaptionViewModel)this.DataContext;
            // ResetCanvas runs first, so the palette and font handlers are already detached when
            // ResetUI changes their selections.
            ResetCanvas();
            ResetUI();
            viewModel.CancelCommand.Execute(null);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateToPostCards(this, null);
        }
        #endregion

    }
}
