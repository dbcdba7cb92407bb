/*
 * Holds a fixed palette of 22 solid brushes and the currently selected brush, both exposed as
 * change-notifying properties for binding. Each brush is keyed by the same lowercase hex text it
 * was parsed from. The constructor fills the palette through LoadColors, which also selects white
 * when no brush is selected yet. SetSelectedColor then moves the selection by key and ignores keys
 * that are not in the palette.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Media;
using WinWELNEFENCommon.Utilities;

#endregion

namespace WinWELNEFENClient.ViewModels.ImageEditor
{
    public class ColorPaletteViewModel : BaseViewModel
    {
        /// <summary>
        /// Keys and brushes stay paired: each key is exactly the string handed to BrushConverter
        /// for that brush.
        /// </summary>
        private Dictionary<string, SolidColorBrush> _Colors;
        private SolidColorBrush _SelectedColorBrush;

        public ColorPaletteViewModel()
        {
            LoadColors();
        }

        /// <summary>
        /// Builds a new dictionary on each call. Dictionary.Add throws on a repeated key, and any
        /// exception here is caught below, so a duplicate or unparsable entry stops the remaining
        /// entries from being added and leaves the selection as it was.
        /// </summary>
        private void LoadColors()
        {
            try
            {
                // Assigning through the property raises the change notification while the
                // dictionary is still empty; the Add calls that follow raise none.
                Colors = new Dictionary<string, SolidColorBrush>();
                Colors.Add("#ffffff",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff"));
                Colors.Add("#000000",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"));
                Colors.Add("#939598",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#939598"));
                Colors.Add("#cccccc",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#cccccc"));
                Colors.Add("#990000",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#990000"));
                Colors.Add("#ff0000",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#ff0000"));
                Colors.Add("#ff8a23",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#ff8a23"));
                Colors.Add("#ffd000",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#ffd000"));
                Colors.Add("#fff600",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#fff600"));
                Colors.Add("#bae57e",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#bae57e"));
                Colors.Add("#89e595",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#89e595"));
                Colors.Add("#39b54a",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#39b54a"));
                Colors.Add("#68c1bf",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#68c1bf"));
                Colors.Add("#8ce0ff",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#8ce0ff"));
                Colors.Add("#00bbff",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#00bbff"));
                Colors.Add("#4784ed",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#4784ed"));
                Colors.Add("#9972e5",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#9972e5"));
                Colors.Add("#d9b3ff",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#d9b3ff"));
                Colors.Add("#df5e97",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#df5e97"));
                Colors.Add("#ffb2d4",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#ffb2d4"));
                Colors.Add("#ccaa99",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#ccaa99"));
                Colors.Add("#99684f",
                           (SolidColorBrush)new BrushConverter().ConvertFrom("#99684f"));

                // White is chosen only when no brush is selected yet, so an existing choice is
                // kept.
                if (SelectedColorBrush == null)
                {
                    SelectedColorBrush = Colors["#ffffff"];
                }
            }
            catch (Exception exception)
            {
                // Failures are logged with message and stack trace and not rethrown, so
                // construction still completes.
                Logger.Log(new LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        public Dictionary<string, SolidColorBrush> Colors
        {
            get
            {
                return _Colors;
            }
            set
            {
                _Colors = value;

                RaisePropertyChanged(() => Colors);
            }
        }

        /// <summary>
        /// The setter raises the notification on every assignment, even when the same brush is set
        /// again.
        /// </summary>
        public SolidColorBrush SelectedColorBrush
        {
            get
            {
                return _SelectedColorBrush;
            }
            set
            {
                _SelectedColorBrush = value;

                RaisePropertyChanged(() => SelectedColorBrush);
            }
        }

        /// <summary>
        /// Lookup uses the dictionary's default, case-sensitive string comparison: "#ffffff"
        /// selects white, while "#FFFFFF" or an unknown key leaves the selection unchanged.
        /// </summary>
        public void SetSelectedColor(string key)
        {
            if (Colors.ContainsKey(key))
            {
                SelectedColorBrush = Colors[key];
            }
        }
    }
}
