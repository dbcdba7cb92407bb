/*
 * Exposes three stored on/off notification preferences as bindable booleans. Each setter acts only
 * when the value changes: it writes the value as a string into the static UserSettings store,
 * calls that setting's own save method, and then raises change notification. The constructor reads
 * the stored strings back through the setters. Because the backing fields start false, a stored
 * true is written and saved again on construction, while a stored false causes no save.
 * Convert.ToBoolean turns a null string into false and throws FormatException on any text that is
 * not a boolean.
 */
using System;
namespace WinWELNEFENClient.ViewModels
{
    public class NotificationSettingsViewModel : BaseViewModel
    {
        private bool _isNotificationOn;
        public bool IsNotificationOn
        {
            get { return _isNotificationOn; }
            set
            {
                if (_isNotificationOn != value)
                {
                    _isNotificationOn = value;
                    // bool.ToString stores "True" or "False", which Convert.ToBoolean in the
                    // constructor parses back.
                    WinWELNEFENDataLibrary.Models.UserSettings.IsNotificationOn = value.ToString();
                    WinWELNEFENDataLibrary.Models.UserSettings.SaveIsNotificationOnSettings();
                    base.RaisePropertyChanged(() => IsNotificationOn);
                }
            }
        }
        private bool _isReceiveMsgSoundOn;
        public bool IsReceiveMsgSoundOn
        {
            get { return _isReceiveMsgSoundOn; }
            set
            {
                if (_isReceiveMsgSoundOn != value)
                {
                    _isReceiveMsgSoundOn = value;
                    WinWELNEFENDataLibrary.Models.UserSettings.IsReceiveMsgSoundOn = value.ToString();
                    WinWELNEFENDataLibrary.Models.UserSettings.SaveIsReceiveMsgSoundOnSettings();
                    base.RaisePropertyChanged(() => IsReceiveMsgSoundOn);
                }
            }
        }

        private bool _isSendMsgSoundOn;
        public bool IsSendMsgSoundOn
        {
            get { return _isSendMsgSoundOn; }
            set
            {
                if (_isSendMsgSoundOn != value)
                {
                    _isSendMsgSoundOn = value;
                    WinWELNEFENDataLibrary.Models.UserSettings.IsSendMsgSoundOn = value.ToString();
                    WinWELNEFENDataLibrary.Models.UserSettings.SaveIsSendMsgSoundOnSettings();
                    base.RaisePropertyChanged(() => IsSendMsgSoundOn);
                }
            }
        }
        public NotificationSettingsViewModel()
        {
            IsNotificationOn = Convert.ToBoolean(WinWELNEFENDataLibrary.Models.UserSettings.IsNotificationOn);
            IsReceiveMsgSoundOn = Convert.ToBoolean(WinWELNEFENDataLibrary.Models.UserSettings.IsReceiveMsgSoundOn);
            IsSendMsgSoundOn = Convert.ToBoolean(WinWELNEFENDataLibrary.Models.UserSettings.IsSendMsgSoundOn);

        }
    }
}
