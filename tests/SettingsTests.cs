/*
 * Tests the settings window's jobs by calling the layers under its views: the signature and
 * disconnect settings, auto-reply enable and disable through the view-model's private worker
 * methods, and the linked-devices list. The constructor writes and saves first-start defaults so
 * each test starts from the same stored settings. Run invokes a private worker handler by name
 * through reflection and returns its e.Result; ReadBack asks the server for the auto-reply state
 * again and waits for it. The server tests set ProvisionURL, MDN and LoginToken before any worker
 * runs, as those workers read them from UserSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using VzMessagingClientLib;
using WinWELNEFENClient.Provisioning;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// The settings window's jobs below its views. Not reachable under Mono: the send paths that
    /// append the signature (ComposeViewModel, ConversationViewModel) read it through
    /// SharedDataService; the enable/disable result handlers, all of ManageDevicesViewModel but
    /// LoadSecondaryDevices, IMAPAdapter's auto-reply push handler and the restart in
    /// CommonUtility.DisconnectDeviceAndRestartWELNEFEN name WPF types, so their worker steps or the
    /// layer under them are called instead.
    /// </summary>
    public class SettingsTests : TempDatabase
    {
        private const string A = ProvisioningTests.A;

        public SettingsTests()
        {
            // The defaults App writes on a first start.
            UserSettings.IsSignatureOn = UserSettings.IsDeviceDisconnected = UserSettings.BrowseOffline = "false";
            UserSettings.SignatureMsg = string.Empty;
            // Saving puts the defaults into this test's database as well as into memory.
            UserSettings.SaveIsSignatureOnSettings();
            UserSettings.SaveSignatureMsgSettings();
            UserSettings.SaveIsDeviceDisconnectedSettings();
            UserSettings.SaveBrowseOfflineSettings();
        }

        private static T Run<T>(object viewModel, string worker)
        {
            var e = new DoWorkEventArgs(null);
            // The handler must be a non-public instance method taking (sender, DoWorkEventArgs); a
            // wrong name gives a null MethodInfo and the Invoke fails.
            viewModel.GetType().GetMethod(worker, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewModel, new object[] { null, e });
            return (T)e.Result;
        }

        private static void ReadBack(MessagingSettingsViewModel settings)
        {
            // The flag is cleared first so the wait sees this request finish, not an earlier one.
            settings.AutoReplyInfoDone = false;
            settings.GetAutoReplyInfo();
            Assert.True(SpinWait.SpinUntil(() => settings.AutoReplyInfoDone, 15000));
        }

        [Fact]
        public void SignatureSavedOnAndOffIsWhatTheNextStartReads()
        {
            // Turning the signature on with padded text is what the next start reads back trimmed,
            // as "Sent from PC".
            var settings = new MessagingSettingsViewModel { SignatureText = " Sent from PC ", IsSignatureOn = true };
            // Blank text is ignored.
            settings.SignatureText = " ";
            // Clearing the in-memory values makes the next view-model read the saved ones, so the
            // asserts show what was stored.
            UserSettings.IsSignatureOn = UserSettings.SignatureMsg = null;
            var next = new MessagingSettingsViewModel();
            Assert.True(next.IsSignatureOn);
            Assert.Equal("Sent from PC", next.SignatureText);

            next.IsSignatureOn = false;
            // Clears the in-memory flag again so the new view-model reads the stored "off".
            UserSettings.IsSignatureOn = null;
            Assert.False(new MessagingSettingsViewModel().IsSignatureOn);
        }

        [Fact]
        public void AutoReplySetIsPushedReadBackAndClearedByDisable()
        {
            using (var server = new StandInServer(true, A))
            {
                UserSettings.ProvisionURL = server.Host;
                UserSettings.MDN = A;
                UserSettings.LoginToken = StandInServer.Token;
                SyncManager sync = server.Manager(A);
                // Idle starts before the enable so its push is not missed; WaitForIdleNotification
                // blocks, so it runs on its own task.
                Assert.Equal(SyncManager.CMD_SUCCESS, sync.BeginXIdle());
                Task<int> pushed = Task.Run(() => sync.WaitForIdleNotification());
                // The view's "no end date" choice.
                var settings = new MessagingSettingsViewModel { SelectedAutoReplyMessage = "Driving, back soon", AutoReplyEndDatev2 = DateTimeOffset.Parse("1/1/2099 00:00 +5:30") };

                Assert.Equal("OK", Run<List<ProvisioningResult>>(settings, "bw_AutoReplyEnable")[0].status);
                Assert.True(pushed.Wait(10000));
                Assert.Equal(1, pushed.Result);
                long changed = 0;
                // The handler is attached before ProcessXUPDATE, which raises the change event
                // being checked.
                sync.AutoReplyChangedEvent += (s, e) => changed = e.autoReplyChangedTime;
                Assert.Equal(SyncManager.CMD_SUCCESS, sync.ProcessXUPDATE());
                Assert.True(changed > 0);

                ReadBack(settings);
                Assert.True(settings.IsAutoReplyOn);
                Assert.Equal("Driving, back soon", settings.AutoReplyTxtMsg);
                Assert.Equal("No End Date", settings.DateTimeText);

                // After disable the server reports auto-reply off, yet the message text is still
                // offered in the list of messages.
                Assert.Equal("OK", Run<List<ProvisioningResult>>(settings, "bw_AutoReplyDisable")[0].status);
                ReadBack(settings);
                Assert.False(settings.IsAutoReplyOn);
                Assert.Equal("Driving, back soon", settings.AutoReplyMessages[0].AutoReplyTxtMsg);
            }
        }

        [Fact]
        public void AutoReplyEndDateIsSentAndReadBackUnderAGermanCulture()
        {
            // The culture is saved so the finally block can restore it;
            // DefaultThreadCurrentCulture affects threads started later in the process, so it is
            // reset too.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Windows set to German: dates format as "31.12.2098", on this thread and the workers'.
                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                using (var server = new StandInServer(true, A))
                {
                    UserSettings.ProvisionURL = server.Host;
                    UserSettings.MDN = A;
                    UserSettings.LoginToken = StandInServer.Token;
                    // The fixed date string is parsed with InvariantCulture so the German culture
                    // now set does not change how it is read.
                    var settings = new MessagingSettingsViewModel { SelectedAutoReplyMessage = "In a meeting", AutoReplyEndDatev2 = DateTimeOffset.Parse("1/1/2099 00:00 +5:30", CultureInfo.InvariantCulture) };
                    Assert.Equal("OK", Run<List<ProvisioningResult>>(settings, "bw_AutoReplyEnable")[0].status);

                    ReadBack(settings);
                    Assert.True(settings.IsAutoReplyOn);
                    Assert.Equal("In a meeting", settings.AutoReplyTxtMsg);
                    Assert.Equal("No End Date", settings.DateTimeText);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void LinkedDevicesListThisPcAndRemovingItRefusesItsToken()
        {
            using (var server = new StandInServer(true))
            {
                // Signs in through ProvisioningTests' helpers so a real token and device id exist
                // on the server.
                string token = ProvisioningTests.SendPin(ProvisioningTests.RequestPin(server)).loginToken;
                List<ProvisioningResult> linked = ProvisioningRequests.GetSecondaryDevices(A, token);
                // Its constructor starts a worker whose completion handler names MessageBox.
                var devices = (ManageDevicesViewModel)FormatterServices.GetUninitializedObject(typeof(ManageDevicesViewModel));
                // LoadSecondaryDevices fills SecondaryDevices from the server's list without the
                // constructor's worker having run.
                typeof(ManageDevicesViewModel).GetMethod("LoadSecondaryDevices", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(devices, new object[] { linked });
                SecondaryDevice pc = devices.SecondaryDevices.Single();
                // The id is the one SendPin generated and the name is the "PC" RequestPin sent.
                Assert.Equal(UserSettings.DeviceID, pc.DeviceId);
                Assert.Equal("PC", pc.DeviceName);

                Assert.Equal("OK", ProvisioningRequests.RemoveSingleDevice(A, token, pc.DeviceId)[0].status);
                // Once this PC is removed, its own token can no longer list devices.
                Assert.Equal("FAIL", ProvisioningRequests.GetSecondaryDevices(A, token)[0].status);
            }
        }

        [Fact]
        public void DisconnectingThisPcBrowsesOfflineAndReconnectingWipes()
        {
            // Manage Devices' Disconnect.
            CommonUtility.DisconnectDevice(true);
            // Disconnecting with true marks the device disconnected and turns on offline browsing.
            Assert.Equal("true", QueryManager.GetSettingValueByKey("ISDEVICEDISCONNECTED"));
            Assert.Equal("true", QueryManager.GetSettingValueByKey("BROWSEOFFLINE"));

            // Reconnect, from the offline start (or a refused sign-in).
            CommonUtility.DisconnectDevice();
            // Without the argument the device stays marked disconnected but offline browsing is
            // switched off.
            Assert.Equal("true", QueryManager.GetSettingValueByKey("ISDEVICEDISCONNECTED"));
            Assert.Equal("false", QueryManager.GetSettingValueByKey("BROWSEOFFLINE"));
        }
    }
}
