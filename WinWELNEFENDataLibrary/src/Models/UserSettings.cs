/*
 * Stores the client's settings as key/value text rows in the Settings table, reading each key
 * through QueryManager.GetSettingValueByKey and writing it by building a Settings object and
 * calling Save. Most string properties copy their key into a static field on first read and return
 * that field afterwards, and a caller persists a change by assigning the property and then calling
 * the matching Save method. Severity, TTL, CheckUpdate, DoNotShowBUAMessage and CurrentAppVersion
 * instead read the database on every get and save from their setters. IsAppActivated and
 * NewMessageCount do the same without any field. All fields are process-wide static state shared
 * by every caller.
 */
using System;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// Static cache over the Settings table. Each cached property loads its key once, on the first
    /// read that finds its field unset, and keeps the value in memory for the life of the process.
    /// Setters change only memory; nothing reaches the database until the matching Save method
    /// runs.
    /// </summary>
    public static class UserSettings
    {
    	#region fields
        /// <summary>
        /// A null field means the value has not been loaded yet. If the key is absent the lookup
        /// result is stored, and when that result is null the next read queries the database again.
        /// </summary>
        private static string _mdn;
        private static string _serverURL;
        private static string _provisionURL;
        private static string _addressBookServerURL;
        private static string _serverPort;
        private static string _deviceID;
        private static string _loginToken;
        private static string _enableSSLKeyValue;
        private static string _nickName;
        private static string _rootAttachmentPath;
        private static string _autoreplyLastModifiedTime;
        private static string _lastCheckUpdateDateTime;
        private static string _lastPinGeneratingTime;
        /// <summary>
        /// Nullable so that "not loaded" stays distinct from a loaded count of 0; once a stored "0"
        /// is parsed, 0 is cached and the key is not queried again.
        /// </summary>
        private static int? _lastPinGeneratingCount;
        /// <summary>
        /// This field and the four after it, plus _isSignatureOn and
        /// _addressBookLastUpdateDateTime, are checked with IsNullOrEmpty in their getters, so an
        /// empty string here behaves like null.
        /// </summary>
        private static string _isNotificationOn;
        private static string _isDeviceDisconnected;
        private static string _browseOffline;
        private static string _isReceiveMsgSoundOn;
        private static string _isSendMsgSoundOn;
        private static string _isSignatureOn;
        private static string _addressBookLastUpdateDateTime;
        
        /// <summary>
        /// Signature and the plain string fields start as null, so their first read goes to the
        /// database.
        /// </summary>
        private static string _signatureMsg = null;
        /// <summary>
        /// Only used to carry a value from the TTL setter into SaveTtlSettings; the TTL getter
        /// never reads it.
        /// </summary>
        private static string _ttl = string.Empty;
        /// <summary>
        /// Like _ttl, these two carry a value from a setter into its save method, and their getters
        /// never read them. Until their setters run they hold false, so calling
        /// SaveCheckUpdateSettings or SaveDoNotShowBUAMessage first writes "False".
        /// </summary>
        private static bool _checkUpdate = false;
        private static bool _doNotShowBUAMessage = false;
        private static string _currentAppVersion = string.Empty;
        /// <summary>
        /// Holds the value between the Severity setter and SaveSeveritySettings; the getter reads
        /// the database directly instead.
        /// </summary>
        private static int _severity;
		#endregion
		
		#region properties
    	/// <summary>
    	/// Written back under the same "MDN" key by SaveMDNSettings and by SaveAllSettings; the key
    	/// text in the getter and in the save method must match for a saved value to be read back
    	/// after a restart.
    	/// </summary>
    	public static string MDN
        {
            get
            {
                if (_mdn == null)
                {
                    _mdn = DataLayer.QueryManager.GetSettingValueByKey("MDN");
                }

                return _mdn;
            }
            set
            {
                // Assigning an equal value does nothing; assigning null clears the cache, so the
                // next read reloads from the database.
                if (_mdn != value)
                {
                    _mdn = value;
                }
            }
        }

        /// <summary>
        /// Persisted as "SERVERURL" by SaveServerURLSettings, which SaveAllSettings also calls. A
        /// URL assigned here takes effect in this process at once but is gone after a restart
        /// unless one of those saves runs.
        /// </summary>
        public static string ServerURL
        {
            get
            {
                if (_serverURL == null)
                {
                    _serverURL = DataLayer.QueryManager.GetSettingValueByKey("SERVERURL");
                }

                return _serverURL;
            }
            set
            {
                if (_serverURL != value)
                {
                    _serverURL = value;
                }
            }
        }

        /// <summary>
        /// Read from and saved to "PROVISIONURL"; both SaveProvisionURLSettings and SaveAllSettings
        /// write it back.
        /// </summary>
        public static string ProvisionURL
        {
            get
            {
                if (_provisionURL == null)
                {
                    _provisionURL = DataLayer.QueryManager.GetSettingValueByKey("PROVISIONURL");
                }

                return _provisionURL;
            }
            set
            {
                if (_provisionURL != value)
                {
                    _provisionURL = value;
                }
            }
        }

        /// <summary>
        /// Saved by SaveAddressBookServerURLSettings and, as the last step, by SaveAllSettings.
        /// </summary>
        public static string AddressBookServerURL
        {
            get
            {
                if (_addressBookServerURL == null)
                {
                    _addressBookServerURL = DataLayer.QueryManager.GetSettingValueByKey("ADDRESSBOOKSERVERURL");
                }

                return _addressBookServerURL;
            }
            set
            {
                if (_addressBookServerURL != value)
                {
                    _addressBookServerURL = value;
                }
            }
        } 

        /// <summary>
        /// The port is kept as text and not parsed here, so whatever string is cached is written
        /// back unchanged by SaveServerPortSettings.
        /// </summary>
        public static string ServerPort
        {
            get
            {
                if (_serverPort == null)
                {
                    _serverPort = DataLayer.QueryManager.GetSettingValueByKey("SERVERPORT");
                }

                return _serverPort;
            }
            set
            {
                if (_serverPort != value)
                {
                    _serverPort = value;
                }
            }
        }

        /// <summary>
        /// Once a non-null value is cached, a later change to the "DEVICEID" row made outside this
        /// class is not seen until the property is set to null and read again.
        /// </summary>
        public static string DeviceID
        {
            get
            {
                if (_deviceID == null)
                {
                    _deviceID = DataLayer.QueryManager.GetSettingValueByKey("DEVICEID");
                }

                return _deviceID;
            }
            set
            {
                if (_deviceID != value)
                {
                    _deviceID = value;
                }
            }
        }

        /// <summary>
        /// After the first load the token stays in this static field for the rest of the process;
        /// SaveLoginTokenSettings or SaveAllSettings writes it to the database.
        /// </summary>
        public static string LoginToken
        {
            get
            {
                if (_loginToken == null)
                {
                    _loginToken = DataLayer.QueryManager.GetSettingValueByKey("LOGINTOKEN");
                }

                return _loginToken;
            }
            set
            {
                if (_loginToken != value)
                {
                    _loginToken = value;
                }
            }
        }

        /// <summary>
        /// Raw text behind EnableSSL. Unlike the other string setters, this setter has no equality
        /// check and assigns every value it is given.
        /// </summary>
        public static string EnableSSLKeyValue
        {
            get
            {
                // Unlike most properties, an empty or whitespace value also triggers a reload, so
                // assigning "" makes the next read fetch the stored value again.
                if (string.IsNullOrWhiteSpace(_enableSSLKeyValue))
                {
                    _enableSSLKeyValue = DataLayer.QueryManager.GetSettingValueByKey("ENABLESSL");
                }
                return _enableSSLKeyValue;
            }
            set
            {
                _enableSSLKeyValue = value;
            }
        }

        /// <summary>
        /// Read-only. To change it, assign EnableSSLKeyValue and call SaveEnableSSLSettings; for
        /// example, assigning "true" makes this return true, and the save then stores "True".
        /// </summary>
        public static bool EnableSSL
        {
            get
            {
                // Convert.ToBoolean accepts "True"/"False" in any case and returns false for null.
                // Any other text, including "", throws FormatException.
                return Convert.ToBoolean(EnableSSLKeyValue);
            }
        }

        /// <summary>
        /// Stored under "NICKNAME" and written back only by SaveNickNameSettings or
        /// SaveAllSettings.
        /// </summary>
        public static string NickName
        {
            get
            {
                if (_nickName == null)
                {
                    _nickName = DataLayer.QueryManager.GetSettingValueByKey("NICKNAME");
                }
                return _nickName;
            }
            set
            {
                if (_nickName != value)
                {
                    _nickName = value;
                }
            }
        }

        /// <summary>
        /// Holds a folder path as plain text; nothing in this class checks that the folder exists
        /// or creates it.
        /// </summary>
        public static string RootAttachmentPath
        {
            get
            {
                if (_rootAttachmentPath == null)
                {
                    _rootAttachmentPath = DataLayer.QueryManager.GetSettingValueByKey("ROOTATTACHMENTPATH");
                }

                return _rootAttachmentPath;
            }
            set
            {
                if (_rootAttachmentPath != value)
                {
                    _rootAttachmentPath = value;
                }
            }
        }

        /// <summary>
        /// The time is kept as a string and never parsed here. SaveAllSettings does not include it,
        /// so only SaveAutoreplyLastModifiedTime persists a new value.
        /// </summary>
        public static string AutoreplyLastModifiedTime
        {
            get
            {
                if (_autoreplyLastModifiedTime == null)
                {
                    _autoreplyLastModifiedTime = DataLayer.QueryManager.GetSettingValueByKey("AUTOREPLYLASTMODIFIEDTIME");
                }

                return _autoreplyLastModifiedTime;
            }
            set
            {
                if (_autoreplyLastModifiedTime != value)
                {
                    _autoreplyLastModifiedTime = value;
                }
            }
        }

        /// <summary>
        /// Also a string timestamp outside SaveAllSettings; SaveLastCheckUpdateDateTime is the only
        /// method here that writes it.
        /// </summary>
        public static string LastCheckUpdateDateTime
        {
            get
            {
                if (_lastCheckUpdateDateTime == null)
                {
                    _lastCheckUpdateDateTime = DataLayer.QueryManager.GetSettingValueByKey("LASTCHECKUPDATEDATETIME");
                }

                return _lastCheckUpdateDateTime;
            }
            set
            {
                if (_lastCheckUpdateDateTime != value)
                {
                    _lastCheckUpdateDateTime = value;
                }
            }
        }

        /// <summary>
        /// Paired in use with LastPinGeneratingCount, but each has its own save method, and
        /// SaveAllSettings writes neither.
        /// </summary>
        public static string LastPinGeneratingTime
        {
            get
            {
                if (_lastPinGeneratingTime == null)
                {
                    _lastPinGeneratingTime = DataLayer.QueryManager.GetSettingValueByKey("LASTPINGENERATINGTIME");
                }

                return _lastPinGeneratingTime;
            }
            set
            {
                if (_lastPinGeneratingTime != value)
                {
                    _lastPinGeneratingTime = value;
                }
            }
        }

        public static int LastPinGeneratingCount
        {
            get
            {
                // Null means "not loaded"; a missing stored count is queried again on every read.
                if (_lastPinGeneratingCount == null)
                {
                    var t = DataLayer.QueryManager.GetSettingValueByKey("LASTPINGENERATINGCOUNT");
                    // A missing or empty value reads as 0. Text that is not an integer makes
                    // Convert.ToInt32 throw.
                    if (!string.IsNullOrEmpty(t))
                    {
                        // Example: a stored "3" is cached as 3 and returned on every later read,
                        // while a stored "" leaves the field null and the getter returns 0.
                        _lastPinGeneratingCount = Convert.ToInt32(t);
                    }
                    
                }

                return _lastPinGeneratingCount ?? 0;
            }
            set
            {
                // Compares the nullable field with a plain int, so the first assignment, even of
                // 0, makes the field non-null and stops later reloads from the database.
                if (_lastPinGeneratingCount != value)
                {
                    _lastPinGeneratingCount = value;
                }
            }
        }

        /// <summary>
        /// Not cached: every read queries the database and every write saves at once.
        /// </summary>
        public static bool IsAppActivated
        {
            // Convert.ToBoolean gives false for a missing key and throws FormatException for
            // stored text other than "True" or "False" in any case.
            get { return Convert.ToBoolean(DataLayer.QueryManager.GetSettingValueByKey("ISAPPACTIVATED")); }
            set
            {
                // bool.ToString produces "True" or "False", which the getter parses back with
                // Convert.ToBoolean.
                Settings setting = new Settings { Key = "ISAPPACTIVATED", Value = value.ToString() };
                setting.Save();
            }
        }

        /// <summary>
        /// Round trip example: assigning 5 stores "5", and the next read turns "5" back into 5.
        /// Stored text that is not an integer makes the getter throw.
        /// </summary>
        public static int NewMessageCount
        {
            // A missing key gives 0 because Convert.ToInt32 returns 0 for null.
            get { return Convert.ToInt32(DataLayer.QueryManager.GetSettingValueByKey("NEWMESSAGECOUNT")); }
            set
            {
                Settings setting = new Settings { Key = "NEWMESSAGECOUNT", Value = value.ToString() };
                setting.Save();
            }
        }

        /// <summary>
        /// The flag stays a string and is not turned into a bool here, so callers decide how to
        /// read its text. Persisted by SaveIsNotificationOnSettings.
        /// </summary>
        public static string IsNotificationOn
        {
            get
            {
                // An empty string counts as unloaded here, so assigning "" only lasts until the
                // next read reloads the stored value. The same applies to the other flag
                // properties below.
                if (string.IsNullOrEmpty(_isNotificationOn))
                {
                    _isNotificationOn = DataLayer.QueryManager.GetSettingValueByKey("ISNOTIFICATIONON");
                }

                return _isNotificationOn;
            }
            set
            {
                if (_isNotificationOn != value)
                {
                    _isNotificationOn = value;
                }
            }
        }

        /// <summary>
        /// Same reload-on-empty rule as IsNotificationOn; SaveIsDeviceDisconnectedSettings writes
        /// it back.
        /// </summary>
        public static string IsDeviceDisconnected
        {
            get
            {
                if (string.IsNullOrEmpty(_isDeviceDisconnected))
                {
                    _isDeviceDisconnected = DataLayer.QueryManager.GetSettingValueByKey("ISDEVICEDISCONNECTED");
                }

                return _isDeviceDisconnected;
            }
            set
            {
                if (_isDeviceDisconnected != value)
                {
                    _isDeviceDisconnected = value;
                }
            }
        }

        /// <summary>
        /// Written back under "BROWSEOFFLINE" by SaveBrowseOfflineSettings.
        /// </summary>
        public static string BrowseOffline
        {
            get
            {
                if (string.IsNullOrEmpty(_browseOffline))
                {
                    _browseOffline = DataLayer.QueryManager.GetSettingValueByKey("BROWSEOFFLINE");
                }

                return _browseOffline;
            }
            set
            {
                if (_browseOffline != value)
                {
                    _browseOffline = value;
                }
            }
        }

        /// <summary>
        /// Persisted by SaveIsReceiveMsgSoundOnSettings; its counterpart for sending is a separate
        /// key.
        /// </summary>
        public static string IsReceiveMsgSoundOn
        {
            get
            {
                if (string.IsNullOrEmpty(_isReceiveMsgSoundOn))
                {
                    _isReceiveMsgSoundOn = DataLayer.QueryManager.GetSettingValueByKey("ISRECEIVEMSGSOUNDON");
                }

                return _isReceiveMsgSoundOn;
            }
            set
            {
                if (_isReceiveMsgSoundOn != value)
                {
                    _isReceiveMsgSoundOn = value;
                }
            }
        }

        /// <summary>
        /// Persisted by SaveIsSendMsgSoundOnSettings under "ISSENDMSGSOUNDON".
        /// </summary>
        public static string IsSendMsgSoundOn
        {
            get
            {
                if (string.IsNullOrEmpty(_isSendMsgSoundOn))
                {
                    _isSendMsgSoundOn = DataLayer.QueryManager.GetSettingValueByKey("ISSENDMSGSOUNDON");
                }

                return _isSendMsgSoundOn;
            }
            set
            {
                if (_isSendMsgSoundOn != value)
                {
                    _isSendMsgSoundOn = value;
                }
            }
        }

        /// <summary>
        /// The on/off state lives under its own key, apart from the signature text, and is saved by
        /// SaveIsSignatureOnSettings.
        /// </summary>
        public static string IsSignatureOn
        {
            get
            {
                if (string.IsNullOrEmpty(_isSignatureOn))
                {
                    _isSignatureOn = DataLayer.QueryManager.GetSettingValueByKey("ISSIGNATUREON");
                }

                return _isSignatureOn;
            }
            set
            {
                if (_isSignatureOn != value)
                {
                    _isSignatureOn = value;
                }
            }
        }

        /// <summary>
        /// Unlike IsSignatureOn, this getter tests only for null, so an empty signature "" is
        /// cached and not reloaded. SaveSignatureMsgSettings writes it back.
        /// </summary>
        public static string SignatureMsg
        {
            get
            {
                if (_signatureMsg == null)
                {
                    _signatureMsg = DataLayer.QueryManager.GetSettingValueByKey("SIGNATUREMSG");
                }
                return _signatureMsg;
            }
            set
            {
                if (_signatureMsg != value)
                {
                    _signatureMsg = value;
                }
            }
        }

        /// <summary>
        /// Reloads when empty, like the flag properties. Its save method is
        /// SaveAddressBookLastUpdatDateTimeSettings, spelled as it stands.
        /// </summary>
        public static string AddressBookLastUpdateDateTime
        {
            get
            {
                if (string.IsNullOrEmpty(_addressBookLastUpdateDateTime))
                {
                    _addressBookLastUpdateDateTime = DataLayer.QueryManager.GetSettingValueByKey("ADDRESSBOOKLASTUPDATEDATETIME");
                }

                return _addressBookLastUpdateDateTime;
            }
            set
            {
                if (_addressBookLastUpdateDateTime != value)
                {
                    _addressBookLastUpdateDateTime = value;
                }
            }
        }

        /// <summary>
        /// The getter always reads the stored value and the setter saves at once, so memory and
        /// database cannot differ. A missing key reads as 0.
        /// </summary>
        public static int Severity
        {
            get
            {
                // Example: a stored "2" returns 2. Nothing is cached, so a change written
                // elsewhere shows up on the next read.
                var t = Convert.ToInt32(DataLayer.QueryManager.GetSettingValueByKey("Severity"));
                return t;
            }
            set
            {
                // The field must be set before the save runs, because SaveSeveritySettings builds
                // its row from _severity rather than from a parameter.
                _severity = value;
                SaveSeveritySettings();
            }
        }

        public static string TTL
        {
            get
            {
                // Returns the stored text exactly as the lookup gives it, with no cache and no
                // conversion.
                return DataLayer.QueryManager.GetSettingValueByKey("TTL");
            }
            set
            {
                // Order matters: SaveTtlSettings reads _ttl, so assigning it after the call would
                // save the previous value.
                _ttl = value;
                SaveTtlSettings();
            }
        }

        /// <summary>
        /// A missing key reads as false, because Convert.ToBoolean returns false for null.
        /// </summary>
        public static bool CheckUpdate
        {
            get
            {
                // The key here is in mixed case, "CheckUpdate", and SaveCheckUpdateSettings writes
                // the same spelling.
                return Convert.ToBoolean(DataLayer.QueryManager.GetSettingValueByKey("CheckUpdate"));
            }
            set
            {
                _checkUpdate = value;
                SaveCheckUpdateSettings();
            }
        }

        public static bool DoNotShowBUAMessage
        {
            get
            {
                // Missing key reads as false; SaveDoNotShowBUAMessage writes "True" or "False"
                // under "DONOTSHOWBUAMESSAGE".
                return Convert.ToBoolean(DataLayer.QueryManager.GetSettingValueByKey("DONOTSHOWBUAMESSAGE"));
            }
            set
            {
                _doNotShowBUAMessage = value;
                SaveDoNotShowBUAMessage();
            }
        }

        public static string CurrentAppVersion
        {
            get
            {
                // This key must match the one written by SaveCurrentAppVersionSettings exactly,
                // spelling included, or the stored version will never be found.
                return DataLayer.QueryManager.GetSettingValueByKey("CURRRENTAPPVERSION");
            }
            set
            {
                _currentAppVersion = value;
                // The value goes straight into the save as an argument, so what is written does
                // not depend on the field.
                SaveCurrentAppVersionSettings(value);
            }
        }

        /// <summary>
        /// Kept only in memory; no key is ever read or written for it, so it is unset after a
        /// restart.
        /// </summary>
        public static string PreviousAppVersion
        {
            get;
            set;
        }
       
		#endregion
		
		#region methods
            /// <summary>
            /// Public and callable without the setter; it then writes whatever _severity last held,
            /// which is "0" before Severity has ever been assigned.
            /// </summary>
            public static void SaveSeveritySettings()
        {
            var setting = new Settings { Key = "Severity", Value = _severity.ToString() };
            setting.Save();
        }

        /// <summary>
        /// Called before the TTL setter has run, this writes the empty string that _ttl starts
        /// with.
        /// </summary>
        public static void SaveTtlSettings()
        {
            var setting = new Settings { Key = "TTL", Value = _ttl };
            setting.Save();
        }

        public static void SaveCheckUpdateSettings()
        {
            var setting = new Settings { Key = "CheckUpdate", Value = _checkUpdate.ToString() };
            setting.Save();
        }

        public static void SaveDoNotShowBUAMessage()
        {
            var setting = new Settings { Key = "DONOTSHOWBUAMESSAGE", Value = _doNotShowBUAMessage.ToString() };
            setting.Save();
        }

        /// <summary>
        /// Reads through the MDN property, so if nothing was assigned the getter first loads the
        /// stored value, and that same value is written back. A null MDN is saved as a null value.
        /// </summary>
        public static void SaveMDNSettings()
        {
            var setting = new Settings { Key = "MDN", Value = MDN };
            setting.Save();
        }

        public static void SaveServerURLSettings()
        {
            var setting = new Settings { Key = "SERVERURL", Value = ServerURL };
            setting.Save();
        }
        
        public static void SaveProvisionURLSettings()
        {
            var setting = new Settings { Key = "PROVISIONURL", Value = ProvisionURL };
            setting.Save();
        }

        public static void SaveAddressBookServerURLSettings()
        {
            var setting = new Settings { Key = "ADDRESSBOOKSERVERURL", Value = AddressBookServerURL };
            setting.Save();
        }

        public static void SaveServerPortSettings()
        {
            var setting = new Settings { Key = "SERVERPORT", Value = ServerPort };
            setting.Save();
        }

        public static void SaveDeviceIdSettings()
        {
            var setting = new Settings { Key = "DEVICEID", Value = DeviceID };
            setting.Save();
        }

        public static void SaveLoginTokenSettings()
        {
            var setting = new Settings { Key = "LOGINTOKEN", Value = LoginToken };
            setting.Save();
        }

        /// <summary>
        /// Writes the parsed boolean, not the raw text, so the stored value becomes "True" or
        /// "False". An unparsable in-memory value throws here before anything is saved.
        /// </summary>
        public static void SaveEnableSSLSettings()
        {
            var setting = new Settings { Key = "ENABLESSL", Value = EnableSSL.ToString() };
            setting.Save();
        }

        public static void SaveNickNameSettings()
        {
            var setting = new Settings { Key = "NICKNAME", Value = NickName };
            setting.Save();
        }

        public static void SaveRootAttachmentPathSettings()
        {
            var setting = new Settings { Key = "ROOTATTACHMENTPATH", Value = RootAttachmentPath };
            setting.Save();
        }

        public static void SaveLastPinGeneratingCountSettings()
        {
            // Goes through the getter, so a count that was never loaded and is missing from the
            // database is saved as "0".
            var setting = new Settings { Key = "LASTPINGENERATINGCOUNT", Value = LastPinGeneratingCount.ToString() };
            setting.Save();
        }

        public static void SaveAutoreplyLastModifiedTime()
        {
            var setting = new Settings { Key = "AUTOREPLYLASTMODIFIEDTIME", Value = AutoreplyLastModifiedTime };
            setting.Save();
        }

        public static void SaveLastCheckUpdateDateTime()
        {
            var setting = new Settings { Key = "LASTCHECKUPDATEDATETIME", Value = LastCheckUpdateDateTime };
            setting.Save();
        }

        public static void SaveLastPinGeneratingTimeSettings()
        {
            var setting = new Settings { Key = "LASTPINGENERATINGTIME", Value = LastPinGeneratingTime };
            setting.Save();
        }

        /// <summary>
        /// Seeds the key with "False" only when it is missing or empty, so an existing activation
        /// state is never overwritten.
        /// </summary>
        public static void CreateIsAppActivatedSetting()
        {
            // The query runs on each call, so repeated calls are harmless once the key holds a
            // value.
            if (string.IsNullOrEmpty(DataLayer.QueryManager.GetSettingValueByKey("ISAPPACTIVATED")))
            {
                Settings setting = new Settings { Key = "ISAPPACTIVATED", Value = false.ToString() };
                setting.Save();
            }
        }

        /// <summary>
        /// Seeds the count with "0" only when absent, leaving an existing count alone.
        /// </summary>
        public static void CreateNewMessageCountSetting()
        {
            if (string.IsNullOrEmpty(DataLayer.QueryManager.GetSettingValueByKey("NEWMESSAGECOUNT")))
            {
                Settings setting = new Settings { Key = "NEWMESSAGECOUNT", Value = "0" };
                setting.Save();
            }
        }

        /// <summary>
        /// Persists the account and server values in one batch. Each getter reads the database for
        /// any value not yet loaded, so keys never assigned in memory are written back with their
        /// stored value.
        /// </summary>
        public static void SaveAllSettings()
        {
            // Runs the saves one after another with no transaction. If SaveEnableSSLSettings
            // throws on unparsable text, the device ID has already been written and none of the
            // later keys are.
            SaveDeviceIdSettings();
            SaveEnableSSLSettings();
            SaveLoginTokenSettings();
            SaveMDNSettings();
            SaveNickNameSettings();
            SaveRootAttachmentPathSettings();
            SaveServerPortSettings();
            SaveServerURLSettings();
            SaveProvisionURLSettings();
            SaveAddressBookServerURLSettings();
        }

        public static void SaveIsNotificationOnSettings()
        {
            Settings setting = new Settings { Key = "ISNOTIFICATIONON", Value = IsNotificationOn };
            setting.Save();
        }

        public static void SaveIsDeviceDisconnectedSettings()
        {
            Settings setting = new Settings { Key = "ISDEVICEDISCONNECTED", Value = IsDeviceDisconnected };
            setting.Save();
        }

        public static void SaveBrowseOfflineSettings()
        {
            Settings setting = new Settings { Key = "BROWSEOFFLINE", Value = BrowseOffline };
            setting.Save();
        }

        public static void SaveIsReceiveMsgSoundOnSettings()
        {
            Settings setting = new Settings { Key = "ISRECEIVEMSGSOUNDON", Value = IsReceiveMsgSoundOn };
            setting.Save();
        }

        public static void SaveIsSendMsgSoundOnSettings()
        {
            Settings setting = new Settings { Key = "ISSENDMSGSOUNDON", Value = IsSendMsgSoundOn };
            setting.Save();
        }

        public static void SaveSignatureMsgSettings()
        {
            Settings setting = new Settings { Key = "SIGNATUREMSG", Value = SignatureMsg };
            setting.Save();
        }

        public static void SaveIsSignatureOnSettings()
        {
            Settings setting = new Settings { Key = "ISSIGNATUREON", Value = IsSignatureOn };
            setting.Save();
        }

        public static void SaveAddressBookLastUpdatDateTimeSettings()
        {
            Settings setting = new Settings { Key = "ADDRESSBOOKLASTUPDATEDATETIME", Value = AddressBookLastUpdateDateTime };
            setting.Save();
        }

        /// <summary>
        /// Takes the value as a parameter instead of reading a field. The CurrentAppVersion setter
        /// calls it, and callers can also call it directly without changing _currentAppVersion.
        /// </summary>
        public static void SaveCurrentAppVersionSettings(string val)
        {
            Settings setting = new Settings {  Key = "CURRRENTAPPVERSION", Value =val };
            setting.Save();
        }
		#endregion
    }
}
