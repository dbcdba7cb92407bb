using System;
using System.Diagnostics;
using System.Media;
using System.Net.NetworkInformation;
using System.Reflection;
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
        /// Marks this PC disconnected, so the next start clears its cached messages and data and
        /// asks for the PIN again (App.InitWELNEFENApp), and restarts the client. The new copy is
        /// started as this one exits, since a copy that finds another running ends itself.
        /// </summary>
        public static void DisconnectDeviceAndRestartWELNEFEN()
        {
            UserSettings.IsDeviceDisconnected = "true";
            UserSettings.SaveIsDeviceDisconnectedSettings();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Process.Start(Assembly.GetEntryAssembly().Location);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
        }
    }
}
