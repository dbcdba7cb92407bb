/*
 * Keeps one TCP connection, with optional TLS, to a server that speaks in CR LF lines and {n}
 * literals. Connect opens the socket, wraps it in an SslStream when asked, builds a Latin-1
 * StreamReader over the resulting stream and reads the greeting line. Commands go out through
 * WriteLine and Write, and replies come back through ReadLine and ReadLiteral, which share that
 * reader. Every read and write needs a successful Connect first, because m_stream and
 * m_streamReader stay null until then. Close shuts the client, stream and reader, while Dispose
 * closes only the stream.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Diagnostics;
using WinWELNEFENCommon.Utilities;

public unsafe class ManagedSocketManager : IDisposable
{
    protected TcpClient m_tcpClient;
    /// <summary>
    /// Holds the SslStream or the NetworkStream; all writes and the byte-level reads in Receive and
    /// Readline use it directly.
    /// </summary>
    protected Stream m_stream;

    /// <summary>
    /// Buffers ahead of m_stream, so bytes it has already taken are not seen by reads made on
    /// m_stream itself.
    /// </summary>
    protected StreamReader m_streamReader;
    /// <summary>
    /// Set true only after the greeting line is read; IsConnected does not consult it.
    /// </summary>
    protected bool m_bConnected;
    protected string m_IMAPCommandPrefix;

    /// <summary>
    /// One byte is one char, so the reader that takes the lines also takes literals byte for byte.
    /// </summary>
    static readonly System.Text.Encoding Latin1 = System.Text.Encoding.GetEncoding(28591);

    public ManagedSocketManager() 
    {
        m_bConnected = false;
        m_IMAPCommandPrefix = "WD";
    
    }

    private void ReleaseStream()
    {
        {
            Stream streamLocal = this.m_stream;
            if (streamLocal != null)
            {
                streamLocal.Close();
            }
        }
    }

    public bool IsConnected()
    {
        // TcpClient.Connected reflects the socket state as of its last operation, not a live check
        // of the peer.
        return this.m_tcpClient != null && this.m_tcpClient.Connected;
    }

    public bool Connect(sbyte* pServer, int port, bool bSSLEnabled)
    {
        SslStream sslstream = null;

        try
        {
        
            // Reads bytes up to the NUL terminator and decodes them with the system default code
            // page.
            string chstrServer = new string(pServer);

            m_tcpClient = new TcpClient(chstrServer, port);
            if (bSSLEnabled)
            {
                // Passing false for leaveInnerStreamOpen means closing sslstream also closes the
                // underlying network stream.
                sslstream = new SslStream(m_tcpClient.GetStream(),
                    false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate),
                    null);

                // 90000 ms is 90 seconds, and it covers every read, including the greeting below.
                sslstream.ReadTimeout = 90000;
                // The host name given here is the name the server certificate is checked against.
                sslstream.AuthenticateAsClient(chstrServer);
            
                m_stream = sslstream;
                m_streamReader = new StreamReader(sslstream, Latin1);
            }
            else
            {
                NetworkStream networkStream = m_tcpClient.GetStream();
                m_stream = networkStream;
                m_streamReader = new StreamReader(networkStream, Latin1);
            }

            // Blocks until the server's first line arrives, so Connect returns only after a
            // greeting or an error.
            string chstrResponse = m_streamReader.ReadLine();
            m_bConnected = true;
            NativeLog.PrintMessage(chstrResponse);

            return true;
        
        }
        catch (System.Security.Authentication.AuthenticationException authEx)
        {
            NativeLog.PrintError(authEx.Message);
        
            sslstream.Close();
            m_bConnected = false; 
        }
        catch (System.Exception ex)
        {
            NativeLog.PrintError(ex.Message);
        
            m_bConnected = false;
        }

        return false;
    }
    
    /// <summary>
    /// Fills data from nOffset in reads of at most 10 bytes; for nBytes 25, the attempts are 10, 10
    /// and 5, fewer if a read returns less.
    /// </summary>
    private bool Receive(int nBytes, int nOffset, ref byte[] data)
    {
        int nReadLength = 0;

        try
        {
            while (true)
            {
                int nLeft = nBytes - nReadLength;
                int nAttempt;

                if (nLeft >= 10)
                    nAttempt = 10;
                else
                    nAttempt = nLeft;

                int nErr = m_stream.Read(data, nReadLength + nOffset, nAttempt);

                // 0 return indicates connection closed
                if (nErr == 0)
                {
                    return true;
                }
                else
                {
                    nReadLength += nErr;

                    if (nReadLength >= nBytes)
                    {
                        // Successfully read entire buffer
                        return true;
                    }
                }
            }
        }
        catch (System.IO.IOException ex)
        {
            string chstrDebugMsg = ex.Message;

            Debug.WriteLine(chstrDebugMsg);
            WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(chstrDebugMsg));
            // Only an IOException tears down the connection; other exceptions are logged and leave
            // it open.
            Close();
        }
        catch (System.Exception ex)
        {
            string chstrDebugMsg = ex.Message;
            Debug.WriteLine(chstrDebugMsg);
            WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(chstrDebugMsg));
        }
    
        return false;    
    }

    public void Close()
    {
        try
        {
            {
                TcpClient clientLocal = this.m_tcpClient;
                if (clientLocal != null)
                {
                    clientLocal.Close();
                }
            }
            {
                Stream streamLocal = this.m_stream;
                if (streamLocal != null)
                {
                    streamLocal.Close();
                }
            }
            {
                StreamReader readerLocal = this.m_streamReader;
                if (readerLocal != null)
                {
                    readerLocal.Close();
                }
            }
        }
        catch (System.Exception ex)
        {
            string chstrDebugMsg = ex.Message;
            Debug.WriteLine(chstrDebugMsg);
            WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(chstrDebugMsg));
        }
    }

    static bool ValidateServerCertificate(
        Object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        // Accepts a certificate only when chain and name checks report no policy errors.
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    /// <summary>
    /// Reads one byte per call until a LF or end of stream; the LF itself stays in data at index
    /// nBytesRead, and the caller's array must hold the whole line.
    /// </summary>
    private bool Readline(ref byte[] data)
    {
        bool bReturn = false;

        try
        {
            int nBytesRead = 0;

            while (m_stream.Read(data, nBytesRead, 1) != 0)
            {
                if (data[nBytesRead] == '\n')
                    break;

                nBytesRead++; /* increment the byte count by the exact number of bytes read into the buffer */
            }

            bReturn = true;
        }
        catch (System.IO.IOException ex)
        {
            string chstrDebugMsg = ex.Message;

            Debug.WriteLine(chstrDebugMsg);
            WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(chstrDebugMsg));
            Close();
        }
        catch (System.Exception ex)
        {
           string chstrDebugMsg = ex.Message;

           Debug.WriteLine(chstrDebugMsg);
           WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(chstrDebugMsg));
        }
    
        return bReturn;
    }

    /// <summary>
    /// For a first line "* 1 FETCH (BODY[] {42}", the text after '{' is "42}", the last char is
    /// dropped, the size becomes 42 and the offset is 24, the line length 22 plus 2 for CR LF;
    /// without '{' the size stays -1 and the offset is left untouched.
    /// </summary>
    private void ParseMessageSize(byte[] data, int* nMessageSize, int* nMessageOffset)
    {
        *nMessageSize = -1;

        try
        {
    
             string strMessage;
             strMessage = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
            
             string[] tokens = strMessage.Split('\r');
            
             string[] tokensAlt = tokens[0].Split('{');
           
             if (tokensAlt.Length > 1)
             {
                 string mailSize = tokensAlt[1].Substring(0, tokensAlt[1].Length - 1);
                 *nMessageSize = System.Convert.ToInt32(mailSize);
                 *nMessageOffset = tokens[0].Length + 2;
             }
        }
        catch (System.Exception ex)
        {
            NativeLog.PrintError(ex.Message);
        }
    }

    public bool Connect(string server, int port, bool bSSLEnabled)
    {
        // The appended NUL lets the pointer overload find the end, and fixed pins the array for
        // the call.
        fixed (byte* pServer = System.Text.Encoding.Default.GetBytes(server + "\0"))
        {
            return Connect((sbyte*)pServer, port, bSSLEnabled);
        }
    }

    /// <summary>
    /// Writes the line and CR LF; literal bytes go through Write.
    /// </summary>
    public void WriteLine(string line)
    {
        Write(Latin1.GetBytes(line + "\r\n"));
    }

    public void Write(byte[] data)
    {
        m_stream.Write(data, 0, data.Length);
        // Flushing pushes a command out at once, so a following read does not wait on unsent
        // bytes.
        m_stream.Flush();
    }

    /// <summary>
    /// The next line without CR LF; IOException when the peer has closed.
    /// </summary>
    public string ReadLine()
    {
        // StreamReader returns null only at end of stream.
        string line = m_streamReader.ReadLine();
        if (line == null)
            throw new IOException("Connection closed");
        return line;
    }

    /// <summary>
    /// Reads the nBytes bytes of a {nBytes} literal.
    /// </summary>
    public byte[] ReadLiteral(int nBytes)
    {
        char[] data = new char[nBytes];
        // ReadBlock keeps reading until nBytes chars or end of stream, and it uses the same reader
        // so bytes buffered after the preceding line are not lost.
        if (m_streamReader.ReadBlock(data, 0, nBytes) < nBytes)
            throw new IOException("Connection closed");
        return Latin1.GetBytes(data);
    }

    #region IDisposable Members

    /// <summary>
    /// When disposing is false nothing is released; neither path closes m_tcpClient or
    /// m_streamReader.
    /// </summary>
    protected virtual void Dispose(bool disposing) 
    {
        if (disposing)
        {
            ReleaseStream();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
