/*
 * Backs a caption editing view: it holds the caption text, its watermark and the background image,
 * and exposes Done and Cancel commands. Both commands end by raising OperationDone. Done passes
 * this view model as sender and Cancel passes null, which is how a listener tells them apart.
 * IsFromPostCard switches the OK button label and the back button visibility.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinWELNEFENClient.ViewModels.ImageEditor;
using WinWELNEFENCommon.Helpers;
using Colors = System.Windows.Media.Colors;
using TextBox = System.Windows.Controls.TextBox;

namespace WinWELNEFENClient.ViewModels
{
    public class CaptionViewModel : BaseViewModel
    {
        #region Constructor
        public CaptionViewModel()
        {
        }
        #endregion
        #region Public Events

        public event EventHandler OperationDone;
        #endregion

        #region Public Members

        private string _watermarkText;
        public string WatermarkText
        {
            get { return _watermarkText; }
            set
            {
                // Change guard: assigning the same string again raises no PropertyChanged.
                if (_watermarkText != value)
                {
                    _watermarkText = value;
                    RaisePropertyChanged(() => WatermarkText);
                }
            }
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    RaisePropertyChanged(() => Text);
                }
            }
        }

        /// <summary>
        /// Computed on each read from IsFromPostCard: "Attach" when true, "Done" otherwise.
        /// IsFromPostCard is a plain field with no change notification, so it has to be set before
        /// the view binds to this property.
        /// </summary>
        public string okButtonContent
        {
            get
            {
                if(IsFromPostCard)
                {
                    return "Attach";
                }
                else
                {
                    return "Done";
                }
            }
        }

        /// <summary>
        /// The back button is visible only when IsFromPostCard is true. Like the label, it reads
        /// the field at binding time and gets no later notification.
        /// </summary>
        public Visibility BackButtonVisibility
        {
            get
            {
                if (IsFromPostCard)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }


        private string _backgroundImagePath;
        public string BackgroundImagePath
        {
            get
            {
                return _backgroundImagePath;
            }
            set
            {

                if (_backgroundImagePath != value)
                {
                    _backgroundImagePath = value;
                    RaisePropertyChanged(() => BackgroundImagePath);
                }
            }
        }

        private BitmapImage _backgroundImage;
        public BitmapImage BackgroundImage
        {
            get
            {
                return _backgroundImage;
            }
            set
            {
                if (_backgroundImage != value)
                {
                    _backgroundImage = value;
                    RaisePropertyChanged(() => BackgroundImage);
                }
            }
        }
        public bool IsFromPostCard = false;
        private PostCardTemplateViewModel _selectedTemplate;
        /// <summary>
        /// Unlike the text and background properties, SelectedTemplate and FinalImage raise no
        /// PropertyChanged, so bound views do not see later assignments.
        /// </summary>
        public PostCardTemplateViewModel SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            set
            {
                _selectedTemplate = value;
            }
        }

        private BitmapImage _finalImage;
        public BitmapImage FinalImage
        {
            get
            {
                return _finalImage;
            }
            set
            {
                try
                {
                _finalImage = value;
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region Commands
        private DelegateCommand _doneCommand;
        public DelegateCommand DoneCommand
        {
            get
            {
                if (_doneCommand == null)
                {
                    // Created lazily on first read. The can-execute predicate always returns true,
                    // so the command is never disabled.
                    _doneCommand = new DelegateCommand(Done, () =>
                        {
                            return true;
                        });
                }
                return _doneCommand;
            }
            set
            {
                _doneCommand = value;
            }
        }

        private DelegateCommand _cancleCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                if (_cancleCommand == null)
                {
                    _cancleCommand = new DelegateCommand(Cancel, () =>
                    {
                        return true;
                    });
                }
                return _cancleCommand;
            }
            set
            {
                _cancleCommand = value;
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// A sender of this marks completion, and a listener can read Text and the images from it.
        /// </summary>
        private void Done()
        {
            OperationDone(this, null);
        }

        /// <summary>
        /// A null sender signals cancellation to the OperationDone handler.
        /// </summary>
        private void Cancel()
        {
            OperationDone(null, null);
        }

        #endregion
    }
}
