/*
 * Keeps connection and identity settings (number, server address and port, device id, login token,
 * SSL flag, config file path, nickname) in static fields shared by the whole process. Nothing here
 * reads or writes storage: Load has an empty body and the values exist only in memory. Each setter
 * stores the new value only when it differs from the current one, which ends in the same state as
 * a plain assignment. Until something is assigned, every string setting is null and EnableSSL is
 * false.
 */
using SQLite;
using System;
using WinWELNEFENCommon;

namespace WinWELNEFENDataLibrary.Models
{
    public static class WELNEFENSettings
    {
        private static String _mdn;
        private static String _serverURL;
        private static String _serverPort;
        private static String _deviceID;
        private static String _loginToken;
        private static bool _enableSSL;
        private static String _configFilePath;
        private static String _nickName;

        /// <summary>
        /// Empty body; calling it leaves every setting as it was.
        /// </summary>
        public static void Load()
        {
        }
        public static String MDN
        {
            get
            {
                return _mdn;
            }

            set
            {
                // String != compares contents, so assigning an equal string keeps the existing
                // instance.
                if (_mdn != value)
                {
                    _mdn = value;
                }
            }
        }

        public static String ServerURL
        {
            get
            {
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

        public static String ServerPort
        {
            get
            {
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

        public static String DeviceID
        {
            get
            {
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

        public static String LoginToken
        {
            get
            {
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

        public static bool EnableSSL
        {
            get
            {
                return _enableSSL;
            }

            set
            {
                // A plain bool comparison; setting false on a fresh start changes nothing.
                if (_enableSSL != value)
                {
                    _enableSSL = value;
                }
            }
        }

        public static String ConfigFilePath
        {
            get
            {
                return _configFilePath;
            }

            set
            {
                if (_configFilePath != value)
                {
                    _configFilePath = value;
                }
            }
        }

        public static String NickName
        {
            get
            {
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
    }
}
