/*
 * Reports reachability by sending one ICMP echo with the default timeout, returning true only on a
 * Success reply; any exception is logged and yields false.
 */
using System;
using System.Net.NetworkInformation;

namespace WinWELNEFENCommon.Utilities
{
    public class InternetConnectionState
    {
        public static bool IsInternetConnectionAvailable()
        {
            bool bRet = false;
            try
            {
                Ping myPing = new Ping();
                // A host name that cannot be resolved makes Send throw, which lands in the catch
                // and returns false.
                PingReply reply = myPing.Send("google.com");
                if (reply.Status == IPStatus.Success)
                {
                    bRet = true;
                }
            }
            catch(Exception ex)
            {                
                Logger.Log(new LogEntry(string.Format("Unable to ping\n{0}",ex.ToString())));
            }
            return bRet;
        }

        /// <summary>
        /// Same check as above against the caller's host; a timed-out or unreachable reply also
        /// gives false.
        /// </summary>
        public static bool IsHostOnline(string hostName)
        {
            bool bRet = false;
            try
            {
                Ping myPing = new Ping();
                PingReply reply = myPing.Send(hostName);
                if (reply.Status == IPStatus.Success)
                {
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(string.Format("Unable to ping\n{0}", ex.ToString())));
            }
            return bRet;
        }
    }
}
