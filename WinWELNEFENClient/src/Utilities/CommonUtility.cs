using System;
using System.Diagnostics;
using System.Media;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.Utilities
{
    public static class CommonUtility
    {
        /// <summary>
        /// True when a network interface other than loopback or tunnel is up. The callers ask
        /// before every server call and wait or retry while it is false.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The sound of a sent or received message; the callers check the notification settings.
        /// </summary>
        public static void PlaySound()
        {
            SystemSounds.Asterisk.Play();
        }

        /// <summary>
        /// Marks this PC disconnected for the next start (App.InitWELNEFENApp): with browseOffline
        /// (the user's Disconnect in Manage Devices) it then browses offline; otherwise (Reconnect,
        /// or a sign-in the server refuses) it clears its cached messages and data and asks for
        /// the PIN again.
        /// </summary>
        public static void DisconnectDevice(bool browseOffline = false)
        {
            UserSettings.BrowseOffline = browseOffline ? "true" : "false";
            UserSettings.SaveBrowseOfflineSettings();
            UserSettings.IsDeviceDisconnected = "true";
            UserSettings.SaveIsDeviceDisconnectedSettings();
        }

        /// <summary>
        /// DisconnectDevice, then restarts the client. The new copy is started as this one exits,
        /// since a copy that finds another running ends itself.
        /// </summary>
        public static void DisconnectDeviceAndRestartWELNEFEN(bool browseOffline = false)
        {
            DisconnectDevice(browseOffline);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Process.Start(Assembly.GetEntryAssembly().Location);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
        }

        /// <summary>
        /// A phone number: 10 digits, or "+" and 12 digits, with no spaces or dashes.
        /// </summary>
        public static bool IsValidMobileNumber(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, "^[0-9]{10}$|^[+][0-9]{12}$");
        }

        /// <summary>
        /// An e-mail address of the form name@domain.tld.
        /// </summary>
        public static bool IsValidEmail(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
        }

        /// <summary>
        /// A phone number as the screens show it, e.g. (123) 456-7890.
        /// </summary>
        public static string PhoneNumber(string value)
        {
            return (string)new WinWELNEFENClient.Converters.MdnToFormattedPhoneNumberConverter().Convert(value, typeof(string), null, null);
        }
    }
}
