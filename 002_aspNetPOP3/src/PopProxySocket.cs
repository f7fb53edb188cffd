/*
 * Extends Socket so a TCP connect can pass through a SOCKS4 or SOCKS5 proxy. When ProxyEnabled is
 * set, ProxyType is not None and the protocol is TCP, Connect or BeginConnect reaches
 * ProxyEndPoint first and then runs a handshake that asks the proxy for DestinationEndPoint;
 * otherwise the socket connects directly. The Build methods produce each request plus the size of
 * the reply to read, and the Check methods throw POP3ProxyException on a refused reply. Connect
 * loops through SendAndReceive, while BeginConnect chains OnProxyConnected, OnRequestSent and
 * OnReplyReceived and reports through an AsyncConnectResult. Handshake progress lives in instance
 * fields, so one connect runs at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

internal class PopProxySocket : Socket
{
    private AsyncCallback userCallback;

    private object userState;

    private int expectedReplyLength;

    private byte[] replyBuffer;

    /// <summary>
    /// The outstanding base async operation, which EndConnect finishes; each step of the async
    /// chain replaces it.
    /// </summary>
    private IAsyncResult pendingResult;

    /// <summary>
    /// Kind of operation held in pendingResult, as EndConnect reads it: 0 is connect, 1 is send, 2
    /// is receive.
    /// </summary>
    private int pendingOperation;

    private AsyncConnectResult connectResult;

    private EndPoint proxyEndPoint;

    private aspNetPOP3.POP3 pop3Session;

    private bool proxyEnabled = false;

    private string proxyPassword = StringDecryptor.Decrypt("");

    private aspNetPOP3.POP3ProxyType proxyType = aspNetPOP3.POP3ProxyType.None;

    private aspNetPOP3.POP3ProxyAuthentication proxyAuthentication = aspNetPOP3.POP3ProxyAuthentication.None;

    private string proxyUsername = StringDecryptor.Decrypt("");

    private EndPoint destinationEndPoint;

    private string destinationHost = StringDecryptor.Decrypt("");

    private bool useDomainName = false;

    /// <summary>
    /// Position in the SOCKS exchange. Connect and BeginConnect reset it to 0, and
    /// BuildSocks5Request raises it before building, so its first request is step 1.
    /// </summary>
    private int handshakeStep = 0;

    public bool ProxyEnabled
    {
        get
        {
            return proxyEnabled;
        }
        set
        {
            proxyEnabled = value;
        }
    }

    public string ProxyPassword
    {
        get
        {
            if (proxyPassword == null)
            {
                return string.Empty;
            }
            return proxyPassword;
        }
        set
        {
            proxyPassword = value;
        }
    }

    public EndPoint ProxyEndPoint
    {
        get
        {
            return proxyEndPoint;
        }
        set
        {
            proxyEndPoint = value;
        }
    }

    public aspNetPOP3.POP3 Pop3Session
    {
        get
        {
            return pop3Session;
        }
        set
        {
            pop3Session = value;
        }
    }

    public aspNetPOP3.POP3ProxyType ProxyType
    {
        get
        {
            return proxyType;
        }
        set
        {
            proxyType = value;
        }
    }

    public aspNetPOP3.POP3ProxyAuthentication ProxyAuthentication
    {
        get
        {
            return proxyAuthentication;
        }
        set
        {
            proxyAuthentication = value;
        }
    }

    public string ProxyUsername
    {
        get
        {
            return proxyUsername;
        }
        set
        {
            proxyUsername = value;
        }
    }

    /// <summary>
    /// Set only by Connect or BeginConnect. The Build methods cast it to IPEndPoint, so it must be
    /// one, and when UseDomainName is off its address must be IPv4 for the Address arithmetic to
    /// work.
    /// </summary>
    public EndPoint DestinationEndPoint
    {
        get
        {
            return destinationEndPoint;
        }
    }

    public string DestinationHost
    {
        get
        {
            if (destinationHost == null)
            {
                return string.Empty;
            }
            return destinationHost;
        }
        set
        {
            destinationHost = value;
        }
    }

    public bool UseDomainName
    {
        get
        {
            return useDomainName;
        }
        set
        {
            useDomainName = value;
        }
    }

    public PopProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        : base(addressFamily, socketType, protocolType)
    {
    }

    /// <summary>
    /// Hides Socket.Connect with new, so only calls made through a PopProxySocket reference reach
    /// this logic; a call through a Socket reference connects directly.
    /// </summary>
    public new void Connect(EndPoint e)
    {
        handshakeStep = 0;
        destinationEndPoint = e;
        if (ProxyEnabled && ProxyType != aspNetPOP3.POP3ProxyType.None && ((Socket)this).ProtocolType == ProtocolType.Tcp)
        {
            // ProxyEndPoint must be set on the proxy path, because its ToString runs here before
            // the connect.
            Log(string.Concat(StringDecryptor.Decrypt("ᒬᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓎᓗᓍᓙᓘᓒᓗᓝᒉ"), ProxyEndPoint.ToString()));
            try
            {
                base.Connect(ProxyEndPoint);
            }
            catch (Exception ex)
            {
                // The failure is rethrown with the proxy endpoint in the message and the original
                // exception kept as the inner exception.
                throw new aspNetPOP3.POP3ProxyException(string.Concat(StringDecryptor.Decrypt("ᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓌᓘᓗᓝᓊᓌᓝᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒗᒉᒹᓕᓎᓊᓜᓎᒉᓌᓑᓎᓌᓔᒉᓝᓑᓎᒉᒹᒸᒹᒜᒗᒹᓛᓘᓡᓢᒉᒼᓎᓛᓟᓎᓛᒉᓊᓗᓍᒉᒹᓘᓛᓝᒉᓙᓛᓘᓙᓎᓛᓝᓒᓎᓜᒉᓄ"), ProxyEndPoint.ToString(), StringDecryptor.Decrypt("ᓆᒗ")), ex);
            }
            byte[] request = null;
            if (ProxyType == aspNetPOP3.POP3ProxyType.Socks4)
            {
                Log(StringDecryptor.Decrypt("ᒬᓘᓗᓗᓎᓌᓝᓎᓍᒉᓝᓘᒉᒼᓘᓌᓔᓜᒝᒉᓙᓛᓘᓡᓢ"));
                // SOCKS4 needs a single exchange: one request, then an 8-byte reply that is
                // checked for a grant.
                int replyLength = BuildSocks4Request(ref request);
                CheckSocks4Reply(SendAndReceive(request, replyLength));
                new ASCIIEncoding();
            }
            else if (ProxyType == aspNetPOP3.POP3ProxyType.Socks5)
            {
                Log(StringDecryptor.Decrypt("ᒬᓘᓗᓗᓎᓌᓝᓎᓍᒉᓝᓘᒉᒼᓘᓌᓔᓜᒞᒉᓙᓛᓘᓡᓢ"));
                int replyLength = BuildSocks5Request(ref request);
                // Each round sends the current request, checks the reply for the current
                // handshakeStep and builds the next request. A returned length of 0 ends the loop,
                // either after step 2 or when the proxy chose a method that step 2 does not build
                // for.
                while (replyLength > 0)
                {
                    CheckSocks5Reply(SendAndReceive(request, replyLength));
                    replyLength = BuildSocks5Request(ref request);
                }
            }
        }
        else
        {
            Log(StringDecryptor.Decrypt("ᒷᓘᒉᓙᓛᓘᓡᓢᒉᓞᓜᓎᓍᒗ"));
            base.Connect(e);
        }
    }

    /// <summary>
    /// On the proxy path the caller waits on the returned AsyncConnectResult, not on the base
    /// result. It completes when OnReplyReceived finishes the handshake or when a step of the chain
    /// fails.
    /// </summary>
    public new IAsyncResult BeginConnect(EndPoint e, AsyncCallback callback, object state)
    {
        handshakeStep = 0;
        destinationEndPoint = e;
        pendingOperation = 0;
        if (ProxyEnabled && ProxyType != aspNetPOP3.POP3ProxyType.None && ((Socket)this).ProtocolType == ProtocolType.Tcp)
        {
            connectResult = new AsyncConnectResult();
            connectResult.MarkPending(state);
            userCallback = callback;
            userState = state;
            // The base connect calls OnProxyConnected with no state, and the caller's callback is
            // held back until the handshake is done.
            pendingResult = base.BeginConnect(ProxyEndPoint, OnProxyConnected, null);
            return connectResult;
        }
        pendingResult = base.BeginConnect(e, callback, state);
        return pendingResult;
    }

    public new void EndConnect(IAsyncResult e)
    {
        if (!ProxyEnabled || ProxyType == aspNetPOP3.POP3ProxyType.None)
        {
            base.EndConnect(e);
            return;
        }
        // On the proxy path the argument is ignored. The operation in pendingResult is ended
        // according to pendingOperation, so its socket errors surface here.
        if (pendingOperation == 0)
        {
            base.EndConnect(pendingResult);
        }
        else if (pendingOperation == 1)
        {
            base.EndSend(pendingResult);
        }
        else if (pendingOperation == 2)
        {
            base.EndReceive(pendingResult);
        }
        pendingOperation = 0;
    }

    private int BuildSocks4Request(ref byte[] e)
    {
        ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
        if (handshakeStep == 0)
        {
            // Size is the 8-byte header, the ASCII DestinationHost and a zero byte, plus
            // ProxyUsername and another zero byte when UseDomainName is set. For example, a
            // 15-character host and a 4-character username give 15 + 9 + 5 = 29 bytes.
            int num = DestinationHost.Length + 9;
            if (UseDomainName)
            {
                num += ProxyUsername.Length + 1;
            }
            byte[] array = new byte[num];
            // Bytes 0 and 1 are 4 and 1, followed by the port high byte first: port 995 gives 995
            // / 256 = 3 and 995 % 256 = 227.
            array[0] = 4;
            array[1] = 1;
            array[2] = (byte)(((IPEndPoint)DestinationEndPoint).Port / 256);
            array[3] = (byte)(((IPEndPoint)DestinationEndPoint).Port % 256);
            if (UseDomainName)
            {
                // With a domain name, the address bytes are 0, 0, 0, 1 instead of the destination
                // address.
                array[4] = 0;
                array[5] = 0;
                array[6] = 0;
                array[7] = 1;
            }
            else
            {
                // Takes IPAddress.Address apart low byte first into bytes 4 to 7.
                array[4] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address % 256);
                array[5] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address / 256 % 256);
                array[6] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address / 65536 % 256);
                array[7] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address / 16777216);
            }
            byte[] bytes = aSCIIEncoding.GetBytes(DestinationHost);
            bytes.CopyTo(array, 8);
            array[DestinationHost.Length + 8] = 0;
            if (UseDomainName && ProxyUsername.Length > 0)
            {
                Array.Copy(aSCIIEncoding.GetBytes(ProxyUsername), 0, array, DestinationHost.Length + 9, ProxyUsername.Length);
                array[DestinationHost.Length + 9 + ProxyUsername.Length] = 0;
            }
            e = array;
            LogBytes(array, StringDecryptor.Decrypt("ᒭᓊᓝᓊᒉᓌᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒉ"));
            // Returns the reply size for the one SOCKS4 exchange; any other handshakeStep returns
            // 0 and leaves e untouched.
            return 8;
        }
        return 0;
    }

    private void CheckSocks4Reply(byte[] e)
    {
        // A granted SOCKS4 reply has 0 in byte 0 and 90 in byte 1, and anything else throws. A
        // reply cut short in SendAndReceive keeps its unfilled bytes at zero, so it passes the
        // first test and fails the second.
        if (e[0] != 0)
        {
            throw new aspNetPOP3.POP3ProxyException(StringDecryptor.Decrypt("ᒾᓗᓔᓗᓘᓠᓗᒉᒹᓛᓘᓡᓢᒉᒮᓛᓛᓘᓛ"));
        }
        if (e[1] != 90)
        {
            throw new aspNetPOP3.POP3ProxyException(StringDecryptor.Decrypt("ᒽᓑᓎᒉᒹᓛᓘᓡᓢᒉᓛᓎᓚᓞᓎᓜᓝᒉᓠᓊᓜᒉᓛᓎᓓᓎᓌᓝᓎᓍᒉᓘᓛᒉᓏᓊᓒᓕᓎᓍ"));
        }
    }

    private int BuildSocks5Request(ref byte[] e)
    {
        ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
        handshakeStep++;
        if (handshakeStep == 1)
        {
            byte[] array;
            // The greeting is 5, a method count, and the methods: 0 alone, or 0 and 2 for
            // UsernamePassword. The count is the length minus 2, which gives 1 or 2.
            if (ProxyAuthentication == aspNetPOP3.POP3ProxyAuthentication.UsernamePassword)
            {
                array = new byte[4];
            }
            else
            {
                array = new byte[3];
            }
            array[0] = 5;
            array[1] = (byte)(array.Length - 2);
            array[2] = 0;
            if (ProxyAuthentication == aspNetPOP3.POP3ProxyAuthentication.UsernamePassword)
            {
                array[3] = 2;
            }
            LogBytes(array, StringDecryptor.Decrypt("ᒭᓊᓝᓊᒉᓌᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒉ"));
            e = array;
            // The method reply is 2 bytes: the version and the chosen method.
            return 2;
        }
        if (handshakeStep == 2)
        {
            // By this point CheckSocks5Reply has stored the proxy's chosen method in
            // ProxyAuthentication, so this request is built only when that is None.
            if (ProxyAuthentication == aspNetPOP3.POP3ProxyAuthentication.None)
            {
                byte[] array;
                // The request is 5, 1, 0 and an address type, then the address, then the port in
                // the last two bytes, high byte first. Type 1 carries 4 address bytes for 10 bytes
                // in total; type 3 carries a length byte plus that many bytes, for 7 + length.
                if (UseDomainName)
                {
                    array = new byte[7 + ProxyUsername.Length];
                }
                else
                {
                    array = new byte[10];
                }
                array[0] = 5;
                array[1] = 1;
                array[2] = 0;
                if (UseDomainName)
                {
                    array[3] = 3;
                    array[4] = (byte)ProxyUsername.Length;
                    Array.Copy(aSCIIEncoding.GetBytes(ProxyUsername), 0, array, 5, ProxyUsername.Length);
                }
                else
                {
                    array[3] = 1;
                    array[4] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address % 256);
                    array[5] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address / 256 % 256);
                    array[6] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address / 65536 % 256);
                    array[7] = (byte)(((IPEndPoint)DestinationEndPoint).Address.Address / 16777216);
                }
                array[array.Length - 2] = (byte)(((IPEndPoint)DestinationEndPoint).Port / 256);
                array[array.Length - 1] = (byte)(((IPEndPoint)DestinationEndPoint).Port % 256);
                e = array;
                LogBytes(array, StringDecryptor.Decrypt("ᒭᓊᓝᓊᒉᓌᓘᓗᓗᓎᓌᓝᓒᓗᓐᒉᓝᓘᒉᓙᓛᓘᓡᓢᒉᓜᓎᓛᓟᓎᓛᒉ"));
                // Reads a 10-byte reply whatever address type was sent.
                return 10;
            }
            // Any other chosen method ends the handshake with no request, and steps past 2 also
            // return 0; either way both loops stop.
            e = null;
            return 0;
        }
        e = null;
        return 0;
    }

    private void CheckSocks5Reply(byte[] e)
    {
        if (handshakeStep == 1)
        {
            // A method byte of 255 means the proxy accepted none of the offered methods. Only 0
            // and 2 are accepted, and the chosen one replaces ProxyAuthentication for step 2.
            if (e[1] == byte.MaxValue)
            {
                throw new aspNetPOP3.POP3ProxyException(StringDecryptor.Decrypt("ᒽᓑᓎᒉᓜᓎᓕᓎᓌᓝᓎᓍᒉᓊᓞᓝᓑᓎᓗᓝᓒᓌᓊᓝᓒᓘᓗᒉᓖᓎᓝᓑᓘᓍᒉᓠᓊᓜᒉᓗᓘᓝᒉᓊᓌᓌᓎᓙᓝᓎᓍ"));
            }
            if (e[1] != 0 && e[1] != 2)
            {
                throw new aspNetPOP3.POP3ProxyException(StringDecryptor.Decrypt("ᒾᓗᓔᓗᓘᓠᓗᒉᒹᓛᓘᓡᓢᒉᒮᓛᓛᓘᓛ"));
            }
            ProxyAuthentication = (aspNetPOP3.POP3ProxyAuthentication)e[1];
        }
        else if (handshakeStep == 2 && ProxyAuthentication == aspNetPOP3.POP3ProxyAuthentication.None)
        {
            // After the connect request, byte 0 must be version 5 and byte 1 must be status 0, or
            // the check throws.
            if (e[0] != 5)
            {
                throw new aspNetPOP3.POP3ProxyException(StringDecryptor.Decrypt("ᒾᓗᓔᓗᓘᓠᓗᒉᒹᓛᓘᓡᓢᒉᒮᓛᓛᓘᓛ"));
            }
            if (e[1] != 0)
            {
                throw new aspNetPOP3.POP3ProxyException(StringDecryptor.Decrypt("ᒽᓑᓎᒉᒹᓛᓘᓡᓢᒉᓛᓎᓚᓞᓎᓜᓝᒉᓠᓊᓜᒉᓛᓎᓓᓎᓌᓝᓎᓍᒉᓘᓛᒉᓏᓊᓒᓕᓎᓍ"));
            }
        }
    }

    private byte[] SendAndReceive(byte[] e, int length)
    {
        // Sends the whole request, then gathers Receive chunks into array2 until length bytes have
        // arrived or Receive returns 0 on close. Bytes never received stay zero and reach the
        // reply check as zeros.
        byte[] array = new byte[length];
        int num = 0;
        byte[] array2 = new byte[length];
        ((Socket)this).Send(e);
        while (num < length)
        {
            int num2 = ((Socket)this).Receive(array);
            if (num2 > 0)
            {
                Array.Copy(array, 0, array2, num, num2);
                num += num2;
            }
            else
            {
                break;
            }
        }
        return array2;
    }

    private void OnProxyConnected(IAsyncResult e)
    {
        if (e.IsCompleted)
        {
            // Marks a send as outstanding before starting it, so EndConnect ends the right
            // operation.
            pendingOperation = 1;
            byte[] e2 = null;
            expectedReplyLength = ((ProxyType != aspNetPOP3.POP3ProxyType.Socks4) ? BuildSocks5Request(ref e2) : BuildSocks4Request(ref e2));
            try
            {
                pendingResult = ((Socket)this).BeginSend(e2, 0, e2.Length, SocketFlags.None, OnRequestSent, null);
            }
            catch
            {
                ((Socket)this).Close();
                // On failure the socket is closed, the result completes, and the caller's callback
                // receives the socket's own result rather than connectResult; no exception reaches
                // the callback.
                connectResult.MarkCompleted();
                userCallback(e);
            }
        }
    }

    private void OnRequestSent(IAsyncResult e)
    {
        if (e.IsCompleted)
        {
            pendingOperation = 2;
            try
            {
                // Each round gets a new buffer sized exactly to the reply length the last Build
                // call returned.
                replyBuffer = new byte[expectedReplyLength];
                pendingResult = ((Socket)this).BeginReceive(replyBuffer, 0, expectedReplyLength, SocketFlags.None, OnReplyReceived, null);
            }
            catch
            {
                ((Socket)this).Close();
                connectResult.MarkCompleted();
                userCallback(e);
            }
        }
    }

    private void OnReplyReceived(IAsyncResult e)
    {
        if (e.IsCompleted)
        {
            pendingOperation = 1;
            new ASCIIEncoding();
            try
            {
                if (ProxyType == aspNetPOP3.POP3ProxyType.Socks4)
                {
                    CheckSocks4Reply(replyBuffer);
                    connectResult.MarkCompleted();
                    userCallback(e);
                    return;
                }
                byte[] e2 = null;
                CheckSocks5Reply(replyBuffer);
                // A positive length sends the next SOCKS5 request and loops back through
                // OnRequestSent; a length of 0 completes the connect.
                expectedReplyLength = BuildSocks5Request(ref e2);
                if (expectedReplyLength > 0)
                {
                    pendingResult = ((Socket)this).BeginSend(e2, 0, e2.Length, SocketFlags.None, OnRequestSent, null);
                    return;
                }
                connectResult.MarkCompleted();
                userCallback(e);
            }
            catch
            {
                ((Socket)this).Close();
                // A rejected reply throws POP3ProxyException from the checks and also ends up
                // here, so the caller sees only the closed socket.
                connectResult.MarkCompleted();
                userCallback(e);
            }
        }
    }

    private void Log(string e)
    {
        // Null messages are dropped, and nothing is written unless a POP3 session is attached.
        if (e == null)
        {
            return;
        }
        aspNetPOP3.POP3 session = Pop3Session;
        if (session != null)
        {
            session.WriteLineToLog(e);
        }
    }

    private void LogBytes(byte[] e, string prefix)
    {
        aspNetPOP3.POP3 session = Pop3Session;
        // Skips all formatting unless the session logs to a file or to memory and there are bytes
        // to show.
        if (session == null || (session.LogPath == null && !session.LogInMemory) || e == null || e.Length == 0)
        {
            return;
        }
        StringBuilder stringBuilder = new StringBuilder();
        if (prefix != null)
        {
            stringBuilder.Append(prefix);
        }
        byte[] array = e;
        foreach (byte b in array)
        {
            // Each byte is formatted with two arguments, its numeric value and the same value as a
            // char, and the whole dump is written as one Log line.
            stringBuilder.AppendFormat(StringDecryptor.Decrypt("ᓤᒙᓦᓤᒚᓦᒉ"), b, (char)b);
        }
        Log(stringBuilder.ToString());
    }
}
