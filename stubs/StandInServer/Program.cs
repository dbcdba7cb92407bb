// Stand-in for the servers the client talks to, so that tests and local runs need no outside
// service. Everything listens on 127.0.0.1 only. Today it serves the messaging server
// (MessagingServer.cs).
//   dotnet StandInServer.dll --imap-port N [--account MDN=TOKEN]...
// --account lets an MDN log in to the messaging server with that token; repeat it for each MDN.

var accounts = new Dictionary<string, string>();
int imapPort = 0;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--imap-port")
        imapPort = int.Parse(args[i + 1]);
    else if (args[i] == "--account")
        accounts[args[i + 1].Split('=')[0]] = args[i + 1].Split('=')[1];
}

Console.WriteLine("Messaging server listening on 127.0.0.1:" + new MessagingServer(accounts).Start(imapPort));
Thread.Sleep(Timeout.Infinite);
