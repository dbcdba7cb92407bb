/*
 * Backs a sketching screen by exposing pen thickness, pen colour, a background image and a final
 * image for binding. Each of these setters raises a change notification only when the value
 * actually changes. Two commands, created lazily and always executable, end the screen by raising
 * OperationDone. A listener tells confirm from cancel by the sender: this view model for Done,
 * null for Cancel. Whoever shows the screen must subscribe to OperationDone before either command
 * runs.
 */
using System;
using System.Windows.Media.Imaging;
using WinWELNEFENCommon.Helpers;
using System.Windows;
using WinWELNEFENDataLibrary;
using System.Windows.Media;
using System.Windows.Threading;

namespace WinWELNEFENClient.ViewModels
{
    public class SketchViewModel : BaseViewModel
    {
        #region events
        /// <summary>
        /// Both commands raise this event with null event args, so only the sender carries the
        /// outcome.
        /// </summary>
        public event EventHandler OperationDone;
        #endregion

        #region Private Feilds
        float _thickness;
        System.Windows.Media.Color _colour;
        BitmapImage _backgroundImage;
        BitmapImage _finalImage;
        private DelegateCommand _doneCommand;
        private DelegateCommand _cancleCommand;
        #endregion
        #region Constructor
        public SketchViewModel()
        {
        }
        #endregion

        #region Properties

        public float Thickness
        {
            get { return _thickness; }
            set
            {
                // Exact float comparison: any difference, however small, stores the value and
                // notifies.
                if (_thickness != value)
                {
                    _thickness = value;
                    RaisePropertyChanged(() => Thickness);
                }
            }
        }

        public System.Windows.Media.Color Colour
        {
            get { return _colour; }
            set
            {
                if (_colour != value)
                {
                    _colour = value;
                    RaisePropertyChanged(() => Colour);
                }
            }
        }

        public BitmapImage BackgroundImage
        {
            get { return _backgroundImage; }
            set
            {
                if (_backgroundImage != value)
                {
                    _backgroundImage = value;
                    RaisePropertyChanged(() => BackgroundImage);
                }
            }
        }

        public BitmapImage FinalImage
        {
            get { return _finalImage; }
            set
            {
                if (_finalImage != value)
                {
                    _finalImage = value;
                    RaisePropertyChanged(() => FinalImage);
                }
            }
        }

        public DelegateCommand DoneCommand
        {
            get
            {
                if (_doneCommand == null)
                {
                    // Created on first read and cached, so bindings keep one instance unless the
                    // setter replaces it.
                    _doneCommand = new DelegateCommand(Done, () => { return true; });
                }
                return _doneCommand;
            }
            set { _doneCommand = value; }
        }

        public DelegateCommand CancelCommand
        {
            get
            {
                if (_cancleCommand == null)
                {
                    _cancleCommand = new DelegateCommand(Cancel, () => { return true; });
                }
                return _cancleCommand;
            }
            set { _cancleCommand = value; }
        } 
        #endregion
        #region Functions

        private void Done()
        {
            // A non-null sender marks a confirmed result.
            OperationDone(this, null);
        }
        private void Cancel()
        {
            // A null sender marks cancellation.
            OperationDone(null, null);
        }
        #endregion
    }
}
