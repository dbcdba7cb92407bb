// Stands in for the provisioning service the client signs in with (https://{ProvisionURL}/services/...,
// 001_WinWELNEFENClient/src/Provisioning/ProvisioningRequests.cs reads its replies). generatePIN
// issues a PIN for an MDN and, as it cannot send a text message, prints it on stdout as
// "PIN <mdn> <pin>"; loginPINToken gives a login token only for that MDN's current PIN (the token
// also logs the MDN in to the messaging server); welnefen_user_query and welnefenProvisioning
// answer only for that token.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

static class ProvisioningService
{
    public static void Map(WebApplication app, Dictionary<string, string> accounts)
    {
        var pins = new Dictionary<string, string>();
        var provisioned = new HashSet<string>();
        bool SignedIn(string? mdn, string? token)
        {
            lock (accounts)
                return mdn != null && accounts.TryGetValue(mdn, out string? current) && current == token;
        }
        IResult Status(string status) => Results.Json(new { status });

        app.MapGet("/services/v2/generatePIN", (string? mdn) =>
        {
            if (string.IsNullOrEmpty(mdn))
                return Status("ERROR");
            string pin = Random.Shared.Next(1000000).ToString("D6");
            lock (pins)
                pins[mdn] = pin;
            Console.WriteLine("PIN " + mdn + " " + pin);
            return Status("OK");
        });
        app.MapGet("/services/v2/loginPINToken", (string? mdn, string? pin) =>
        {
            lock (pins)
                if (mdn == null || !pins.TryGetValue(mdn, out string? current) || current != pin || !pins.Remove(mdn))
                    return Status("FAIL");
            string token = Guid.NewGuid().ToString("N");
            lock (accounts)
                accounts[mdn] = token;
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
    }
}
