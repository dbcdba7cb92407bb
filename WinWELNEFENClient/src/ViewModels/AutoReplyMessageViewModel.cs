/*
 * Holds one row of the auto-reply message list: its text, whether its radio button shows and is
 * chosen, whether the text can be edited, and an image path. Each setter stores the value and
 * raises a change notification through the base class, so a bound view updates whenever a property
 * is assigned. The messaging settings view model builds these rows, making saved messages
 * read-only selectable rows and adding one editable row with a plus icon.
 */
using System;

namespace WinWELNEFENClient.ViewModels
{
    #region Class AutoReplyMessageViewModel

    /// <summary>
    /// Class provides the AutoReplyMessageViewModel. 
    /// </summary>
    public class AutoReplyMessageViewModel : BaseViewModel
    {

        #region Constructor

        /// <summary>
        /// Constructor for AutoReplyMessageViewModel
        /// </summary>
        public AutoReplyMessageViewModel() { }

        #endregion Constructor

        #region Properties

        #region IsRadioBtnVisible
        private bool _isRadioBtnVisible;
        public bool IsRadioBtnVisible
        {
            set
            {
                _isRadioBtnVisible = value;
                RaisePropertyChanged(() => IsRadioBtnVisible);
            }
            get
            {
                return _isRadioBtnVisible;
            }
        }
        #endregion IsRadioBtnVisible

        #region AutoReplyText
        String _autoReplyTxtMsg = string.Empty;
        public String AutoReplyTxtMsg
        {
            get { return _autoReplyTxtMsg; }
            set
            {
                _autoReplyTxtMsg = value;
                RaisePropertyChanged(() => AutoReplyTxtMsg);
            }
        }
        #endregion AutoReplyText

        #region IsTextFieldEnabled
        private bool _isTextFieldEnabled;
        public bool IsTextFieldEnabled
        {
            set
            {
                _isTextFieldEnabled = value;
                RaisePropertyChanged(() => IsTextFieldEnabled);
            }
            get
            {
                return _isTextFieldEnabled;
            }
        }
        #endregion IsTextFieldEnabled

        #region IsSelectedAutoReplyMsg
        /// <summary>
        /// Set true on the saved row whose text matches the server's current message, or on the
        /// first row when auto reply ends up off.
        /// </summary>
        private bool _isSelectedAutoReplyMsg;
        public bool IsSelectedAutoReplyMsg
        {
            set
            {
                _isSelectedAutoReplyMsg = value;
                RaisePropertyChanged(() => IsSelectedAutoReplyMsg);
            }
            get
            {
                return _isSelectedAutoReplyMsg;
            }
        }
        #endregion IsSelectedAutoReplyMsg

        #region Add-Remove
        /// <summary>
        /// Left empty on saved message rows; the settings view model puts a pack URI to a plus icon
        /// only on the editable new-message row.
        /// </summary>
        private String _addRemoveImage = string.Empty;
        public String AddRemoveImagePath
        {
            get { return _addRemoveImage; }
            set
            {
                _addRemoveImage = value;
                RaisePropertyChanged(() => AddRemoveImagePath);
            }
        }

        #endregion Add-Remove

        #endregion Properties
    }

    #endregion Class AutoReplyMessageViewModel
}
