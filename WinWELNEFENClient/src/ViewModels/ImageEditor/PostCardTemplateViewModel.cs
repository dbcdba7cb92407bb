/*
 * Holds one postcard template's display values as plain strings: a name, a font, a separate font
 * family, a picture path and a colour. Every setter raises a change notification through
 * BaseViewModel so bound views refresh.
 */
namespace WinWELNEFENClient.ViewModels.ImageEditor
{
    public class PostCardTemplateViewModel : BaseViewModel
    {
        public PostCardTemplateViewModel()
        {
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                // There is no equality check, so assigning the value already held still notifies
                // bindings.
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _font;

        public string Font
        {
            get { return _font; }
            set
            {
                _font = value;
                RaisePropertyChanged(() => Font);
            }
        }

        private string _fontfamily;

        public string FontFamily
        {
            get { return _fontfamily; }
            set
            {
                _fontfamily = value;
                RaisePropertyChanged(() => FontFamily);
            }
        }
 
        private string _picturePath;

        public string PicturePath
        {
            get { return _picturePath; }
            set
            {
                _picturePath = value;
                RaisePropertyChanged(() => PicturePath);
            }
        }

        private string _color;

        public string Color
        {
            get { return _color; }
            set
            {
                _color = value;
                RaisePropertyChanged(() => Color);
            }
        }
 
    }
}
