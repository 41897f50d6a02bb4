/*
 * Moves one file between two peers over the UDP transport of the base class, with the same class
 * acting as sender or receiver according to IsSend. The receiver opens with a type 200 packet
 * carrying its current byte offset, so an existing cache file lets the transfer resume. The sender
 * then sends the file in blocks of indexed type 201 packets and keeps each in SList until its
 * header is echoed back. A 50 ms timer resends whatever is still in SList, then sends a type 203
 * check packet; on that packet the receiver appends its buffered block to the cache file and
 * echoes it. Once the echo arrives, the sender starts the next block. At end of file the sender
 * sends type 118, and the receiver's timer moves the cache file to the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Timers;
using IMLibrary4.Protocol;
using System.Resources;
using System.IO;
using IMLibrary4.Net;


namespace IMLibrary4
{
    public class p2pFileClient : FileTransmitBase
    {
        /// <summary>
        /// Keyed by packet index and guarded by lock(SList). On the sender it holds serialized
        /// packets not yet acknowledged; on the receiver it holds the payloads of the current
        /// block, kept sorted so WriteFile appends them in index order.
        /// </summary>
        private SortedList<int, byte[]> SList = new SortedList<int, byte[]>();
        /// <summary>
        /// Sender's packet sequence number; it carries on across blocks rather than restarting at
        /// zero.
        /// </summary>
        private int SendSortedListIndex = 0;
        //接收方当前数据块第一个数据包的序号（上一个检查数据包的序号）
        private int RecBlockIndex = 0;
        
        /// <summary>
        /// Index of the last 200 or 203 packet handled, used to drop repeated copies; the receiver
        /// also puts it in its 200 packets.
        /// </summary>
        private int LastIndex = (int)DateTime.Now.Ticks;
        
        /// <summary>
        /// Set once the 200 start exchange has been handled or sent, so the three repeated 200
        /// packets start only one transfer.
        /// </summary>
        private bool isTransComplete = false;
        private UdpFilePacket ServerPacket = new UdpFilePacket();
        /// <summary>
        /// Set when the socket was closed by a 118 packet or a full file; RecCtmr_Elapsed waits for
        /// it before finishing the file.
        /// </summary>
        private bool IsCloseSock = false;

        private bool isCancel = false;
        /// <summary>
        /// Pause in milliseconds after each packet sent or resent; the resend timer raises it as
        /// more packets stay unacknowledged.
        /// </summary>
        private int sleepTime = 10;
        private System.Timers.Timer Ctmr;



        public p2pFileClient( IPEndPoint serverEP,string fullFileName)
            : base(serverEP,fullFileName)
        {
        }

        public p2pFileClient( IPEndPoint serverEP, TFileInfo tFileInfo)
            : base(serverEP,tFileInfo)
        {
            // Start replaces this path with one inside the cache subfolder.
            this.CacheFile = GetCacheFilePath(Application.StartupPath);
        }

        private string GetCacheFilePath(string folder)
        {
            string name = this.TFileInfo.MD5;
            // Rejects a digest name with path characters or "."/"..", so the cache file cannot
            // land outside the given folder.
            if (name != null && (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == ".."))
                throw new ArgumentException("Invalid cache file name: " + name);
            return folder + "\\" + name;
        }

        private void ReceivePacket(byte[] data)
        {
            // Shorter datagrams cannot hold a packet header and are ignored.
            if (data.Length < UdpFilePacket.HeaderLength)
                return;
            
            isTransmit = true;
           
            UdpFilePacket _packet = new UdpFilePacket(data);
       
            switch (_packet.type)
            {
         
                // Sender side: the receiver's 8-byte Int64 payload is where sending starts, e.g. 0
                // for a new file or the existing cache size when resuming.
                case 200://对端返回已经接受到的最后字节位置，为断点续传 或 文件开始
                    // The receiver sends the same 200 packet three times; repeats share its Index
                    // and are dropped here.
                    if (LastIndex == _packet.Index)
                        return;
                    LastIndex = _packet.Index;
                    if (isTransComplete)
                        return;
                    
                    isTransComplete = true;

                    if (IsSend)//继续断点续传
                    {
                        currGetPos = BitConverter.ToInt64(_packet.Payload, 0);
                        SendFile(currGetPos, false);
                        // One-second timer that reports progress through Ctmr_Elapsed while
                        // sending.
                        if (Ctmr == null)
                        {
                            Ctmr = new System.Timers.Timer();
                            Ctmr.Interval = 1000;
                            Ctmr.Elapsed += new ElapsedEventHandler(Ctmr_Elapsed);
                            Ctmr.Enabled = true;
                        }

                    }
                    break;
                case 201://收到数据包，确认送达
                    // An echoed 201 header is the receiver's acknowledgment, so the packet no
                    // longer needs resending.
                    if (IsSend)
                    {
                        lock (SList)
                        {
                            SList.Remove(_packet.Index);
                        }
                      
                    }
                    else
                    {
                        // On the receiver, a 201 packet carries file data.
                        this.RecTFilePacket(_packet);
                    }
                    break;
                case 203:
                    // The echoed check packet empties SList, which lets the resend timer move on
                    // to the next block.
                    if (IsSend)
                    {
                        lock(SList)
                        {
                            SList.Remove(_packet.Index);
                        }
                    }
                    else
                    {
                        this.RecCheck(_packet);
                    }
                    break;
                case 118://数据发送完毕，关闭连接
                    // The sender sends 118 three times, so only the first copy closes the socket.
                    if (IsCloseSock == false)
                    {
                        CloseSock();
                        IsCloseSock = true;
                    }
                    break;
                default:
                    break;
            }
        }

        private void SendFile(long RequestLastPos, bool isNew)
        {
          
            Console.WriteLine("开始发送文件的起始位置：" + RequestLastPos.ToString());
            // The whole file has been acknowledged: stop progress, close the file, send the end
            // signal three times and raise completion.
            if (RequestLastPos >= TFileInfo.Length)//文件发送完成
            {
                if (Ctmr != null)
                {
                    Ctmr.Enabled = false;
                    Ctmr.Close();
                    Ctmr.Dispose();
                    Ctmr = null;
                }
                if (FS != null)
                {
                    FS.Close();
                    FS.Dispose();
                    FS = null;
                }

                UdpFilePacket f = new UdpFilePacket();
                f.type = 118;
                SendData(f.Header);
                System.Threading.Thread.Sleep(1);
                SendData(f.Header);
                System.Threading.Thread.Sleep(1);
                SendData(f.Header);
                CloseSock();
                OnFileTransmitted();
                return;
            }

            if(this.isTransmit==false)
            {
                isTransmit = true;
                OnFileTransmitBefore();
            }

            if (FS == null)
                FS = new FileStream(this.TFileInfo.fullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            Console.WriteLine("每个数据块大小：" + MTU.ToString());
           
            long summaryReadFile = 0;

            #region 发送数据包
             // With a larger MTU each packet carries more data, so the pause is shortened.
             if (MTU > 1500)//1024
                        {
                            sleepTime = 5;
                        }
            // Sends one block: stops after at least maxReadWriteFileBlock bytes or at end of file.
            // E.g. MTU 1024 and 2500 bytes left gives packets of 1024, 1024 and 452 bytes.
            while (summaryReadFile < maxReadWriteFileBlock && RequestLastPos < TFileInfo.Length)
            {
                if (isCancel == true)
                {
                        lock (SList)
                        {
                            SList.Clear();
                        }
                    FS.Close();
                    FS.Dispose();
                    FS = null;
                    return;
                }
                // The last packet of the file carries only the remaining bytes.
                if (RequestLastPos + MTU > TFileInfo.Length)//读取的长度大于文件长度
                {
                    buffer = new byte[TFileInfo.Length - RequestLastPos];//发送文件末尾剩余部分
                }
                else
                {
                    buffer = new byte[MTU];
                }
                FS.Seek(RequestLastPos, System.IO.SeekOrigin.Begin);

                FS.Read(buffer, 0, buffer.Length);
                   
                UdpFilePacket FPacket = new UdpFilePacket();
                FPacket.type = 201;
                FPacket.Index = SendSortedListIndex;//序号
                FPacket.Payload = buffer;

                lock (SList)
                {
                    // Stored before sending so the resend timer can repeat it until the echo
                    // removes it.
                    SList.Add(SendSortedListIndex, FPacket.ToBytes());
                }
                SendData(FPacket.ToBytes());

                System.Threading.Thread.Sleep(sleepTime);
               
                RequestLastPos += buffer.Length;
                summaryReadFile += buffer.Length;
                // currGetPos is the progress figure that Ctmr_Elapsed reports.
                currGetPos = RequestLastPos;

                SendSortedListIndex += 1;
            }
            if (FS != null)
            {
                FS.Close();
                FS.Dispose();
                FS = null;
            }
              #endregion
             
            #region 发送检查数据包
            bool isTimer = false;
            bool SndCheckIsSend = false;

            // After the loop the counter already points past the last packet, so this skips one
            // more. E.g. packets 0..199 give check index 201, and the next block also starts at
            // 201, which matches the receiver's RecBlockIndex.
            SendSortedListIndex += 1;
            UdpFilePacket CheckPacket = new UdpFilePacket();
            CheckPacket.type = 203;//发送数据包检查
            CheckPacket.Index = SendSortedListIndex;

            System.Timers.Timer timer1 = new System.Timers.Timer();
            timer1.Interval = 50;
            // The isTimer flag skips ticks that arrive while an earlier tick is still resending,
            // since System.Timers.Timer can raise Elapsed again before the handler returns.
            timer1.Elapsed += new ElapsedEventHandler(delegate(object s, ElapsedEventArgs e)
            {
                if (isTimer)
                    return;
                isTimer = true;
                if (isCancel == true)
                {
                    timer1.Enabled = false;
                    timer1.Close();
                    timer1.Dispose();
                    timer1 = null;
                   
                        lock (SList)
                        {
                            SList.Clear();
                        }
                    return;
                }
                // Resend pace depends on how many packets are outstanding, e.g. MTU 1400 with 5
                // outstanding gives 50 ms between packets.
                if (this.MTU > 1500)//1024
                {
                    if (SList.Count < 2)
                        sleepTime = 10;
                    else if (SList.Count >= 2 && SList.Count < 10)
                        sleepTime = 25;
                    else
                        sleepTime = 50;
                }
                else
                {
                    if (SList.Count < 2)
                        sleepTime = 10;
                    else if (SList.Count >= 2 && SList.Count < 10)
                        sleepTime = 50;
                    else
                        sleepTime = 100;
                }
              
                Console.WriteLine("FileService检验剩余包数2:" + SList.Count);
                if (SList.Count > 0)
                {
                    Console.WriteLine("FileService检验剩余包数:" + SList.Count.ToString());
                    byte[][] keydata = new byte[0][];
                    
                        // The packets are copied under the lock and resent outside it, so
                        // acknowledgments can remove entries during the slow resend loop.
                        lock (SList)
                        {
                            keydata = new byte[SList.Count][];
                            SList.Values.CopyTo(keydata, 0);
                        }
                   
                    foreach (byte[] d in keydata)
                    {
                        SendData(d);
                        System.Threading.Thread.Sleep(sleepTime);
                    }
                  
                    isTimer = false;
                    return;
                }
                else
                {
                    // First tick with nothing outstanding: the check packet goes into SList, so
                    // later ticks resend it until its echo arrives.
                    if (SndCheckIsSend == false)
                    {
                        SndCheckIsSend = true;
                        lock (SList)
                        {
                            SList.Add(SendSortedListIndex, CheckPacket.Header);
                        }
                        SendData(CheckPacket.Header);
                        Console.WriteLine("发送检查数据包");
                        isTimer = false;
                        return;
                    }
                    // SList is empty again after the check was added, so the check has been
                    // echoed; stop this timer and send the next block from where this one ended.
                    timer1.Enabled = false;
                    timer1.Close();
                    timer1.Dispose();
                    timer1 = null;

                    isTimer = false;
                    SendFile(RequestLastPos, true);
                }
            });
            timer1.Enabled = true;
            #endregion
        }

        /// <summary>
        /// Receiver side of the 203 check: the sender sends it only after every data packet of the
        /// block was acknowledged, so the buffered block is complete.
        /// </summary>
        private void RecCheck(UdpFilePacket _packet)
        {
            #region 检查收到数据包的长度
            if (LastIndex == _packet.Index)
                return;
            LastIndex = _packet.Index;
            // Appends this block's payloads to the cache file before acknowledging it.
            WriteFile();
            // The next block's packets start at this index, which CancelTransmit uses to find the
            // gap-free prefix.
            RecBlockIndex = _packet.Index;

            // Resetting lets a resent check, whose echo was lost, pass the duplicate test and be
            // echoed again; WriteFile then finds SList empty.
            LastIndex = (int)DateTime.Now.Ticks;
            SendData(_packet.Header);
            if (currGetPos > TFileInfo.Length)
            {
                Console.WriteLine("错误：文件位置大于文件长度，currPos:" + currGetPos.ToString() + "length:" + TFileInfo.Length.ToString());
            }

            // All declared bytes have been received, so the receiver closes itself and
            // RecCtmr_Elapsed can finish the file.
            if (currGetPos == TFileInfo.Length)
            {
                Console.WriteLine("关闭连接，文件写满，文件大小：" + currGetPos.ToString() + "文件声明长度：" + TFileInfo.Length.ToString());
                CloseSock();
                IsCloseSock = true;
            }
            #endregion
        }

        private void RecTFilePacket(UdpFilePacket P)
        {
            // Only the first copy of an index is stored and counted, so resent packets do not
            // inflate currGetPos.
            if (!SList.ContainsKey(P.Index))
            {
                lock (SList)
                {
                    SList.Add(P.Index, P.Payload);
                    currGetPos += P.PayloadLength;
                }
            }
            // Every copy is echoed, including duplicates, in case the sender missed an earlier
            // acknowledgment.
            SendData(P.Header);
        }
       
        /// <summary>
        /// Appends the buffered payloads in ascending index order to the cache file, then clears
        /// the buffer and closes the stream, so the file on disk always ends at a block boundary.
        /// </summary>
        private void WriteFile()
        {
            if (SList.Count > 0)
            {
                if (FS == null)
                    FS = new FileStream(CacheFile, FileMode.Append, FileAccess.Write, FileShare.Read);
                lock (SList)
                {
                    foreach (byte[] bt in SList.Values)
                    {
                        FS.Write(bt, 0, bt.Length);
                    }
                    SList.Clear();
                    FS.Flush();
                }
                if (FS != null)
                {
                    FS.Close();
                    FS.Dispose();
                    FS = null;
                }
              
            }
            CurrRecLength = 0;
        }
        private void StartTransmit()
        {
            // Waits before asking the sender to start, then sends the 200 request three times, 500
            // ms apart, to get past packet loss.
            System.Threading.Thread.Sleep(1500);

            if (isTransComplete)
            {
               
                return;
            }
            isTransComplete = true;
            Console.WriteLine("发起方" + currGetPos.ToString());
            ServerPacket.type = 200;
            ServerPacket.Index = LastIndex;
            // The receiver's current offset tells the sender where to begin.
            ServerPacket.Payload = BitConverter.GetBytes(currGetPos);
            SendData(ServerPacket.ToBytes());
            System.Threading.Thread.Sleep(500);
            SendData(ServerPacket.ToBytes());
            System.Threading.Thread.Sleep(500);
            SendData(ServerPacket.ToBytes());
            if (Ctmr == null)
            {
                Ctmr = new System.Timers.Timer();
            }
            Ctmr.Interval = 1000;
            // The receiver's one-second timer both reports progress and finishes the file once the
            // socket is closed.
            Ctmr.Elapsed += new ElapsedEventHandler(RecCtmr_Elapsed);
            Ctmr.Enabled = true;
        }

        public void Start(bool AllowResume)
        {
            #region 检查缓存目录存在
            System.IO.DirectoryInfo DI = new DirectoryInfo(Application.StartupPath + "\\cache");
            if (!DI.Exists)
                DI.Create();
            #endregion

            #region 检查文件是否存在以及文件大小
            this.CacheFile = GetCacheFilePath(Application.StartupPath + "\\cache");
           
            // When resuming, the byte count already in the cache file becomes the offset sent in
            // the 200 request.
            if (AllowResume)
            {
                FileInfo fi = new FileInfo(CacheFile);
                if (fi.Exists == true)
                {
                    currGetPos = fi.Length;
                }

            }
            else
            {
                // Without resume, any old cache file is removed so the transfer starts at byte 0.
                System.IO.File.Delete(CacheFile);
                System.Threading.Thread.Sleep(1000);

            }
            #endregion
            
            this.ReceiveData += new UDPP2PTransmit.RecDataEventHandler(delegate(object sender, byte[] btData)
            {
                ReceivePacket(btData);
            });
            this.TransmitConnected += new UDPP2PTransmit.TransmitEventHandler(delegate(object sender, ConnectedType cnntype)
            {

                if (cnntype != ConnectedType.Other)
                {
                    OnFileTransmitConnected();
                    // Larger packets double the current block quota; otherwise each block is
                    // 204800 bytes.
                    if (MTU > 1500)
                        maxReadWriteFileBlock = maxReadWriteFileBlock * 2;
                    else
                        maxReadWriteFileBlock = 204800;
                    // Only the receiver starts the exchange; the sender waits for the 200 packet.
                    if (IsSend == false)
                    {
                        StartTransmit();
                    }
                }
            });
            // The handlers must be attached before the connection starts, or the first connect
            // event and packets would be missed.
            this.StartNetConnection();
        }

        public void CancelTransmit()
        {
            isCancel = true;
            if (Ctmr != null)
            {
                Ctmr.Enabled = false;
                Ctmr.Close();
                Ctmr.Dispose();
                Ctmr = null;
            }
            // Receiver side: keep only the packets that run without a gap from the block start.
            // E.g. RecBlockIndex 201 with keys 201, 202, 204 keeps 201 and 202, so the cache size
            // stays a correct resume offset.
            if (SList.Count > 0 && this.IsSend == false)
            {
                lock (SList)
                {
                    //只保留本数据块开头起连续收到的数据包，缺包之后的不写入缓存文件
                    int i = 0;
                    while (i < SList.Count && SList.Keys[i] == RecBlockIndex + i)
                        i++;
                    while (SList.Count > i)
                        SList.RemoveAt(i);
                    // WriteFile takes the same lock again, which is allowed because Monitor locks
                    // are re-entrant on one thread.
                    WriteFile();
                }
            }
            CloseSock();

            if (FS != null && this.IsSend == false)
            {
                FS.Close();
                FS.Dispose();
                FS = null;
            }
        }

        private void Ctmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Sender's progress report, driven by the one-second timer.
            this.TFileInfo.CurrLength = currGetPos;
            OnFileTransmitting();
        }

        private void RecCtmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.TFileInfo.CurrLength = currGetPos;
            OnFileTransmitting();
            System.Timers.Timer t;
            // Interlocked.Exchange hands the timer to only one tick, so the file is moved and
            // completion is raised only once.
            if (IsCloseSock && (t = System.Threading.Interlocked.Exchange(ref Ctmr, null)) != null)
            {
                t.Enabled = false;
                t.Close();
                t.Dispose();
                Console.WriteLine("Receive finished, received: " + currGetPos.ToString() + " length: " + TFileInfo.Length.ToString());
                if (File.Exists(this.TFileInfo.fullName))
                {
                    File.Delete(this.TFileInfo.fullName);
                    System.Threading.Thread.Sleep(500);
                }
                // A zero-length file produces no data packets and so no cache file; an empty one
                // is created so the move still works.
                if (!File.Exists(CacheFile))//空文件没有数据包，也就没有写过缓存文件
                    File.Create(CacheFile).Close();
                // The finished cache file replaces the destination file.
                File.Move(CacheFile, this.TFileInfo.fullName);
                OnFileTransmitted();
            }
        }
        
    }
}
