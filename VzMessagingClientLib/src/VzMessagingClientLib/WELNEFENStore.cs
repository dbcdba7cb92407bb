namespace VzMessagingClientLib
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using WinWELNEFENCommon.Utilities;

    /// <summary>
    /// The IMAP session with the messaging server, in place of the native store SyncManager wrapped.
    ///
    /// Wire syntax: IMAP4rev1 with MODSEQ (as CONDSTORE) and APPENDUID (as UIDPLUS), plus the
    /// extensions XCONV, XIDLE, XTYPE and XUPDATE. This is the one place it is defined; the stand-in
    /// server (stubs/StandInServer) follows it. Lines end in CR LF, commands are tagged WD1, WD2, ...
    /// and a line ending in {n} is followed by n bytes and then the rest of the response.
    ///   greeting                                 * OK text
    ///   CAPABILITY                               * CAPABILITY IMAP4rev1 CONDSTORE XCONV XIDLE XTYPE XUPDATE
    ///   LOGIN mdn token                          a wrong token: tagged NO [AUTHENTICATIONFAILED]
    ///   SELECT INBOX                             * OK [HIGHESTMODSEQ m], and * OK [XAUTOREPLY t] once the
    ///                                            auto-reply was changed (t in seconds since 1970, UTC)
    ///   XCONV LIST offset count m                * XCONV "conv" highestUid unread t, newest first, one per
    ///                                            conversation with a message changed after modseq m (0: any)
    ///                                            and one not deleted; t is the newest message's arrival
    ///   XCONV FETCH "conv" uid count             the newest count messages of conv below uid (0: all), not
    ///                                            deleted, newest first, as message lines with BODY[]
    ///   UID FETCH 1:* (FLAGS BODY[]) (CHANGEDSINCE m)  every message changed after modseq m, deleted too
    ///   UID STORE uid +FLAGS (flags)             message lines without BODY[] for the changed messages;
    ///   XCONV STORE "conv" uid +FLAGS (flags)    for each message of conv up to uid, then conv's XCONV line
    ///   APPEND Outbox {n}  + text  n bytes       tagged OK [APPENDUID 1 uid]: a MIME message (From: the
    ///                                            sender's MDN, To: one MDN each), filed \Seen in the sender's
    ///                                            mailbox and unseen in each recipient's
    ///   XTYPE "sender|conv|TYPING=ON"            relayed to the idling sessions of the MDNs in conv (or OFF)
    ///   XIDLE  + text                            then, until the client sends DONE: * XUPDATE m when the
    ///                                            mailbox changed, * XTYPE "sender" "conv" "TYPING=ON" (or OFF)
    ///   LOGOUT
    /// Message line: * seq FETCH (UID u MODSEQ (m) FLAGS (flags) XDELIVERY ("mdn Delivered" "mdn Read")
    /// BODY[] {n} CR LF n bytes ), where XDELIVERY is only on the sender's copy and tells each
    /// recipient's state. Every change gives the message a new modseq. A conversation is named by the
    /// MDNs of From and To without the mailbox's own, sorted and joined by ';'. Service errors are
    /// tagged NO [ERR code] with the codes SyncManager.ERR_*.
    /// </summary>
    public class WELNEFENStore : ManagedSocketManager
    {
        /// <summary>
        /// Result of the last login: CMD_SUCCESS, CONNECTION_ERROR or LOGIN_FAILED.
        /// </summary>
        public int m_lngResult;
        public bool m_bLoggedIn;
        public long m_highestModSeq;
        public long m_autoReplyTime;
        private int m_tag;
        private string m_idleTag;

        /// <summary>
        /// Connects, logs in and, unless only sending, selects the inbox.
        /// </summary>
        public int Open(string server, int port, bool bSSLEnabled, string mdn, string token, bool select)
        {
            try
            {
                m_lngResult = SyncManager.CONNECTION_ERROR;
                if (Connect(server, port, bSSLEnabled))
                {
                    m_lngResult = Result(Execute("LOGIN " + mdn + " " + token, null));
                    if (m_lngResult == SyncManager.CMD_SUCCESS && select)
                        m_lngResult = Select();
                }
            }
            catch (Exception ex)
            {
                NativeLog.PrintError(ex.Message);
                m_lngResult = SyncManager.CONNECTION_ERROR;
            }
            m_bLoggedIn = m_lngResult == SyncManager.CMD_SUCCESS;
            if (!m_bLoggedIn)
                Close();
            return m_lngResult;
        }

        public int Select()
        {
            var untagged = new List<(string Line, byte[] Body)>();
            int result = Result(Execute("SELECT INBOX", untagged));
            foreach (var response in untagged)
            {
                m_highestModSeq = Number(response.Line, "HIGHESTMODSEQ", m_highestModSeq);
                m_autoReplyTime = Number(response.Line, "XAUTOREPLY", m_autoReplyTime);
            }
            return result;
        }

        /// <summary>
        /// Sends a command (and the literal its last {n} announces, once the server asks for it)
        /// and collects the untagged responses; returns the tagged line.
        /// </summary>
        public string Execute(string command, List<(string Line, byte[] Body)> untagged, byte[] literal = null)
        {
            string tag = m_IMAPCommandPrefix + (++m_tag);
            WriteLine(tag + " " + command);
            while (true)
            {
                string line = ReadLine();
                if (line.StartsWith(tag + " "))
                    return line;
                if (line.StartsWith("+"))
                {
                    Write(literal);
                    WriteLine("");
                    continue;
                }
                Match size = Regex.Match(line, @"\{(\d+)\}$");
                byte[] body = size.Success ? ReadLiteral(int.Parse(size.Groups[1].Value)) : null;
                if (body != null)
                    ReadLine();
                if (untagged != null)
                    untagged.Add((line, body));
            }
        }

        public int BeginIdle()
        {
            m_idleTag = m_IMAPCommandPrefix + (++m_tag);
            WriteLine(m_idleTag + " XIDLE");
            string line = ReadLine();
            return line.StartsWith("+") ? SyncManager.CMD_SUCCESS : Result(line);
        }

        /// <summary>
        /// The next XUPDATE or XTYPE line of the idle, or null once the idle has ended.
        /// </summary>
        public string WaitIdle()
        {
            while (true)
            {
                string line = ReadLine();
                if (line.StartsWith(m_idleTag + " "))
                    return null;
                if (line.StartsWith("* XUPDATE") || line.StartsWith("* XTYPE"))
                    return line;
            }
        }

        /// <summary>
        /// Says LOGOUT without waiting for the answer (this also runs on the finalizer thread) and
        /// closes the connection.
        /// </summary>
        public void Logout()
        {
            try
            {
                if (m_bLoggedIn)
                    WriteLine(m_IMAPCommandPrefix + (++m_tag) + " LOGOUT");
            }
            catch (Exception ex)
            {
                NativeLog.PrintError(ex.Message);
            }
            m_bLoggedIn = false;
            Close();
        }

        /// <summary>
        /// CMD_SUCCESS for OK, LOGIN_FAILED, a service code given as [ERR code], else UNKNOWN_ERROR.
        /// </summary>
        public static int Result(string taggedLine)
        {
            if (taggedLine.Split(' ')[1] == "OK")
                return SyncManager.CMD_SUCCESS;
            if (taggedLine.Contains("[AUTHENTICATIONFAILED]"))
                return SyncManager.LOGIN_FAILED;
            return (int)Number(taggedLine, "ERR", SyncManager.UNKNOWN_ERROR);
        }

        /// <summary>
        /// The number after the word name, as in "UID 7" or "MODSEQ (12)".
        /// </summary>
        public static long Number(string line, string name, long otherwise)
        {
            Match match = Regex.Match(line, @"\b" + name + @" \(?(\d+)");
            return match.Success ? long.Parse(match.Groups[1].Value) : otherwise;
        }
    }
}
