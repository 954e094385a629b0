/*
 * An asynchronous TCP client for one IPv4 endpoint that reports failures through events instead of
 * throwing. Connect starts BeginConnect, and ConfirmConnect finishes it, arms the first receive
 * and raises OnConnect. Each receive completes in OnDataReceived, which copies the bytes and the
 * decoded UTF-8 text into fields, raises OnRead and arms the next receive, and this loop runs
 * until the peer closes or an error occurs. Handlers read ReceivedBytes, ReceivedText and
 * WriteText from within the events; each getter hands over the stored value and clears it, so a
 * second read returns null or an empty string. Byte and text sends are synchronous, while file
 * sends finish in FileSendCallback.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace brataVia.Infrastructure
{
    public class CClientSocket
    {
        public delegate void ConnectionDelegate(Socket soc);

        public delegate void ErrorDelegate(string erroMessage, Socket soc, int erroCode);

        private const string mRemoteHost = "";
        /// <summary>
        /// One 50,000-byte buffer is reused for every receive, so data is copied out of it before
        /// the next BeginReceive overwrites it.
        /// </summary>
        private readonly byte[] mDataBuffer = new byte[50000];
        /// <summary>
        /// A single Decoder keeps state between reads, so a multi-byte UTF-8 character split across
        /// two receives is decoded once both halves have arrived.
        /// </summary>
        private readonly Decoder mDecoder = Encoding.UTF8.GetDecoder();
        /// <summary>
        /// The socket is created together with the object, and a closed or disposed socket cannot
        /// reconnect, so a new CClientSocket is needed after disconnecting.
        /// </summary>
        private readonly Socket mMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private readonly int mPort;
        private readonly IPEndPoint mServerEndPoint;
        private readonly string mRemoteAddress = "";
        private byte[] mBytesReceived;
        private string mTextReceived = "";
        private string mTextSent = "";
        private AsyncCallback mWorkerCallBack;

        /// <summary>
        /// A parse failure goes to OnError, which can have no subscribers while the constructor
        /// runs, so it passes unseen; the endpoint then stays null, and the later Connect call
        /// reports the error.
        /// </summary>
        public CClientSocket(string ip, int port)
        {
            try
            {
                mPort = port;

                var ipAddress = IPAddress.Parse(ip);
                mRemoteAddress = ipAddress.ToString();
                mServerEndPoint = new IPEndPoint(ipAddress, port);
            }
            catch (Exception e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
            }
        }

        public int Port
        {
            get { return mPort; }
        }

        public byte[] ReceivedBytes
        {
            get
            {
                byte[] buffer = null;
                if (mBytesReceived != null)
                {
                    buffer = mBytesReceived;
                    mBytesReceived = null;
                }
                return buffer;
            }
        }

        public string ReceivedText
        {
            get
            {
                var buffer = mTextReceived;
                mTextReceived = "";
                return buffer;
            }
        }

        /// <summary>
        /// Holds the text of the last fully sent message, which is stored only when OnWrite has a
        /// subscriber; reading it clears it.
        /// </summary>
        public string WriteText
        {
            get
            {
                var buffer = mTextSent;
                mTextSent = "";
                return buffer;
            }
        }

        /// <summary>
        /// Returns an empty string when not connected. Socket.Connected reflects the state after
        /// the last operation and does not probe the peer.
        /// </summary>
        public string RemoteAddress
        {
            get
            {
                if (!mMainSocket.Connected)
                    return "";

                return mRemoteAddress;
            }
        }

        public string RemoteHost
        {
            get
            {
                if (!mMainSocket.Connected)
                    return "";
                return "";
            }
        }

        public bool Connected
        {
            get { return mMainSocket.Connected; }
        }


        public event ConnectionDelegate OnConnect;

        public event ConnectionDelegate OnDisconnect;

        public event ConnectionDelegate OnRead;

        public event ConnectionDelegate OnWrite;

        public event ErrorDelegate OnError;

        public event ConnectionDelegate OnSendFile;

        /// <summary>
        /// Returning true means only that the attempt started. Its outcome arrives later as
        /// OnConnect, or as OnError raised from ConfirmConnect.
        /// </summary>
        public bool Connect()
        {
            try
            {
                mMainSocket.BeginConnect(mServerEndPoint, ConfirmConnect, null);
                return true;
            }
            catch (ArgumentException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (InvalidOperationException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, mMainSocket, e.ErrorCode);
                return false;
            }
        }

        private void ConfirmConnect(IAsyncResult asyn)
        {
            try
            {
                mMainSocket.EndConnect(asyn);

                // Receiving is armed before OnConnect is raised, so data can arrive, and OnRead
                // can fire on another thread, while OnConnect handlers are still running.
                WaitForData(mMainSocket);

                if (OnConnect != null)
                    OnConnect(mMainSocket);
            }
            catch (ObjectDisposedException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
            }
        }

        private void WaitForData(Socket soc)
        {
            try
            {
                // The callback delegate is created once and reused for every BeginReceive.
                if (mWorkerCallBack == null)
                {
                    mWorkerCallBack = OnDataReceived;
                }

                soc.BeginReceive(mDataBuffer, 0, mDataBuffer.Length, SocketFlags.None, mWorkerCallBack, null);
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, soc, e.ErrorCode);
            }
        }

        private void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                var bytesread = mMainSocket.EndReceive(asyn);
                // A zero-byte read means the peer closed the connection gracefully; the socket is
                // closed, OnDisconnect is raised, and no new receive is started.
                if (bytesread < 1)
                {
                    mMainSocket.Close();
                    if (!mMainSocket.Connected && OnDisconnect != null)
                        OnDisconnect(mMainSocket);
                }
                else
                {
                    // Example: a 46-byte read stores a 46-byte copy, but the decoded text can be
                    // shorter, because multi-byte characters collapse into one char and a
                    // character split at the end waits in the decoder.
                    mBytesReceived = new byte[bytesread];
                    Array.Copy(mDataBuffer, mBytesReceived, bytesread);

                    var chBuffer = new char[mDecoder.GetCharCount(mDataBuffer, 0, bytesread)];
                    mDecoder.GetChars(mDataBuffer, 0, bytesread, chBuffer, 0);

                    mTextReceived = new string(chBuffer);

                    // OnRead runs on the receive callback thread, and the next receive is armed
                    // only after the handlers return, so a slow handler delays reading and the
                    // next read overwrites both fields.
                    if (OnRead != null)
                        OnRead(mMainSocket);

                    WaitForData(mMainSocket);
                }
            }
            catch (ArgumentException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
            }
            catch (InvalidOperationException e)
            {
                // On InvalidOperationException the socket is closed, and OnError is raised only
                // when there is no OnDisconnect handler.
                mMainSocket.Close();
                if (!mMainSocket.Connected)
                {
                    if (OnDisconnect != null)
                        OnDisconnect(mMainSocket);
                    else if (OnError != null)
                        OnError(e.Message, null, 0);
                }
            }
            catch (SocketException e)
            {
                // The error is always reported, and OnDisconnect follows if the socket no longer
                // shows as connected; receiving is not armed again on this path.
                if (OnError != null)
                    OnError(e.Message, mMainSocket, e.ErrorCode);
                if (!mMainSocket.Connected && OnDisconnect != null)
                    OnDisconnect(mMainSocket);
            }
        }

        public bool SendText(string mens)
        {
            return SendBytes(Encoding.UTF8.GetBytes(mens));
        }

        public bool SendBytes(byte[] byData)
        {
            try
            {
                // Send blocks until the bytes are handed to the socket. A count short of the array
                // length returns false without raising OnError.
                var bytes = mMainSocket.Send(byData);
                if (bytes == byData.Length)
                {
                    if (OnWrite != null)
                    {
                        // The sent bytes are decoded for WriteText only when OnWrite has a
                        // listener.
                        mTextSent = Encoding.UTF8.GetString(byData);
                        OnWrite(mMainSocket);
                    }
                    return true;
                }
                return false;
            }
            catch (ArgumentException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (ObjectDisposedException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, mMainSocket, e.ErrorCode);
                return false;
            }
        }

        /// <summary>
        /// Both SendFile overloads only start the transfer, so true means it began. Completion
        /// arrives as OnSendFile, and a failure during the transfer arrives as OnError, both from
        /// FileSendCallback.
        /// </summary>
        public bool SendFile(string fileName)
        {
            try
            {
                mMainSocket.BeginSendFile(fileName, FileSendCallback, mMainSocket);
                return true;
            }
            catch (FileNotFoundException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (ObjectDisposedException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, mMainSocket, e.ErrorCode);
                return false;
            }
        }

        /// <summary>
        /// Sends preString as UTF-8, then the file, then posString. A null pre or post string makes
        /// GetBytes throw ArgumentNullException, which is caught here as an ArgumentException.
        /// </summary>
        public bool SendFile(string fileName, string preString, string posString)
        {
            try
            {
                var preb = Encoding.UTF8.GetBytes(preString);
                var posb = Encoding.UTF8.GetBytes(posString);

                mMainSocket.BeginSendFile(fileName, preb, posb, TransmitFileOptions.UseDefaultWorkerThread,
                                          FileSendCallback, mMainSocket);
                return true;
            }
            catch (ArgumentException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (ObjectDisposedException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
                return false;
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, mMainSocket, e.ErrorCode);
                return false;
            }
        }

        private void FileSendCallback(IAsyncResult ar)
        {
            // The socket was passed as the async state, so the callback ends the send on the same
            // socket that started it.
            var soc = (Socket) ar.AsyncState;
            try
            {
                soc.EndSendFile(ar);
                if (OnSendFile != null)
                    OnSendFile(soc);
            }
            catch (ObjectDisposedException e)
            {
                if (OnError != null)
                    OnError(e.Message, null, 0);
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, soc, e.ErrorCode);
            }
        }

        /// <summary>
        /// When already disconnected, the socket is disposed and true is returned; otherwise Close
        /// is tried and the result reports whether the socket now shows as disconnected. Close also
        /// disposes the socket, so either path leaves this instance unable to connect again.
        /// </summary>
        public bool Disconnect()
        {
            if (!mMainSocket.Connected)
            {
                mMainSocket.Dispose();
                return true;
            }

            try
            {
                mMainSocket.Close();
            }
            catch (SocketException e)
            {
                if (OnError != null)
                    OnError(e.Message, mMainSocket, e.ErrorCode);
            }

            return !mMainSocket.Connected;
        }
    }
}
