using System;
using System.Windows;
using System.Windows.Media.Imaging;
using WinWELNEFENCommon.Helpers;

namespace WinWELNEFENClient.ViewModels.ImageEditor
{
    /// <summary>
    /// One picture slot of a collage. Its remove button raises RemoveItem, which CollageViewModel
    /// handles (clearing the picture first, dropping the slot on a second request).
    /// </summary>
    public class CollageItemViewModel : BaseViewModel
    {
        public event EventHandler RemoveItem;

        private BitmapImage _image;
        private int _margin;
        private Visibility _removeButtonVisibility = Visibility.Visible;
        private DelegateCommand _removeCommand;

        public CollageItemViewModel()
        {
        }

        public CollageItemViewModel(BitmapImage image)
        {
            _image = image;
        }

        public BitmapImage Image
        {
            get { return _image; }
            set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        /// <summary>
        /// The spacing around the picture, the collage's border width.
        /// </summary>
        public int Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                RaisePropertyChanged(() => Margin);
            }
        }

        public Visibility RemoveButtonVisibility
        {
            get { return _removeButtonVisibility; }
            set
            {
                _removeButtonVisibility = value;
                RaisePropertyChanged(() => RemoveButtonVisibility);
            }
        }

        public DelegateCommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    _removeCommand = new DelegateCommand(() => RemoveItem(this, null), () => true);
                }
                return _removeCommand;
            }
        }
    }
}
