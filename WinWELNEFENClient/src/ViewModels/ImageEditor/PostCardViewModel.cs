/*
 * Backs a postcard editor. It offers twelve fixed templates, pushes the chosen template's
 * background and settings into a lazily created CaptionViewModel, and reacts when that model
 * signals it is done. A non-null sender saves the caption's FinalImage as a PNG under the common
 * pictures folder, publishes it through FinalImagePath, raises Attached with itself as sender,
 * then deletes the file. A null sender, like Cancel, raises Attached with a null sender, so
 * subscribers tell attach from cancel by that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

using System.Windows;

using System.Windows.Controls;
using System.Windows.Media;

using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO;

using System.Windows.Media.Effects;
using WinWELNEFENDataLibrary.Models;


namespace WinWELNEFENClient.ViewModels.ImageEditor
{
    public class PostCardViewModel : BaseViewModel
    {
        #region Private Variables
        /// <summary>
        /// Backing delegate for Attached. It is changed only through the lock-free accessors below
        /// and invoked directly by the methods that raise the event.
        /// </summary>
        private EventHandler _attached;
        
        private List<PostCardTemplateViewModel> _templates;
        private PostCardTemplateViewModel _selectedTemplate;
        
        private CaptionViewModel _captionVM;

        private BitmapImage _finalImage;
        private string _finalImagePath;

        #endregion

        #region Public Events
        public event EventHandler Attached
        {
            add
            {
                // Add retries a compare-and-swap until no other thread changed _attached between
                // the read and the write. For example, this thread reads H0 while another stores
                // H1, so CompareExchange returns H1. Because H1 differs from H0, the loop combines
                // value with H1 and tries again.
                EventHandler handler = _attached;
                EventHandler toCompare;
                do
                {
                    toCompare = handler;
                    EventHandler updatedHandler = (EventHandler)Delegate.Combine(toCompare, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref _attached, updatedHandler, toCompare);
                }
                while (handler != toCompare);
            }
            remove
            {
                EventHandler handler = _attached;
                EventHandler toCompare;
                do
                {
                    toCompare = handler;
                    // Removal uses the same retry loop. Delegate.Remove returns the list unchanged
                    // when value is not in it, so the swap still succeeds and the loop ends.
                    EventHandler updatedHandler = (EventHandler)Delegate.Remove(toCompare, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref _attached, updatedHandler, toCompare);
                }
                while (handler != toCompare);
            }
        }
        #endregion

        #region Public Properties
        public PostCardViewModel()
        {
            // The list exists from construction; the Templates getter rebuilds it only if it is
            // later set to null or emptied.
            LoadTemplates();
        }
        
        public List<PostCardTemplateViewModel> Templates
        {
            get
            {
                // A null or empty list, such as one assigned through the setter, is replaced by a
                // fresh set of the twelve built-in templates on the next read, so this getter
                // never returns an empty list.
                if (null == _templates)
                    LoadTemplates();

                if (_templates.Count <= 0)
                {
                    LoadTemplates();
                }

                return _templates;
            }
            set
            {
                _templates = value;
                RaisePropertyChanged(() => Templates);
            }
        }

        public PostCardTemplateViewModel SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            set
            {
                _selectedTemplate = value;

                if (_selectedTemplate != null)
                {
                    // Reading CaptionVM here creates it on first use. PicturePath is a pack URI
                    // into the application's resources, and a non-null template replaces the
                    // caption's background. A null selection keeps the previous background but
                    // still passes null to the caption's SelectedTemplate.
                    this.CaptionVM.BackgroundImage = new BitmapImage(new Uri(_selectedTemplate.PicturePath));
                }
                // CaptionEditor takes the template's colour and font from here.
                this.CaptionVM.SelectedTemplate = _selectedTemplate;
                RaisePropertyChanged(() => SelectedTemplate);
            }
        }
        
        public CaptionViewModel CaptionVM
        {
            get
            {
                // Created lazily on first read and subscribed to OperationDone only here. A
                // CaptionViewModel assigned through the setter is not subscribed by this class, so
                // its OperationDone would not reach _captionVM_OperationDone.
                if(_captionVM == null)
                {
                    _captionVM = new CaptionViewModel();

                    _captionVM.OperationDone += new EventHandler(_captionVM_OperationDone);
                }
                return _captionVM;
            }
            set
            {
                _captionVM = value;
                RaisePropertyChanged(() => CaptionVM);
            }
        }

        void _captionVM_OperationDone(object sender, EventArgs e)
        {
            // A non-null sender means the caption has a final image to hand on. A null sender is
            // treated like Cancel and raises Attached with a null sender.
            if(sender != null)
            {
                // The folder under the common pictures location is created on the first save and
                // reused afterwards.
                string tempFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures).ToString() + @"\Dalradex Messages";
                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }
                // Name is stamped to the second, e.g. 5 March 2014 14:07:09 gives
                // WELNEFEN_050314140709.png; two saves in the same second reuse the name and
                // FileMode.Create overwrites the first.
                string imgPath = tempFolderPath + @"\WELNEFEN_" + DateTime.Now.ToString("ddMMyyHHmmss") + ".png";
                using (FileStream stream = new FileStream(imgPath, FileMode.Create, FileAccess.Write))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    // The image written is CaptionVM.FinalImage, not this class's own FinalImage
                    // property.
                    encoder.Frames.Add(BitmapFrame.Create(this.CaptionVM.FinalImage));
                    encoder.Save(stream);
                    stream.Close();
                }
                // FinalImagePath is set before Attached fires, so handlers can find the file
                // through it.
                this.FinalImagePath = imgPath;
                _attached(this, null);
                // The file is deleted as soon as the handlers return, so a handler must read or
                // copy it synchronously. FinalImagePath keeps the deleted path afterwards.
                File.Delete(imgPath);
                
            }
            else
            {
                _attached(null, null);
            }
        }

        public BitmapImage FinalImage
        {
            get
            {
                return _finalImage;
            }
            set
            {
                // Notifies only when the reference changes; assigning the same instance again
                // raises nothing.
                if (_finalImage != value)
                {
                    _finalImage = value;
                    RaisePropertyChanged(() => FinalImage);
                }
            }
        }
        
        public string FinalImagePath
        {
            get { return _finalImagePath; }
            set
            {
                // String equality compares by value, so setting the same path again raises no
                // notification.
                if (_finalImagePath != value)
                {
                    this._finalImagePath = value;

                    RaisePropertyChanged(() => FinalImagePath);
                }
            }
        }

        #endregion

        #region private Methods
        void LoadTemplates()
        {
            // Replaces any existing list rather than appending, so each call yields a new
            // twelve-entry list with new template objects.
            _templates = new List<PostCardTemplateViewModel>();

            PostCardTemplateViewModel tempTemplate = null;
            
            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Zenith";
            tempTemplate.Font = "Lato";
            // FontFamily uses the WPF pack URI form: the font file inside the application,
            // followed by # and the family name within that file. Font holds a separate name, and
            // Color is a hex RGB string.
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Lato.ttf#Lato";
            tempTemplate.Color = "#89e595";
            // PicturePath is the background that SelectedTemplate loads into the caption; entries
            // are exposed in the order they are added here.
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_1.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Linda";
            tempTemplate.Font = "ThirstyScript";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Thirsty Script.otf#Thirsty Script";
            tempTemplate.Color = "#ffffff";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_2.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Fiesta";
            tempTemplate.Font = "SketchBlock";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Sketch Block.otf#Sketch Block";
            tempTemplate.Color = "#ffb2d4";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_3.png";
            _templates.Add(tempTemplate);
            
            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Koi";
            tempTemplate.Font = "SketchBlock";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Sketch Block.otf#Sketch Block";
            tempTemplate.Color = "#ff8a23";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_4.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Tweed";
            tempTemplate.Font = "Copse";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Copse.ttf#Copse";
            tempTemplate.Color = "#939598";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_5.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Disco";
            tempTemplate.Font = "Lato";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Lato.ttf#Lato";
            tempTemplate.Color = "#00bbff";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_6.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Fizz";
            tempTemplate.Font = "OpenSans";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Open Sans.ttf#Open Sans";
            tempTemplate.Color = "#000000";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_7.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Azure";
            tempTemplate.Font = "Ashbury";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Ashbury.otf#Ashbury";
            tempTemplate.Color = "#ffffff";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_8.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Timber";
            tempTemplate.Font = "SketchBlock";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Sketch Block.otf#Sketch Block";
            tempTemplate.Color = "#ccaa99";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_9.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Quilt";
            tempTemplate.Font = "LibreBaskerville";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Libre Baskerville.ttf#Libre Baskerville";
            tempTemplate.Color = "#ffffff";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_10.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "Ruby";
            tempTemplate.Font = "Copse";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Copse.ttf#Copse";
            tempTemplate.Color = "#ffffff";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_11.png";
            _templates.Add(tempTemplate);

            tempTemplate = new PostCardTemplateViewModel();
            tempTemplate.Name = "TECHNO";
            tempTemplate.Font = "OpenSans";
            tempTemplate.FontFamily = "pack://application:,,,/Fonts/Open Sans.ttf#Open Sans";
            tempTemplate.Color = "#ffffff";
            tempTemplate.PicturePath = "pack://application:,,,/Images/PostCard/postcard_full_12.png";
            _templates.Add(tempTemplate);
        }
        #endregion

        #region Public Method

        public void Attach()
        {
            // Raises Attached with this view model as sender without saving an image, so
            // FinalImagePath still holds whatever the last save left there, possibly a deleted
            // file or null.
            _attached(this, null);
        }

        public void Cancel()
        {
            // Raises Attached with a null sender, the same signal _captionVM_OperationDone gives
            // when its sender is null.
            _attached(null, null);
        }
        #endregion
    }
}
