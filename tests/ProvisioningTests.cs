using System;
using System.ComponentModel;
using VzMessagingClientLib;
using WinWELNEFENClient.Provisioning;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Sign-in with a PIN against the stand-in provisioning service: the two view-models' worker
    /// steps (their completion handlers show WPF windows), then the queries HandleResult makes.
    /// </summary>
    public class ProvisioningTests : TempDatabase
    {
        internal const string A = "2125550101";

        internal static ProvisioningResult SendPin(string pin)
        {
            // OnDone makes a new device id before it starts the worker.
            UserSettings.DeviceID = Guid.NewGuid().ToString();
            // The worker is called with no BackgroundWorker around it; its outcome is read from
            // e.Result once the call returns.
            var e = new DoWorkEventArgs(null);
            new GetLoginPinTokenViewModel { SecurityCode = pin }.GeneratePin(null, e);
            return (ProvisioningResult)e.Result;
        }

        internal static string RequestPin(StandInServer server)
        {
            UserSettings.ProvisionURL = server.Host;
            // OnSendMeText stores the number in memory; the worker saves it and asks for the PIN.
            UserSettings.MDN = A;
            var e = new DoWorkEventArgs(null);
            new GeneratePinViewModel { Number = A, Name = "PC" }.GeneratePin(null, e);
            Assert.Equal("OK", ((ProvisioningResult)e.Result).status);
            Assert.Equal(A, QueryManager.GetSettingValueByKey("MDN"));
            // Pin waits up to 5 s for the server's "PIN <mdn> <pin>" line and gives null if none
            // appears.
            return server.Pin(A);
        }

        [Fact]
        public void RightPinGivesALoginTokenThatProvisionsTheNumberAndSyncs()
        {
            using (var server = new StandInServer(true))
            {
                ProvisioningResult result = SendPin(RequestPin(server));

                Assert.Equal("OK", result.status);
                Assert.NotNull(result.loginToken);
                Assert.Equal(result.loginToken, UserSettings.LoginToken);
                // HandleResult: not yet provisioned, so it provisions, and the next start finds it so.
                Assert.Equal("NO", ProvisioningRequests.WELNEFENUserQuery(A, UserSettings.LoginToken));
                // The provisioning call returns a list whose first element's string form is the
                // status.
                Assert.Equal("OK", ProvisioningRequests.WELNEFENProvisioning(A, UserSettings.LoginToken)[0].ToString());
                Assert.Equal("YES", ProvisioningRequests.WELNEFENUserQuery(A, UserSettings.LoginToken));
                // The sync logs in with the token issued by the PIN exchange, not the server's
                // fixed Token.
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A, UserSettings.LoginToken).PerformSync());
            }
        }

        [Fact]
        public void TwoDevicesKeepTheirOwnTokensAndSyncOverTlsUntilOneIsRemoved()
        {
            using (var server = new StandInServer(true))
            {
                string first = SendPin(RequestPin(server)).loginToken;
                // SendPin makes a new DeviceID on every call, so the first device's id must be
                // saved before the second sign-in replaces it.
                string firstDevice = UserSettings.DeviceID;
                string second = SendPin(RequestPin(server)).loginToken;
                // With tls set, Manager uses TlsPort, whose certificate the server's constructor
                // has made trusted.
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A, first, true).PerformSync());
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A, second, true).PerformSync());

                // Manage Devices' Disconnect on the second PC, for the first.
                Assert.Equal("OK", ProvisioningRequests.RemoveSingleDevice(A, second, firstDevice)[0].status);
                // Only the removed device's token is refused; the second keeps syncing.
                Assert.Equal(SyncManager.LOGIN_FAILED, server.Manager(A, first, true).PerformSync());
                Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(A, second, true).PerformSync());
            }
        }

        [Fact]
        public void UpdateCheckOffersTheLatestVersionToAnOlderBuild()
        {
            using (var server = new StandInServer(true))
            {
                UserSettings.ProvisionURL = server.Host;
                // What bw_BuildUpdate sends for the client's version 1.0.16.0.
                ProvisioningResult result = ProvisioningRequests.CheckUpdate("1.0.0.16");

                Assert.Equal(new[] { "OK", "1", "14" }, new[] { result.status, result.severity, result.TTL });
            }
        }

        [Fact]
        public void WrongPinIsRefusedAndGivesNoToken()
        {
            using (var server = new StandInServer(true))
            {
                // Adds 1 to the real PIN and wraps at a million, so it always differs from it:
                // "012345" becomes "012346", "999999" becomes "000000".
                string wrong = ((int.Parse(RequestPin(server)) + 1) % 1000000).ToString("D6");
                ProvisioningResult result = SendPin(wrong);

                Assert.Equal("FAIL", result.status);
                Assert.Null(UserSettings.LoginToken);
                Assert.Equal("FAIL", ProvisioningRequests.WELNEFENUserQuery(A, UserSettings.LoginToken));
            }
        }

        [Fact]
        public void OnlyTenDigitNumbersAreSent()
        {
            // Only a bare ten-digit string passes: empty, hyphenated and eleven-digit numbers are
            // all refused.
            var viewModel = new GeneratePinViewModel();
            Assert.False(viewModel.IsValidMobileNumber(""));
            Assert.False(viewModel.IsValidMobileNumber("212-555-0101"));
            Assert.False(viewModel.IsValidMobileNumber("12125550101"));
            Assert.True(viewModel.IsValidMobileNumber(A));
        }
    }
}
