// Stand-in for the servers the client talks to, so that tests and local runs need no outside
// service. Everything listens on 127.0.0.1 only. It serves the messaging server (MessagingServer.cs)
// and, with --https-port, the HTTPS services (one Map line each below) with a self-signed
// certificate made at start, for localhost and the hosts the client uses by default, whose thumbprint
// it prints and which it writes beside itself as localhost.cer; with --imaps-port too, the messaging
// server also over TLS with that certificate on that port.
//   dotnet StandInServer.dll --imap-port N [--https-port N [--imaps-port N]] [--latest-version A.B.C.D] [--account MDN=TOKEN]...
// --account lets an MDN log in to the messaging server with that token; repeat it for each MDN.
// --latest-version is the client's version the update check offers (0.0.0.0, none, without it).
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

// Each login as "MDN:TOKEN".
var accounts = new HashSet<string>();
int imapPort = 0, httpsPort = 0, imapsPort = 0;
var latest = new Version(0, 0, 0, 0);
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--imap-port")
        imapPort = int.Parse(args[i + 1]);
    else if (args[i] == "--https-port")
        httpsPort = int.Parse(args[i + 1]);
    else if (args[i] == "--imaps-port")
        imapsPort = int.Parse(args[i + 1]);
    else if (args[i] == "--latest-version")
        latest = Version.Parse(args[i + 1]);
    else if (args[i] == "--account")
        accounts.Add(args[i + 1].Split('=')[0] + ":" + args[i + 1].Split('=')[1]);
}

var messaging = new MessagingServer(accounts);
Console.WriteLine("Messaging server listening on 127.0.0.1:" + messaging.Start(imapPort));
if (httpsPort > 0)
{
    // A subject of its own at each start: Mono's store of trusted roots keeps one certificate a subject.
    var request = new CertificateRequest("CN=localhost, OU=" + Guid.NewGuid().ToString("N"), RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    foreach (string name in new[] { "localhost", "services.carrier.example", "messages.carrier.example", "ab.carrier.example", "errorreport.carrier.example", "downloads.example" })
        names.AddDnsName(name);
    names.AddIpAddress(IPAddress.Loopback);
    request.CertificateExtensions.Add(names.Build());
    var certificate = X509CertificateLoader.LoadPkcs12(request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).Export(X509ContentType.Pfx), null);
    File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "localhost.cer"), certificate.Export(X509ContentType.Cert));
    var builder = WebApplication.CreateBuilder();
    builder.Logging.ClearProviders();
    builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(certificate)));
    var app = builder.Build();
    ProvisioningService.Map(app, accounts, messaging, latest);
    AddressBookService.Map(app, accounts);
    ErrorReportingService.Map(app);
    // The file the client's update check reads: the latest version's four numbers.
    app.MapGet("/downloads/WELNEFENDesktopVersion.txt", () => latest.ToString());
    app.StartAsync().Wait();
    if (imapsPort > 0)
        messaging.Start(imapsPort, certificate);
    Console.WriteLine("HTTPS listening on 127.0.0.1:" + httpsPort + (imapsPort > 0 ? ", messaging server over TLS on 127.0.0.1:" + imapsPort : "") + ", certificate " + certificate.Thumbprint);
}
// Ctrl+C and SIGTERM end it; the web host takes them for itself and would keep the process.
var stop = new ManualResetEventSlim();
using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => stop.Set()))
using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => stop.Set()))
    stop.Wait();
Environment.Exit(0);
