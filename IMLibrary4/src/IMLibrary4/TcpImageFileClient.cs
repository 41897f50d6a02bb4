/*
 * Moves one file over TCP in chunks, as either the sending or the receiving side, exchanging
 * ImageFileMsg objects with a server as lines of XML. Construction connects at once, and
 * TCPClient_Connected starts the exchange: it announces the file with RequestImageFile when IsSend
 * is set, and otherwise asks for data from currGetPos. The sender answers each ResponseImageFile
 * with the next slice of at most mtu bytes, cut from a larger block read from disk. The receiver
 * gathers the slices that arrive as RequestImageFileInfoAgain into a block, appends each finished
 * block to the target file and asks again. CurrRecLength and fileBlock track the current block on
 * both sides, and progress goes out through the base-class events.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using IMLibrary4.Net;
using IMLibrary4.Net.TCP;
using IMLibrary4.Protocol;

namespace IMLibrary4
{
    #region TCPImageFileClient

    /// <summary>
    /// TCP/IP-Based File Transmit Client Solution.
    /// </summary>
    public class TcpImageFileClient : FileTransmitBase
    {
        #region Public Method

        /// <summary>
        /// 1.TcpImageFileClient(1).
        /// </summary>
        /// <param name="serverEP"></param>
        /// <param name="fullFileName"></param>
        public TcpImageFileClient(IPEndPoint serverEP, string fullFileName)
            : base(serverEP, fullFileName)
        {
            // mtu caps the bytes carried by one data message, so slices of at most 10240 bytes are
            // cut from each loaded block.
            this.mtu = 10240;
            // Connecting starts in the constructor, and the transfer itself begins only when
            // TCPClient_Connected runs.
            this.InitializeConnect();
        }

        /// <summary>
        /// 2.TcpImageFileClient(2)
        /// </summary>
        /// <param name="serverEP"></param>
        /// <param name="tFileInfo"></param>
        public TcpImageFileClient(IPEndPoint serverEP, TFileInfo tFileInfo)
            : base(serverEP, tFileInfo)
        {
            this.mtu = 10240;
            // Blocks are appended to the target, so a download starts without a file already there.
            if (File.Exists(tFileInfo.fullName))
                File.Delete(tFileInfo.fullName);
            this.InitializeConnect();
        }

        #endregion

        #region Private Method

        #region TCP Conect Control

        /// <summary>
        /// Initilize Connect & Reconnect Three Times.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeConnect()
        {
            // The handlers are subscribed only while no client exists, so calling this again would
            // not attach them twice.
            if (this.tcpClient == null)
            {
                this.tcpClient = new TCPClient();
                this.tcpClient.PacketReceived += TCPClient_PacketReceived;
                this.tcpClient.Connected += TCPClient_Connected;
                this.tcpClient.Disonnected += TCPClient_Disonnected;
            }

            this.tcpClient.Connect(this.ServerEP.Address.ToString(), this.ServerEP.Port);

            // Retry loop: every 3000 ms the timer checks IsConnected. Ticks with count 0, 1 and 2
            // reconnect, so at most three retries follow the first attempt, and the tick with
            // count 3 stops the timer; once connected, the next tick stops it instead.
            int count = 0;
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = 3000;
            timer.Enabled = true;
            timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
            {
                if (this.IsConnected)
                {
                    timer.Enabled = false;
                    timer = null;
                }
                else
                {
                    if (count < 3)
                    {
                        this.tcpClient.Connect(this.ServerEP.Address.ToString(), this.ServerEP.Port);
                        Console.WriteLine("Reconnect Count: " + count);
                    }
                    else
                    {
                        Console.WriteLine("Reconnect Failed.");
                        timer.Enabled = false;
                        timer = null;
                    }
                }
                count++;
            };
        }

        /// <summary>
        /// Event-Handler(TCPClient_Disonnected).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TCPClient_Disonnected(object sender, EventArgs e)
        {
            // Only logs; IsConnected is left as it was.
            Console.WriteLine("Abort Connect!");
        }

        #endregion

        #region TCP PacketReceived Event

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TCPClient_PacketReceived(object sender, TcpSessionEventArgs e)
        {
            // Each received line is turned into a message object, and anything that is not an
            // ImageFileMsg, or any other type value, is ignored.
            object element = Factory.CreateInstanceObject(e.Data);

            if (element is ImageFileMsg)
            {
                ImageFileMsg imgeMsg = element as ImageFileMsg;

                if (imgeMsg.type == type.RequestImageFile)
                {
                    this.OnFileTransmitBefore();
                }

                else if (imgeMsg.type == type.ResponseImageFile)
                {
                    // LastLength reports how far the peer has got, and the sending side replies
                    // with the next slice from that offset.
                    this.TCPSendFile(imgeMsg);
                }

                else if (imgeMsg.type == type.RequestImageFileInfoAgain)
                {
                    // File data arrives under this type, and the receiving side stores the carried
                    // slice and then asks for the next one.
                    this.TCPResponseImageFileInfoAgain(imgeMsg);
                }

                else if (imgeMsg.type == type.ResponseFinishFile)
                {
                    Console.WriteLine("SendFile Finish." + " class - TcpImageFileClient");
                    this.OnFileTransmitted();
                }
            }
        }

        #endregion

        #region TCP Connect Event

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TCPClient_Connected(object sender, EventArgs e)
        {
            Console.WriteLine("Connect Sucessfull.");
            // The retry timer polls IsConnected to decide when to stop retrying.
            this.IsConnected = true;

            this.OnFileTransmitConnected();

            // The sending side announces name, length and extension, while the receiving side
            // skips the announcement and asks for data from currGetPos.
            if (this.IsSend)
            {
                ImageFileMsg sendMsg = new ImageFileMsg();
                sendMsg.Name = this.TFileInfo.Name;
                sendMsg.Length = this.TFileInfo.Length;
                sendMsg.Extension = this.TFileInfo.Extension;
                sendMsg.type = type.RequestImageFile;
                this.TCPSendMsg(sendMsg);
            }

            else
            {
                this.TCPRequestImageFileInfoAgain(); 
            }
        }

        #endregion

        #region TCPSendMsg

        /// <summary>
        /// Tcp Send Message.
        /// </summary>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void TCPSendMsg(Element e)
        {
            // Messages are dropped without error while not connected. Every ImageFileMsg gets the
            // file's MD5 and extension stamped on it, so callers need not set them, and each
            // message is written as a single XML line.
            if (this.ServerEP != null && this.tcpClient.IsConnected)
            {
                if (e is ImageFileMsg)
                {
                    ImageFileMsg imageFile = e as ImageFileMsg;
                    imageFile.MD5 = this.TFileInfo.MD5;
                    imageFile.Extension = this.TFileInfo.Extension;
                }

                this.tcpClient.TcpStream.WriteLine(XMLFactory.CreateXMLMsg(e));
            }
        }

        #endregion

        #region TCPSendFile

        /// <summary>
        /// Send File.
        /// </summary>
        /// <param name="fileMsg"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void TCPSendFile(ImageFileMsg fileMsg)
        {
            // LastLength is the byte offset the peer has reached; a negative value is ignored, and
            // one at or past the file length ends the transfer.
            long currLastPos = fileMsg.LastLength;

            if (currLastPos < 0)
            {
                return;
            }

            if (currLastPos >= this.TFileInfo.Length)
            {
                this.OnFileTransmitted();
                return;
            }

            // isTransmit makes OnFileTransmitBefore fire only for the first slice sent.
            if (!this.isTransmit)
            {
                this.isTransmit = true;
                this.OnFileTransmitBefore();
            }

            //Load File
            if (this.CurrRecLength % this.maxReadWriteFileBlock == 0)
            {
                // Reached when the slices sent so far exactly fill the current block, including at
                // the start when CurrRecLength is 0; the counter restarts and a fresh block is
                // read from disk starting at currLastPos.
                this.CurrRecLength = 0; //Reset

                if (this.fileBlock == null)
                {
                    this.fileBlock = new byte[this.maxReadWriteFileBlock];
                }

                //Last block
                if ((this.TFileInfo.Length - currLastPos) < this.maxReadWriteFileBlock)
                {
                    // Near the end the block shrinks to the bytes left, so the final read and the
                    // slices cut from it stop at the end of the file.
                    this.fileBlock = new byte[this.TFileInfo.Length - currLastPos];
                }

                // The file is opened only for the read of each block, with read sharing, and is
                // not held open between messages.
                FS = new FileStream(this.TFileInfo.fullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                FS.Seek(currLastPos, SeekOrigin.Begin);
                FS.Read(this.fileBlock, 0, this.fileBlock.Length);
                FS.Close();
                FS.Dispose();
            }

            // Offset of the next slice inside the block. Example: with 15000 bytes left and that
            // fewer than maxReadWriteFileBlock, the block is 15000 bytes; the first call cuts
            // 10240 bytes at offset 0, and the next finds 10240 + 10240 > 15000 and cuts the
            // remaining 4760. currLastPos then equals the file length, so the next request ends
            // the transfer.
            long currLastBlockPos = this.CurrRecLength % this.maxReadWriteFileBlock;

            if ((currLastBlockPos + this.mtu) > this.fileBlock.Length)
            {
                this.buffer = new byte[this.fileBlock.Length - currLastBlockPos];
            }
            else
            {
                this.buffer = new byte[this.mtu];
            }

            Buffer.BlockCopy(this.fileBlock, (int)currLastBlockPos, this.buffer, 0, this.buffer.Length);

            //Update Position
            currLastPos += this.buffer.Length;
            this.CurrRecLength += this.buffer.Length;

            //Send Msg
            fileMsg.type = type.ResponseImageFile;
            // The incoming message object is reused as the reply, carrying the new end offset and
            // the slice.
            fileMsg.LastLength = currLastPos;
            fileMsg.fileBlock = this.buffer;
            this.TCPSendMsg(fileMsg);

            //Events
            this.TFileInfo.CurrLength = currLastPos;
            this.OnFileTransmitting();
        }

        #endregion

        #region TCPResponseImageFileInfoAgain

        /// <summary>
        /// Request Response Again.
        /// </summary>
        /// <param name="fileMsg"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TCPResponseImageFileInfoAgain(ImageFileMsg fileMsg)
        {
            // Only a slice ending past currGetPos is taken, so repeated or stale messages are
            // dropped; a missing block or an end past the file length is ignored as well.
            if (fileMsg.LastLength > this.currGetPos)
            {
                if (fileMsg.fileBlock == null || fileMsg.LastLength > this.TFileInfo.Length)
                {
                    return;
                }

                // Same block bookkeeping as the sending side: at a block boundary the counter
                // restarts, and the buffer is sized to a full block or to the bytes still missing
                // when fewer remain.
                if (this.CurrRecLength % this.maxReadWriteFileBlock == 0)
                {
                    this.CurrRecLength = 0; //Reset
                    if (this.fileBlock == null)
                    {
                        this.fileBlock = new byte[this.maxReadWriteFileBlock];
                    }

                    //Last block
                    if ((this.TFileInfo.Length - this.currGetPos) < this.maxReadWriteFileBlock)
                    {
                        this.fileBlock = new byte[this.TFileInfo.Length - this.currGetPos];
                    }
                }

                long currRecLastPos = this.CurrRecLength % this.maxReadWriteFileBlock;

                // A slice that would overrun the space left in the block is rejected before any
                // position changes.
                if (this.fileBlock == null || currRecLastPos < 0 || fileMsg.fileBlock.Length > this.fileBlock.Length - currRecLastPos)
                {
                    return;
                }

                Buffer.BlockCopy(fileMsg.fileBlock, 0, this.fileBlock, (int)currRecLastPos, fileMsg.fileBlock.Length);
                // The new position is taken from the message's LastLength, not computed from the
                // slice length.
                this.currGetPos = fileMsg.LastLength;
                this.CurrRecLength += fileMsg.fileBlock.Length;

                // The block is appended once it is full or the file is complete, so the target
                // grows one whole block at a time, in the order blocks are finished.
                if ((this.CurrRecLength % this.maxReadWriteFileBlock == 0) || (this.currGetPos == this.TFileInfo.Length))
                {
                    FS = new FileStream(this.TFileInfo.fullName, FileMode.Append, FileAccess.Write, FileShare.Read);
                    FS.Write(this.fileBlock, 0, this.fileBlock.Length);
                    FS.Flush();
                    FS.Close();
                    FS.Dispose();
                }

                //Events
                this.TFileInfo.CurrLength = this.currGetPos;
                this.OnFileTransmitting();

                // After the last byte, no further data is requested.
                if (this.currGetPos == this.TFileInfo.Length)
                {
                    return;
                }

                this.TCPRequestImageFileInfoAgain();
            }
        }

        #endregion

        #region TCPRequestImageFileInfoAgain

        /// <summary>
        /// Request Picture Info Again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TCPRequestImageFileInfoAgain()
        {
            ImageFileMsg infoMsg = new ImageFileMsg();
            infoMsg.type = type.RequestImageFileInfoAgain;
            // LastLength carries how many bytes have been received so far, so the request resumes
            // from there.
            infoMsg.LastLength = this.currGetPos;
            infoMsg.MD5 = this.TFileInfo.MD5;

            this.TCPSendMsg(infoMsg);
        }

        #endregion

        #endregion
    }

    #endregion
}
