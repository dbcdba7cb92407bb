using System.Collections.Generic;

namespace WinWELNEFENClient.ViewModels.ImageEditor
{
    /// <summary>
    /// Offers the caption fonts keyed by the names the postcard templates use, each a pack URI with
    /// its family name, and tracks the selected one, which defaults to Ashbury.
    /// </summary>
    public class FontSelectorViewModel : BaseViewModel
    {
        private Dictionary<string, string> _Fonts;
        private string _SelecetdFont;

        public FontSelectorViewModel()
        {
            Fonts = new Dictionary<string, string>
            {
                { "Ashbury", "pack://application:,,,/Fonts/Ashbury.otf#Ashbury" },
                { "Lato", "pack://application:,,,/Fonts/Lato.ttf#Lato" },
                { "ThirstyScript", "pack://application:,,,/Fonts/Thirsty Script.otf#Thirsty Script" },
                { "SketchBlock", "pack://application:,,,/Fonts/Sketch Block.otf#Sketch Block" },
                { "Copse", "pack://application:,,,/Fonts/Copse.ttf#Copse" },
                { "OpenSans", "pack://application:,,,/Fonts/Open Sans.ttf#Open Sans" },
                { "LibreBaskerville", "pack://application:,,,/Fonts/Libre Baskerville.ttf#Libre Baskerville" }
            };
            SelecetdFont = Fonts["Ashbury"];
        }

        public Dictionary<string, string> Fonts
        {
            get { return _Fonts; }
            set
            {
                _Fonts = value;
                RaisePropertyChanged(() => Fonts);
            }
        }

        /// <summary>
        /// The selected font's URI; CaptionEditor listens for this name, spelling included.
        /// </summary>
        public string SelecetdFont
        {
            get { return _SelecetdFont; }
            set
            {
                _SelecetdFont = value;
                RaisePropertyChanged(() => SelecetdFont);
            }
        }

        /// <summary>
        /// Unknown names leave the selection unchanged.
        /// </summary>
        public void SetSelectedFont(string key)
        {
            if (Fonts.ContainsKey(key))
            {
                SelecetdFont = Fonts[key];
            }
        }
    }
}
