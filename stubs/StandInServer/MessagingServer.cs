// Stands in for the messaging server the sync engine (VzMessagingClientLib) speaks to: IMAP
// with the extensions XCONV, XIDLE, XTYPE and XUPDATE, in the syntax that
// VzMessagingClientLib/src/VzMessagingClientLib/WELNEFENStore.cs defines. It keeps each MDN's
// mailbox in memory, files what one MDN appends in the mailboxes of its recipients, relays typing
// notices and tells idling sessions that their mailbox or auto-reply changed. Plain TCP on 127.0.0.1,
// or TLS where Start is given a certificate.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

class Mail
{
    public string Owner = "", Conversation = "";
    public int Uid;
    public long ModSeq;
    public DateTime Arrived = DateTime.UtcNow;
    public byte[] Body = [];
    public HashSet<string> Flags = [];
    // On the sender's copy: each recipient's state, Delivered or Read.
    public Dictionary<string, string>? Delivery;
    // On a recipient's copy: the sender's copy.
    public Mail? Origin;

    public bool Deleted => Flags.Contains(@"\Deleted");
}

class Mailbox
{
    public List<Mail> Mails = [];
    public int NextUid = 1;
    public long ModSeq;
    // When the auto-reply was last changed (s since 1970, UTC), 0 never; SELECT tells it.
    public long AutoReplyTime;
    public List<Session> Idlers = [];
}

class MessagingServer(HashSet<string> accounts)
{
    // Each login as "MDN:TOKEN".
    public readonly HashSet<string> Accounts = accounts;
    readonly Dictionary<string, Mailbox> mailboxes = [];

    public int Start(int port, X509Certificate2? certificate = null)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(this, client, certificate).Run()) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    // Callers hold the lock on this server for everything below.
    public Mailbox Mailbox(string mdn) => mailboxes.TryGetValue(mdn, out var box) ? box : mailboxes[mdn] = new Mailbox();

    // Gives the mail a new modseq and tells the idling sessions of its mailbox.
    public void Touch(Mail mail)
    {
        Mailbox box = Mailbox(mail.Owner);
        mail.ModSeq = ++box.ModSeq;
        box.Idlers.ForEach(s => s.Push("* XUPDATE " + box.ModSeq));
    }

    // The provisioning service changed the MDN's auto-reply: a new, later time for SELECT, and the
    // idling sessions are told to sync.
    public void AutoReplyChanged(string mdn)
    {
        lock (this)
        {
            Mailbox box = Mailbox(mdn);
            box.AutoReplyTime = Math.Max(box.AutoReplyTime + 1, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            box.Idlers.ForEach(s => s.Push("* XUPDATE " + box.ModSeq));
        }
    }

    // Files an appended message in the sender's mailbox (seen) and in each recipient's.
    public int Deliver(string sender, byte[] body)
    {
        MimeMessage mime = MimeMessage.Load(new MemoryStream(body));
        var participants = mime.To.Mailboxes.Concat(mime.From.Mailboxes).Select(m => m.Address).Distinct().ToList();
        Mail own = File(sender, body, participants);
        own.Flags.Add(@"\Seen");
        own.Delivery = participants.Where(p => p != sender).ToDictionary(p => p, p => "Delivered");
        foreach (string recipient in own.Delivery.Keys)
            File(recipient, body, participants).Origin = own;
        return own.Uid;
    }

    Mail File(string owner, byte[] body, List<string> participants)
    {
        Mailbox box = Mailbox(owner);
        var mail = new Mail { Owner = owner, Uid = box.NextUid++, Body = body, Conversation = string.Join(";", participants.Where(p => p != owner).Order(StringComparer.Ordinal)) };
        box.Mails.Add(mail);
        Touch(mail);
        return mail;
    }

    // Adds the flags; a recipient's first \Seen marks the sender's copy Read for that recipient.
    public bool Store(Mail mail, string[] flags)
    {
        if (flags.All(mail.Flags.Contains))
            return false;
        if (flags.Contains(@"\Seen") && !mail.Flags.Contains(@"\Seen") && mail.Origin != null)
        {
            mail.Origin.Delivery![mail.Owner] = "Read";
            Touch(mail.Origin);
        }
        mail.Flags.UnionWith(flags);
        Touch(mail);
        return true;
    }
}

