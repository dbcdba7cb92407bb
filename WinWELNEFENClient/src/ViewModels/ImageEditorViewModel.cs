/*
 * Coordinates an image editor built from three sub-editors for collage, caption and sketch, each
 * created on first read of its property and subscribed to its OperationDone event. Setting
 * OriginalPath loads the image into FinalImage and sets Size to 800 by 600. When a sub-editor
 * reports completion, OperationDone records which sub-editors hold a FinalImage in the IsCollage,
 * IsCaption and IsSketch flags. It then derives the visibility of the discard controls from those
 * flags and the current ImageEditorAction. GetBitmapImageForSketch and GetBitmapImageForCaption
 * flatten the other layers into one PNG-backed bitmap at Size, and Attach and Cancel unsubscribe
 * and drop every sub-editor before raising Attached.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinWELNEFENClient.Enums;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon.Helpers;
using WinWELNEFENCommon.Utilities;
using Rect = System.Windows.Rect;

#endregion

namespace WinWELNEFENClient.ViewModels
{
    public class ImageEditorViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised by Attach with this as sender and by Cancel with a null sender, which is how a
        /// handler can tell the two apart.
        /// </summary>
        public event EventHandler Attached;

        private CollageViewModel _collageVM;
        private CaptionViewModel _captionVM;
        private SketchViewModel _sketchVM;
        private ImageEditorMode _imgEditorMode;
        private Size _size;
        private string _originalPath;
        /// <summary>
        /// No initializer, so it starts as Visibility.Visible, the enum's default value, while
        /// every discard visibility below starts collapsed.
        /// </summary>
        private Visibility _imageEditorActionsVisibility;
        private Visibility _discardOptionsVisibility = Visibility.Collapsed;
        private Visibility _discardChangesVisibility = Visibility.Collapsed;
        private Visibility _discardCollageVisibility = Visibility.Collapsed;
        private Visibility _discardCaptionVisibility = Visibility.Collapsed;
        private Visibility _discardSketchVisibility = Visibility.Collapsed;
        private DelegateCommand _discardChangesCommand;
        private DelegateCommand _cancelDiscardChangesCommand;
        private ImageEditorAction _imgEditorAction;
        private BitmapImage _finalImage;
        private string _finalImagePath;
        /// <summary>
        /// _isCollage, _isCaption and _isSketch are set to true by OperationDone once the matching
        /// sub-editor has a FinalImage; nothing in this class sets them back to false.
        /// </summary>
        private bool _isCollage;
        private bool _isCaption;
        private bool _isSketch;
        public ImageEditorViewModel()
        {

        }

        /// <summary>
        /// The getter creates, subscribes and returns a sub-editor whenever the field is null, so
        /// reading this property never yields null and the null checks elsewhere always pass. Size
        /// is copied only at creation; a later change to Size does not reach an existing collage
        /// sub-editor.
        /// </summary>
        public CollageViewModel CollageVM
        {
            get
            {
                if (_collageVM == null)
                {
                    _collageVM = new CollageViewModel();
                    _collageVM.OperationDone += OperationDone;
                    _collageVM.Size = Size;
                }
                return _collageVM;
            }
            set
            {
                if (_collageVM != value)
                {
                    _collageVM = value;

                    RaisePropertyChanged(() => CollageVM);
                }
            }
        }

        /// <summary>
        /// Same lazy creation as CollageVM, but no Size is passed on.
        /// </summary>
        public CaptionViewModel CaptionVM
        {
            get
            {
                if (_captionVM == null)
                {
                    _captionVM = new CaptionViewModel();
                    _captionVM.OperationDone += OperationDone;
                }
                return _captionVM;
            }
            set
            {
                if (_captionVM != value)
                {
                    _captionVM = value;

                    RaisePropertyChanged(() => CaptionVM);
                }
            }
        }

        public SketchViewModel SketchVM
        {
            get
            {
                if (_sketchVM == null)
                {
                    _sketchVM = new SketchViewModel();
                    _sketchVM.OperationDone += OperationDone;
                }
                return _sketchVM;
            }
            // Unlike the collage and caption setters, this one raises the notification even when
            // the value is unchanged.
            set
            {
                _sketchVM = value;

                RaisePropertyChanged(() => SketchVM);
            }
        }

        public ImageEditorMode ImgEditorMode
        {
            get
            {
                return _imgEditorMode;
            }
            set
            {
                if (_imgEditorMode != value)
                {
                    _imgEditorMode = value;

                    RaisePropertyChanged(() => ImgEditorMode);
                }
            }
        }

        /// <summary>
        /// The setter always notifies. Size is read as the pixel size of both composite bitmaps and
        /// is copied into a newly created collage sub-editor.
        /// </summary>
        public Size Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;

                RaisePropertyChanged(() => Size);
            }
        }

        /// <summary>
        /// A new path first resets FinalImagePath to the same value and rebuilds FinalImage and
        /// Size, then raises its own notification; assigning the current path again does nothing.
        /// </summary>
        public string OriginalPath
        {
            get
            {
                return _originalPath;
            }
            set
            {
                if (_originalPath != value)
                {
                    _originalPath = value;
                    FinalImagePath = value;
                    ConstructBitmap(_originalPath);
                    RaisePropertyChanged(() => OriginalPath);
                }
            }
        }

        public Visibility DiscardOptionsVisibility
        {
            get
            {
                return _discardOptionsVisibility;
            }
            set
            {
                _discardOptionsVisibility = value;

                RaisePropertyChanged(() => DiscardOptionsVisibility);
            }
        }

        public Visibility DiscardChangesVisibility
        {
            get
            {
                return _discardChangesVisibility;
            }
            set
            {
                _discardChangesVisibility = value;

                RaisePropertyChanged(() => DiscardChangesVisibility);
            }
        }

        public Visibility ImageEditorActionsVisibility
        {
            get
            {
                return _imageEditorActionsVisibility;
            }
            set
            {
                _imageEditorActionsVisibility = value;

                RaisePropertyChanged(() => ImageEditorActionsVisibility);
            }
        }

        public Visibility DiscardCollageVisibility
        {
            get
            {
                return _discardCollageVisibility;
            }
            set
            {
                _discardCollageVisibility = value;

                RaisePropertyChanged(() => DiscardCollageVisibility);
            }
        }

        public Visibility DiscardCaptionVisibility
        {
            get
            {
                return _discardCaptionVisibility;
            }
            set
            {
                _discardCaptionVisibility = value;

                RaisePropertyChanged(() => DiscardCaptionVisibility);
            }
        }

        public Visibility DiscardSketchVisibility
        {
            get
            {
                return _discardSketchVisibility;
            }
            set
            {
                _discardSketchVisibility = value;

                RaisePropertyChanged(() => DiscardSketchVisibility);
            }
        }

        public DelegateCommand DiscardChangesCommand
        {
            get
            {
                if (_discardChangesCommand == null)
                {
                    // Always executable; the command only swaps panels through OnDiscardChanges.
                    _discardChangesCommand = new DelegateCommand(OnDiscardChanges, () => true);
                }

                return _discardChangesCommand;
            }
            set
            {
                _discardChangesCommand = value;
            }
        }

        public DelegateCommand CancelDiscardChangesCommand
        {
            get
            {
                if (_cancelDiscardChangesCommand == null)
                {
                    _cancelDiscardChangesCommand = new DelegateCommand(OnCancelDiscardChanges, () => true);
                }

                return _cancelDiscardChangesCommand;
            }
            set
            {
                _cancelDiscardChangesCommand = value;
            }
        }

        /// <summary>
        /// Replaces the discard button and the editor actions with the discard options panel;
        /// OnCancelDiscardChanges reverses this.
        /// </summary>
        private void OnDiscardChanges()
        {
            DiscardChangesVisibility = Visibility.Collapsed;
            DiscardOptionsVisibility = Visibility.Visible;
            ImageEditorActionsVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// ImageResizer.Resize is tried first; when it returns null, the file is loaded unscaled
        /// through a Uri, which needs a path that Uri can read as absolute. Size is then fixed at
        /// 800 by 600, whatever the image's own dimensions.
        /// </summary>
        private void ConstructBitmap(string path)
        {
            var finalImage = ImageResizer.Resize(path);
            if (finalImage == null)
            {
                finalImage = new BitmapImage(new Uri(path));
            }
            FinalImage = finalImage;
            Size = new Size(800, 600);
        }

        public ImageEditorAction ImageEditorAction
        {
            get
            {
                return _imgEditorAction;
            }
            // Every assignment, even of the same action, recomputes the discard button's
            // visibility before notifying.
            set
            {
                _imgEditorAction = value;
                HandleDiscardChangesVisibility();
                RaisePropertyChanged(() => ImageEditorAction);
            }
        }

        /// <summary>
        /// Holds the image loaded by ConstructBitmap; the composite methods never write it.
        /// </summary>
        public BitmapImage FinalImage
        {
            get
            {
                return _finalImage;
            }
            set
            {
                if (_finalImage != value)
                {
                    _finalImage = value;

                    RaisePropertyChanged(() => FinalImage);
                }
            }
        }

        /// <summary>
        /// Set to OriginalPath whenever the path changes; nothing else in this class assigns it.
        /// </summary>
        public string FinalImagePath
        {
            get
            {
                return _finalImagePath;
            }
            set
            {
                if (_finalImagePath != value)
                {
                    _finalImagePath = value;

                    RaisePropertyChanged(() => FinalImagePath);
                }
            }
        }

        public bool IsCollage
        {
            get
            {
                return _isCollage;
            }
            set
            {
                if (_isCollage != value)
                {
                    _isCollage = value;

                    RaisePropertyChanged(() => IsCollage);
                }
            }
        }

        /// <summary>
        /// Runs for every completion event from any of the three sub-editors and rechecks all
        /// three, not just the sender. Because the properties create missing sub-editors on read,
        /// this call also creates and subscribes any that did not exist. Example: a caption
        /// finishes with a FinalImage while collage and sketch have none, so IsCaption becomes
        /// true, only DiscardCaptionVisibility turns Visible, and the final reset to
        /// ImageEditorAction.None leaves DiscardChangesVisibility Visible.
        /// </summary>
        private void OperationDone(object sender, EventArgs e)
        {
            // The button is hidden first; HandleDiscardChangesVisibility at the end restores it
            // when any flag is set.
            DiscardChangesVisibility = Visibility.Collapsed;
            // With a null sender every block is skipped, so only the button recomputation and the
            // action reset at the end take effect.
            if (sender != null && CollageVM != null)
            {
                if (CollageVM.FinalImage != null)
                {
                    IsCollage = true;
                    DiscardCollageVisibility = Visibility.Visible;
                }
                else
                {
                    DiscardCollageVisibility = Visibility.Collapsed;
                }
            }
            if (sender != null && CaptionVM != null)
            {
                if (CaptionVM.FinalImage != null)
                {
                    IsCaption = true;
                    DiscardCaptionVisibility = Visibility.Visible;
                }
                else
                {
                    DiscardCaptionVisibility = Visibility.Collapsed;
                }
            }
            if (sender != null && SketchVM != null)
            {
                if (SketchVM.FinalImage != null)
                {
                    IsSketch = true;
                    DiscardSketchVisibility = Visibility.Visible;
                }
                else
                {
                    DiscardSketchVisibility = Visibility.Collapsed;
                }
            }
            HandleDiscardChangesVisibility();
            // Setting None runs HandleDiscardChangesVisibility again with no action pending, so
            // the button shows whenever any layer flag is true.
            ImageEditorAction = ImageEditorAction.None;
        }

        /// <summary>
        /// Closes the options panel, recomputes the discard button from the flags and the current
        /// action, and shows the editor actions again.
        /// </summary>
        private void OnCancelDiscardChanges()
        {
            DiscardOptionsVisibility = Visibility.Collapsed;
            HandleDiscardChangesVisibility();
            ImageEditorActionsVisibility = Visibility.Visible;
        }

        /// <summary>
        /// The options panel shows only when at least one layer exists and no action is running;
        /// with no layers it stays collapsed whatever the action.
        /// </summary>
        public void HandleDiscardOptionsVisibility()
        {
            if (IsCollage || IsSketch || IsCaption)
            {
                if (ImageEditorAction == ImageEditorAction.None)
                {
                    DiscardOptionsVisibility = Visibility.Visible;
                }
                else
                {
                    DiscardOptionsVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                DiscardOptionsVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same rule for the discard button: it is Visible only when a flag is set and
        /// ImageEditorAction is None, for example IsSketch true with action None. Any other action,
        /// or no flags set, collapses it.
        /// </summary>
        public void HandleDiscardChangesVisibility()
        {
            if (IsCollage || IsSketch || IsCaption)
            {
                if (ImageEditorAction == ImageEditorAction.None)
                {
                    DiscardChangesVisibility = Visibility.Visible;
                }
                else
                {
                    DiscardChangesVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                DiscardChangesVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Flattens the collage and caption layers into one image, leaving the sketch layer out.
        /// Reading CollageVM and CaptionVM creates them if absent, so the sub-editor null checks
        /// always pass and only the FinalImage checks matter.
        /// </summary>
        public BitmapImage GetBitmapImageForSketch()
        {
            BitmapImage collageFinalImage = null;
            BitmapImage captionFinalImage = null;
            if (CollageVM != null && CollageVM.FinalImage != null)
            {
                collageFinalImage = CollageVM.FinalImage;
            }
            if (CaptionVM != null && CaptionVM.FinalImage != null)
            {
                captionFinalImage = CaptionVM.FinalImage;
            }

            // Pixel size comes from Size truncated to int. At 96 DPI one device-independent unit
            // is one pixel, so an 800 by 600 Size yields an 800 by 600 bitmap with premultiplied
            // alpha.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)Size.Width, (int)Size.Height, 96d, 96d, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            DrawingContext ctx = dv.RenderOpen();

            // The collage is drawn first and the caption over it, each stretched to the full Size;
            // with neither present, the result is a fully transparent image.
            if (collageFinalImage != null)
            {
                ctx.DrawImage(collageFinalImage, new Rect(0, 0, (int)Size.Width, (int)Size.Height));
            }
            if (captionFinalImage != null)
            {
                ctx.DrawImage(captionFinalImage, new Rect(0, 0, (int)Size.Width, (int)Size.Height));   
            }
            ctx.Close();
            renderTarget.Render(dv);

            // Encoding to PNG and decoding it again turns the rendered bitmap into a BitmapImage,
            // the type the callers receive.
            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTarget));

            BitmapImage result = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                pngImage.Save(stream);
                // Rewinds the stream after saving; otherwise the decoder would start reading at
                // its end.
                stream.Seek(0, SeekOrigin.Begin);
                result.BeginInit();
                // OnLoad decodes the whole image during EndInit, which lets the stream be disposed
                // when the using block ends without breaking later use of the result.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetBitmapImageForSketch: the collage is drawn first and the sketch layer over
        /// it, leaving the caption layer out.
        /// </summary>
        public BitmapImage GetBitmapImageForCaption()
        {
            BitmapImage collageFinalImage = null;
            BitmapImage sketchFinalImage = null;
            if (CollageVM != null && CollageVM.FinalImage != null)
            {
                collageFinalImage = CollageVM.FinalImage;
            }
            if (SketchVM != null && SketchVM.FinalImage != null)
            {
                sketchFinalImage = SketchVM.FinalImage;
            }

            RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)Size.Width, (int)Size.Height, 96d, 96d, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            DrawingContext ctx = dv.RenderOpen();

            if (collageFinalImage != null)
            {
                ctx.DrawImage(collageFinalImage, new Rect(0, 0, (int)Size.Width, (int)Size.Height));
            }
            if (sketchFinalImage != null)
            {
                ctx.DrawImage(sketchFinalImage, new Rect(0, 0, (int)Size.Width, (int)Size.Height));
            }
            ctx.Close();
            renderTarget.Render(dv);

            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTarget));

            BitmapImage result = new BitmapImage();
            using (MemoryStream stream = new MemoryStream())
            {
                pngImage.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
            }

            return result;
        }

        public bool IsCaption
        {
            get
            {
                return _isCaption;
            }
            set
            {
                if (_isCaption != value)
                {
                    _isCaption = value;

                    RaisePropertyChanged(() => IsCaption);
                }
            }
        }

        public bool IsSketch
        {
            get
            {
                return _isSketch;
            }
            set
            {
                if (_isSketch != value)
                {
                    _isSketch = value;

                    RaisePropertyChanged(() => IsSketch);
                }
            }
        }

        /// <summary>
        /// Tears down all three sub-editors in the same way as Attach, but raises no event.
        /// </summary>
        private void Save()
        {
            try
            {
                // The field is checked instead of the property because reading the property would
                // create a sub-editor just to drop it.
                if (_collageVM != null)
                {
                    // Unsubscribing before dropping the reference stops the discarded sub-editor
                    // from calling OperationDone later.
                    CollageVM.OperationDone -= OperationDone;
                    CollageVM = null;
                }
                if (_captionVM != null)
                {
                    CaptionVM.OperationDone -= OperationDone;
                    CaptionVM = null;
                }
                if (_sketchVM != null)
                {
                    SketchVM.OperationDone -= OperationDone;
                    SketchVM = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// After teardown, the next read of any sub-editor property builds a fresh one, so edits
        /// made before Attach are not carried over.
        /// </summary>
        public void Attach()
        {
            try
            {
                if (_collageVM != null)
                {
                    CollageVM.OperationDone -= OperationDone;
                    CollageVM = null;
                }
                if (_captionVM != null)
                {
                    CaptionVM.OperationDone -= OperationDone;
                    CaptionVM = null;
                }
                if (_sketchVM != null)
                {
                    SketchVM.OperationDone -= OperationDone;
                    SketchVM = null;
                }

                // Sender this marks an attach, as opposed to Cancel's null sender; any exception
                // raised here, including one from a handler, is logged rather than rethrown.
                Attached(this, null);
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// Same teardown as Attach, then raises Attached with a null sender to signal cancellation.
        /// </summary>
        public void Cancel()
        {
            try
            {
                if (_collageVM != null)
                {
                    CollageVM.OperationDone -= OperationDone;
                    CollageVM = null;
                }
                if (_captionVM != null)
                {
                    CaptionVM.OperationDone -= OperationDone;
                    CaptionVM = null;
                }
                if (_sketchVM != null)
                {
                    SketchVM.OperationDone -= OperationDone;
                    SketchVM = null;
                }

                Attached(null, null);
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// Drops only the collage sub-editor; IsCollage and DiscardCollageVisibility are left as
        /// they are, and the next read of CollageVM builds a fresh one with the current Size.
        /// </summary>
        private void UndoCollage()
        {
            try
            {
                if (_collageVM != null)
                {
                    CollageVM.OperationDone -= OperationDone;
                    CollageVM = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// Same as UndoCollage, for the caption sub-editor.
        /// </summary>
        private void UndoCaption()
        {
            try
            {
                if (_captionVM != null)
                {
                    CaptionVM.OperationDone -= OperationDone;
                    CaptionVM = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// Same as UndoCollage, for the sketch sub-editor; the next read of SketchVM builds and
        /// subscribes a fresh one.
        /// </summary>
        private void UndoSketch()
        {
            try
            {
                if (_sketchVM != null)
                {
                    SketchVM.OperationDone -= OperationDone;
                    SketchVM = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }
    }
}
