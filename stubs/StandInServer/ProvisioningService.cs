// Stands in for the provisioning service the client signs in with (https://{ProvisionURL}/services/...,
// WinWELNEFENClient/src/Provisioning/ProvisioningRequests.cs reads its replies). generatePIN
// issues a PIN for an MDN and, as it cannot send a text message, prints it on stdout as
// "PIN <mdn> <pin>"; loginPINToken gives a login token only for that MDN's current PIN, one per
// device, which the device keeps until removeDevice removes it (the token also logs the MDN in to
// the messaging server); welnefen_user_query and welnefenProvisioning answer only for such a token,
// as do the auto-reply calls (AssistantQuery, AssistantAutoReply, AssistantAutoReplyDisable; a
// change is pushed through the messaging server) and the device calls (linkedDevices lists the
// devices that signed in with a PIN, removeDevice removes one or all, and their tokens with them).
// The public update check (public/v2/checkUpdate) compares the client's build with the latest version.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

static class ProvisioningService
{
    public static void Map(WebApplication app, HashSet<string> accounts, MessagingServer messaging, Version latest)
    {
        var pins = new Dictionary<string, string>();
        var provisioned = new HashSet<string>();
        // Per MDN: the device name generatePIN was given, the devices by id (what linkedDevices lists
        // and the device's login, "MDN:TOKEN"), the auto-reply.
        var deviceNames = new Dictionary<string, string>();
        var devices = new Dictionary<string, Dictionary<string, (object Listed, string Login)>>();
        var replies = new Dictionary<string, AutoReply>();
        bool SignedIn(string? mdn, string? token)
        {
            lock (accounts)
                return mdn != null && accounts.Contains(mdn + ":" + token);
        }
        IResult Status(string status) => Results.Json(new { status });

        app.MapGet("/services/v2/generatePIN", (string? mdn, string? deviceName) =>
        {
            if (string.IsNullOrEmpty(mdn))
                return Status("ERROR");
            string pin = Random.Shared.Next(1000000).ToString("D6");
            lock (pins)
            {
                pins[mdn] = pin;
                deviceNames[mdn] = deviceName ?? "";
            }
            Console.WriteLine("PIN " + mdn + " " + pin);
            return Status("OK");
        });
        app.MapGet("/services/v2/loginPINToken", (string? mdn, string? pin, string? deviceId) =>
        {
            string token = Guid.NewGuid().ToString("N");
            lock (pins)
            lock (accounts)
            {
                if (mdn == null || !pins.TryGetValue(mdn, out string? current) || current != pin || !pins.Remove(mdn))
                    return Status("FAIL");
                accounts.Add(mdn + ":" + token);
                if (deviceId != null)
                {
                    if (!devices.ContainsKey(mdn))
                        devices[mdn] = [];
                    // A device that signs in again gives up its earlier token.
                    if (devices[mdn].TryGetValue(deviceId, out var earlier))
                        accounts.Remove(earlier.Login);
                    devices[mdn][deviceId] = (new { deviceId, deviceName = deviceNames[mdn], createTime = DateTime.UtcNow.ToString("r") }, mdn + ":" + token);
                }
            }
            return Results.Json(new { status = "OK", loginToken = token });
        });
        // A bare word, not JSON: YES once the MDN is provisioned, NO before, FAIL for another token.
        app.MapGet("/services/v2/welnefen_user_query", (string? mdn, string? loginToken) =>
        {
            lock (provisioned)
                return !SignedIn(mdn, loginToken) ? "FAIL" : provisioned.Contains(mdn!) ? "YES" : "NO";
        });
        app.MapGet("/services/v2/welnefenProvisioning", (string? mdn, string? loginToken) =>
        {
            if (!SignedIn(mdn, loginToken))
                return Status("FAIL");
            lock (provisioned)
                provisioned.Add(mdn!);
            return Status("OK");
        });

        // The end date comes as "MM/dd/yyyy HH:mm GMT +00:00" and goes back as "MM/dd/yyyy HH:mm GMT".
        app.MapGet("/services/v2/AssistantQuery", (string? mdn, string? loginToken) =>
        {
            if (!SignedIn(mdn, loginToken))
                return Status("FAIL");
            lock (replies)
            {
                AutoReply reply = replies.GetValueOrDefault(mdn!) ?? new AutoReply();
                return Results.Json(new { status = "OK", autoReplyStatus = reply.Status, autoReplyMsg = reply.Msg, autoReplyEndDate = reply.EndDate, autoReplyUsedMsgs = reply.UsedMsgs });
            }
        });
        app.MapGet("/services/v2/AssistantAutoReply", (string? mdn, string? loginToken, string? autoReplyMsg, string? autoReplyEndDate) =>
        {
            if (!SignedIn(mdn, loginToken))
                return Status("FAIL");
            if (string.IsNullOrWhiteSpace(autoReplyMsg) || autoReplyEndDate == null || autoReplyEndDate.Length < 16)
                return Status("ERROR");
            lock (replies)
            {
                AutoReply reply = replies.TryGetValue(mdn!, out var r) ? r : replies[mdn!] = new AutoReply();
                (reply.Status, reply.Msg, reply.EndDate) = ("ACTIVE", autoReplyMsg, autoReplyEndDate[..16] + " GMT");
                if (!reply.UsedMsgs.Contains(autoReplyMsg))
                    reply.UsedMsgs.Add(autoReplyMsg);
            }
            messaging.AutoReplyChanged(mdn!);
            return Status("OK");
        });
        // This call and the two device calls answer with an array.
        app.MapGet("/services/v2/AssistantAutoReplyDisable", (string? mdn, string? loginToken) =>
        {
            if (!SignedIn(mdn, loginToken))
                return Results.Json(new[] { new { status = "FAIL" } });
            lock (replies)
                if (replies.TryGetValue(mdn!, out var reply))
                    reply.Status = "INACTIVE";
            messaging.AutoReplyChanged(mdn!);
            return Results.Json(new[] { new { status = "OK" } });
        });
        app.MapGet("/services/linkedDevices", (string? mdn, string? loginToken) =>
        {
            if (!SignedIn(mdn, loginToken))
                return Results.Json(new[] { new { status = "FAIL" } });
            lock (pins)
                return Results.Json(new[] { new { status = "OK", devices = devices.GetValueOrDefault(mdn!)?.Values.Select(d => d.Listed).ToList() ?? [] } });
        });
        // Without deviceId every device of the MDN is removed. A removed device's token logs in no more.
        app.MapGet("/services/removeDevice", (string? mdn, string? loginToken, string? deviceId) =>
        {
            if (!SignedIn(mdn, loginToken))
                return Results.Json(new[] { new { status = "FAIL" } });
            lock (pins)
            lock (accounts)
            {
                if (deviceId == null)
                {
                    if (devices.Remove(mdn!, out var all))
                        foreach (var device in all.Values)
                            accounts.Remove(device.Login);
                }
                else if (devices.TryGetValue(mdn!, out var own) && own.Remove(deviceId, out var device))
                    accounts.Remove(device.Login);
                else
                    return Results.Json(new[] { new { status = "ERROR" } });
            }
            return Results.Json(new[] { new { status = "OK" } });
        });

        // The build comes quoted, "1.0.0.N" with N the third number of the client's version. Severity 1
        // when the latest version is newer, else 0; TTL, the days until the next check (a dictionary,
        // as an object's TTL would go out as ttl).
        app.MapGet("/services/public/v2/checkUpdate", (string? build) =>
        {
            if (!int.TryParse(build?.Trim('"').Split('.')[^1], out int number))
                return Status("ERROR");
            return Results.Json(new Dictionary<string, string> { ["status"] = "OK", ["severity"] = number < latest.Build ? "1" : "0", ["TTL"] = "14" });
        });
    }
}

class AutoReply
{
    public string Status = "INACTIVE", Msg = "", EndDate = "";
    public List<string> UsedMsgs = [];
}