class Session(MessagingServer server, TcpClient client, X509Certificate2? certificate)
{
    Stream stream = client.GetStream();
    StreamReader reader = null!;
    string mdn = "";
    Mailbox? box;

    public void Run()
    {
        try
        {
            using (client)
            {
                if (certificate != null)
                {
                    var tls = new SslStream(stream);
                    tls.AuthenticateAsServer(certificate);
                    stream = tls;
                }
                reader = new StreamReader(stream, Encoding.Latin1);
                Send("* OK Messaging server ready");
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    // A lone DONE after an idle has ended has no tag and is ignored.
                    Match command = Regex.Match(line, @"^(\S+) (\S+) ?(.*)$");
                    if (!command.Success)
                        continue;
                    string tag = command.Groups[1].Value, name = command.Groups[2].Value.ToUpperInvariant();
                    Send(tag + " " + ((box == null && name != "CAPABILITY" && name != "LOGIN" && name != "LOGOUT") ? "NO Not logged in" : Execute(name, command.Groups[3].Value)));
                    if (name == "LOGOUT")
                        return;
                }
            }
        }
        catch (Exception e) when (e is IOException or AuthenticationException)
        {
        }
    }

    // The tagged answer.
    string Execute(string name, string args)
    {
        Match m;
        switch (name)
        {
            case "CAPABILITY":
                Send("* CAPABILITY IMAP4rev1 CONDSTORE XCONV XIDLE XTYPE XUPDATE");
                return "OK CAPABILITY completed";
            case "LOGIN":
                string[] login = args.Split(' ');
                lock (server)
                {
                    if (login.Length != 2 || !server.Accounts.Contains(login[0] + ":" + login[1]))
                        return "NO [AUTHENTICATIONFAILED] Invalid credentials";
                    mdn = login[0];
                    box = server.Mailbox(mdn);
                }
                return "OK LOGIN completed";
            case "LOGOUT":
                Send("* BYE Logging out");
                return "OK LOGOUT completed";
            case "SELECT":
                lock (server)
                {
                    Send("* OK [HIGHESTMODSEQ " + box!.ModSeq + "]");
                    if (box.AutoReplyTime > 0)
                        Send("* OK [XAUTOREPLY " + box.AutoReplyTime + "]");
                }
                return "OK [READ-WRITE] SELECT completed";
            case "APPEND":
                m = Regex.Match(args, @"^Outbox \{(\d+)\}$");
                if (!m.Success)
                    break;
                Send("+ Ready for literal data");
                var body = new char[int.Parse(m.Groups[1].Value)];
                reader.ReadBlock(body, 0, body.Length);
                reader.ReadLine();
                lock (server)
                    return "OK [APPENDUID 1 " + server.Deliver(mdn, Encoding.Latin1.GetBytes(body)) + "] APPEND completed";
            case "XTYPE":
                m = Regex.Match(args, @"^""([^|""]*)\|([^|""]*)\|([^|""]*)""$");
                if (!m.Success)
                    break;
                lock (server)
                {
                    foreach (string other in m.Groups[2].Value.Split(';').Where(x => x != m.Groups[1].Value))
                        server.Mailbox(other).Idlers.ForEach(s => s.Push($"* XTYPE \"{m.Groups[1].Value}\" \"{m.Groups[2].Value}\" \"{m.Groups[3].Value}\""));
                }
                return "OK XTYPE completed";
            case "XIDLE":
                lock (server)
                {
                    box!.Idlers.Add(this);
                    Send("+ idling");
                }
                try
                {
                    while (reader.ReadLine() is string line && line != "DONE")
                    {
                    }
                }
                finally
                {
                    lock (server)
                        box.Idlers.Remove(this);
                }
                return "OK XIDLE terminated";
            case "UID":
            case "XCONV":
                lock (server)
                    return MailboxCommand(name + " " + args) ? "OK " + name + " completed" : "BAD Invalid arguments";
        }
        return "BAD Unknown command or arguments";
    }

    // UID FETCH, UID STORE and XCONV LIST, FETCH and STORE on this session's mailbox.
    bool MailboxCommand(string command)
    {
        Match m;
        if ((m = Regex.Match(command, @"^UID FETCH 1:\* \(FLAGS BODY\[\]\) \(CHANGEDSINCE (\d+)\)$")).Success)
        {
            box!.Mails.Where(x => x.ModSeq > long.Parse(m.Groups[1].Value)).ToList().ForEach(x => SendMail(x, true));
        }
        else if ((m = Regex.Match(command, @"^UID STORE (\d+) \+FLAGS \(([^)]*)\)$")).Success)
        {
            Store(box!.Mails.Where(x => x.Uid == int.Parse(m.Groups[1].Value)), m.Groups[2].Value);
        }
        else if ((m = Regex.Match(command, @"^XCONV LIST (\d+) (\d+) (\d+)$")).Success)
        {
            box!.Mails.Where(x => x.ModSeq > long.Parse(m.Groups[3].Value)).Select(x => x.Conversation).Distinct()
                .Select(c => box.Mails.LastOrDefault(x => x.Conversation == c && !x.Deleted)).OfType<Mail>()
                .OrderByDescending(x => x.Uid).Skip(int.Parse(m.Groups[1].Value)).Take(int.Parse(m.Groups[2].Value))
                .ToList().ForEach(x => SendConversation(x.Conversation));
        }
        else if ((m = Regex.Match(command, @"^XCONV FETCH ""([^""]*)"" (\d+) (\d+)$")).Success)
        {
            int below = int.Parse(m.Groups[2].Value);
            box!.Mails.Where(x => x.Conversation == m.Groups[1].Value && !x.Deleted && (below == 0 || x.Uid < below))
                .OrderByDescending(x => x.Uid).Take(int.Parse(m.Groups[3].Value)).ToList().ForEach(x => SendMail(x, true));
        }
        else if ((m = Regex.Match(command, @"^XCONV STORE ""([^""]*)"" (\d+) \+FLAGS \(([^)]*)\)$")).Success)
        {
            Store(box!.Mails.Where(x => x.Conversation == m.Groups[1].Value && x.Uid <= int.Parse(m.Groups[2].Value) && !x.Deleted), m.Groups[3].Value);
            SendConversation(m.Groups[1].Value);
        }
        else
        {
            return false;
        }
        return true;
    }

    void Store(IEnumerable<Mail> mails, string flags)
    {
        foreach (Mail mail in mails.ToList().Where(x => server.Store(x, flags.Split(' ', StringSplitOptions.RemoveEmptyEntries))))
            SendMail(mail, false);
    }

    void SendConversation(string conversation)
    {
        var live = box!.Mails.Where(x => x.Conversation == conversation && !x.Deleted).ToList();
        if (live.Count > 0)
            Send($"* XCONV \"{conversation}\" {live[^1].Uid} {live.Count(x => !x.Flags.Contains(@"\Seen"))} {new DateTimeOffset(live[^1].Arrived).ToUnixTimeSeconds()}");
    }

    void SendMail(Mail mail, bool withBody)
    {
        string line = $"* {box!.Mails.IndexOf(mail) + 1} FETCH (UID {mail.Uid} MODSEQ ({mail.ModSeq}) FLAGS ({string.Join(" ", mail.Flags)})"
            + (mail.Delivery == null ? "" : " XDELIVERY (" + string.Join(" ", mail.Delivery.Select(d => $"\"{d.Key} {d.Value}\"")) + ")");
        if (withBody)
            Send(line + " BODY[] {" + mail.Body.Length + "}", mail.Body, ")");
        else
            Send(line + ")");
    }

    // A line, or a line ending in {n}, the n bytes and what follows them.
    void Send(string line, byte[]? literal = null, string after = "")
    {
        var data = new MemoryStream();
        data.Write(Encoding.Latin1.GetBytes(line + "\r\n"));
        if (literal != null)
        {
            data.Write(literal);
            data.Write(Encoding.Latin1.GetBytes(after + "\r\n"));
        }
        lock (stream)
            stream.Write(data.ToArray());
    }

    // An untagged line for an idling session; a session that has gone is left to end by itself.
    public void Push(string line)
    {
        try
        {
            Send(line);
        }
        catch (IOException)
        {
        }
    }
}
