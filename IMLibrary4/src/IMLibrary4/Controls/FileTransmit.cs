/*
 * Shows one file transfer as a small card and drives it through one of two clients: a
 * p2pFileClient for direct transfer, or a TcpOfflineFileClient that goes through a server at a
 * given endpoint. Assigning either client through its property copies the client's TFileInfo into
 * the labels and icon, sets the send or receive layout, and subscribes this control to the
 * client's events. Those events are funneled through SetTransmitState, which marshals to SetState
 * to update the progress bar, labels and links, or to re-raise an event to the owner. The link
 * handlers pick a target path and then start, cancel or defer the transfer, and Dispose cancels
 * whatever client is still attached.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using IMLibrary4.Operation;
using IMLibrary4.Net;
namespace IMLibrary4.Controls
{
    public partial class FileTransmit : UserControl
    {
        #region 成员
        /// <summary>
        /// 用于服务器传输的服务器地址
        /// </summary>
        private IPEndPoint _offlineFileServerEP;

        /// <summary>
        /// 文件发送者
        /// </summary>
        private string _from;

        /// <summary>
        /// 文件接收者
        /// </summary>
        private string _to;
        //文件是发送用还是接收用
        private bool _isSend = false;
        //是否离线传输
        private bool _isFolder = false;
        //文件的附跣信息
        public TFileInfo TFileInfo = new TFileInfo();

        #region P2P传输用
        //P2P传输
        private p2pFileClient _p2PFileTransmit;
        
        #endregion

        #region 离线传输用
        /// <summary>
        /// 离线文件传输客户端
        /// </summary>
        private TcpOfflineFileClient _tcpOfflineFileClient;
        #endregion
        #endregion

        #region 属性
        /// <summary>
        /// 离线文件传输客户端
        /// </summary>
        public TcpOfflineFileClient tcpOfflineFileClient
        {
            get { return _tcpOfflineFileClient; }
            set
            {
                // The field is stored before the null check, so assigning null only clears it;
                // labels and event subscriptions stay as they were.
                _tcpOfflineFileClient = value;

                if (value != null)
                {
                    // Sender and receiver come from the constructor arguments, so this control's
                    // values replace whatever the client held.
                    _tcpOfflineFileClient.from = _from;
                    _tcpOfflineFileClient.to = _to;
                    // The control's TFileInfo is replaced by the client's, so later reads of
                    // TFileInfo (the Save As dialog, the download path) see the client's data.
                    this.TFileInfo = value.TFileInfo;
                    this.lblSize.Text = value.TFileInfo.LengthStr;
                    this.lblName.Text = value.TFileInfo.Name;
                    // Set through the property rather than the field, so its setter switches the
                    // status text and link visibility before the icon and resume checks below run.
                    this.isSend = value.IsSend;
                    // Marks this control as using the offline client; every link handler branches
                    // on this flag to choose between the offline client and the P2P client.
                    _isFolder = true;
                    // A sender has the file locally, so its icon is looked up from the full path;
                    // a receiver is only given the extension, e.g. ".txt", and the icon is looked
                    // up from that.
                    if (this.isSend)
                    {
                        this.icon = FileIcon.GetFileIcon(value.TFileInfo.fullName).ToBitmap();
                    }
                    else
                    {
                        this.icon = FileIcon.GetFileIcon(value.TFileInfo.Extension).ToBitmap();
                    }
                    // Wires the client's connect, progress, completion, busy, error, resume,
                    // endpoint and offline events to this control's handlers.
                    _OfflineFileEvent(value);
                    if (!this.isSend)
                    {
                        // A file named by the MD5 under the configured download folder, relative
                        // to the current working directory, counts as a partial download, so the
                        // receive link is swapped for the resume link.
                        if (System.IO.File.Exists(".\\" + LanguageConfig.UcLanguage.FileTransmit_lblDownPath + value.TFileInfo.MD5))
                        {
                            this.lblDown.Visible = false;
                            this.lblReceive.Visible = true;
                        }
                        // Only the offline receiving side shows this link; clicking it raises
                        // offlineFileNextReceive.
                        this.lblChangedName.Visible = true;
                    }
                }

            }
        }
        //P2P客户端
        public p2pFileClient P2PFileTransmit
        {
            get { return _p2PFileTransmit; }
            set
            {
                _p2PFileTransmit = value;

                // Same steps as the offline setter, except that _isFolder stays false so the link
                // handlers use the P2P client, sender and receiver are not copied, and no
                // next-time link is shown.
                if (value != null)
                {
                    this.TFileInfo = value.TFileInfo;
                    this.lblSize.Text = value.TFileInfo.LengthStr;
                    this.lblName.Text = value.TFileInfo.Name;
                    this.isSend = value.IsSend;
                    if (this.isSend)
                    {
                        this.icon = FileIcon.GetFileIcon(value.TFileInfo.fullName).ToBitmap();
                    }
                    else
                    {
                        this.icon = FileIcon.GetFileIcon(value.TFileInfo.Extension).ToBitmap();
                    }
                    _P2pFileEvent(value);
                    if (!this.isSend)
                    {
                        if (System.IO.File.Exists(".\\" + LanguageConfig.UcLanguage.FileTransmit_lblDownPath + value.TFileInfo.MD5))
                        {
                            this.lblDown.Visible = false;
                            this.lblReceive.Visible = true;
                        }
                    }
                }
            }
        }
        //文件是发送用还是接收用
        public bool isSend
        {
            get { return _isSend; }
            set
            {
                _isSend = value;
                // Sending hides the receive and Save As links and offers the offline-send link;
                // setting false only changes the status text and re-shows nothing.
                if (value)
                {
                    this.lblStatue.Text = LanguageConfig.UcLanguage.FileTransmit_lblStatueSend;
                    this.lblDown.Visible = false;
                    this.lblOpenFile.Visible = false;
                    this.lblOfflineSend.Visible = true;
                }
                else
                {
                    this.lblStatue.Text = LanguageConfig.UcLanguage.FileTransmit_lblStatueReceive;
                }
            }
        }
        //文件的类型图片
        public Image icon
        {
            get { return this.picIcon.Image; }
            set
            {
                // A null image is ignored, so the picture box keeps its previous image.
                if (value != null)
                    this.picIcon.Image = value;
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 文件传输操作控件
        /// </summary>
        /// <param name="from">文件发送者</param>
        /// <param name="to">文件接收者</param>
        /// <param name="offlineFileServerEP">用于服务器传输的服务器地址</param>
        public FileTransmit(string from, string to,IPEndPoint offlineFileServerEP)
        {
            // InitializeComponent must run first so the link labels exist before handlers are
            // attached below.
            InitializeComponent();
            _from = from;
            _to = to;
            _offlineFileServerEP = offlineFileServerEP;

            // Handlers are attached once here; which client they act on is decided at click time
            // from _isFolder.
            this.lblCancel.Click += new EventHandler(lblCancel_Click);
            this.lblDown.Click += new EventHandler(lblDown_Click);
            this.lblReceive.Click += new EventHandler(lblReceive_Click);
            this.lblOpenFile.Click += new EventHandler(lblOpenFile_Click);
            this.lblOfflineSend.Click += new EventHandler(lblOfflineSend_Click);
            this.lblChangedName.Click += new EventHandler(lblChangedName_Click);

        }
        #endregion

        #region 事件
        public delegate void fileTransmitEventHandler(object sender);
        public delegate void GetIPEndPointEventHandler(object sender, IPEndPoint local, IPEndPoint remote);

        //取消传输
        public event fileTransmitEventHandler fileTransmitCancel;
        //传输完成
        public event fileTransmitEventHandler fileTransmitted;
        //离线下载
        public event fileTransmitEventHandler OfflineFile;
        //离线文件下次接收
        public event fileTransmitEventHandler offlineFileNextReceive;
        //对方正在传输其它文件
        public event fileTransmitEventHandler fileElseTransmiting;

        //获取IP和端口
        public event GetIPEndPointEventHandler GetIPEndPoint;
        private void OnGetIPEndPoint(object sender, IPEndPoint local, IPEndPoint remote)
        {
            // The sender argument is ignored; subscribers receive this control as sender, with the
            // endpoints passed through unchanged.
            if (GetIPEndPoint != null)
                GetIPEndPoint(this, local, remote);
        }
        #endregion

        #region 方法

        #region Click
        /// <summary>
        /// 设置界面状态的委托
        /// </summary>
        private delegate void StateChangedHandler(TransmitState State, TFileInfo fileinfo);
        /// <summary>
        /// 设置界面状态
        /// </summary>
        /// <param name="State"></param>
        /// <param name="fileinfo"></param>
        private void SetTransmitState(TransmitState State, TFileInfo fileinfo)
        {
            // Invoke runs SetState on the thread that owns the control and blocks the caller until
            // it returns, so a message box shown in SetState holds the raising client's thread as
            // well. Invoke needs the control's window handle to exist.
            this.Invoke(new StateChangedHandler(SetState), State, fileinfo);
        }
        /// <summary>
        /// 设置界面状态
        /// </summary>
        /// <param name="State"></param>
        private void SetState(TransmitState State, TFileInfo fileinfo)
        {
            if (State == TransmitState.Transmitting)
            {
                // Progress past the known length is dropped rather than shown, which keeps the
                // value inside the bar's range; the designer leaves that range at its default of 0
                // to 100.
                if (fileinfo.CurrLength > fileinfo.Length)
                {
                    return;
                }
                // The decimal cast avoids integer division: CurrLength 512 of Length 2048 gives
                // 512 / 2048 * 100 = 25, where integer division would give 0. A zero-length file
                // shows as 100 percent instead of dividing by zero.
                this.pgbTransmit.Value = fileinfo.Length == 0 ? 100 : Convert.ToInt32((decimal)fileinfo.CurrLength / fileinfo.Length * 100);
                // Shows the formatted amount done, a slash, then the formatted total taken from
                // LengthStr.
                this.lblSize.Text = Calculate.GetSizeStr(fileinfo.CurrLength) + "/" + fileinfo.LengthStr;
            }
            else if (State == TransmitState.Connected)
            {
                // Once connected the offline-send choice is withdrawn, and the status text is
                // reset from _isSend.
                this.lblOfflineSend.Visible = false;
                if (_isSend)
                    this.lblStatue.Text = LanguageConfig.UcLanguage.FileTransmit_lblStatueSend;
                else
                    this.lblStatue.Text = LanguageConfig.UcLanguage.FileTransmit_lblStatueReceive;
                                
                // An attached P2P client decides the text from how its connection was made; the
                // offline text appears only when there is no P2P client, even if an offline client
                // is attached.
                if (P2PFileTransmit != null)
                {
                    if (P2PFileTransmit.connectedType == ConnectedType.Offer)
                    {
                        this.lblState.Text = LanguageConfig.UcLanguage.FileTransmit_lblStateOffer;
                    }
                    else if (P2PFileTransmit.connectedType == ConnectedType.Answer)
                    {
                        this.lblState.Text = LanguageConfig.UcLanguage.FileTransmit_lblStateAnswer;
                    }
                    else if (P2PFileTransmit.connectedType == ConnectedType.Relay)
                    {
                        this.lblState.Text = LanguageConfig.UcLanguage.FileTransmit_lblStateRelay;
                    }
                }
                else
                {
                    this.lblState.Text = LanguageConfig.UcLanguage.FileTransmit_lblStateOffline;
                }
            }
            else if (State == TransmitState.Transmited)
            {
                // Completion only notifies the owner; no label or bar is changed here.
                if (fileTransmitted != null)
                {
                    fileTransmitted(this);
                }
            }
            else if (State == TransmitState.ErrFile)
            {
                // An ErrFile state only withdraws the offline-send link.
                this.lblOfflineSend.Visible = false;
            }
            else if (State == TransmitState.Else_Transmiting)
            {
                // Shown modally before fileElseTransmiting is raised; the owner is told only after
                // the user closes it.
                MessageBox.Show(LanguageConfig.UcLanguage.FileTransmit_ErrFile, LanguageConfig.UcLanguage.FileTransmit_ErrFile_Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (fileElseTransmiting != null) fileElseTransmiting(this);
            }
        }

        /// <summary>
        /// 另存为
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblOpenFile_Click(object sender, EventArgs e)
        {
            SaveFileDialog sf = new SaveFileDialog();
            sf.FileName = TFileInfo.Name;
            // The filter is built from two configured text pieces placed around the file's
            // extension.
            sf.Filter = LanguageConfig.UcLanguage.FileTransmit_sfFilter1 + TFileInfo.Extension + LanguageConfig.UcLanguage.FileTransmit_sfFilter2;

            if (sf.ShowDialog() == DialogResult.OK)
            {
                // _isFolder picks the client: false uses the P2P client, true the offline one.
                if (!_isFolder)
                {
                    // The extension is appended when it appears nowhere in the chosen path: with
                    // Extension ".txt" and the entry C:\tmp\report, the target becomes
                    // C:\tmp\report.txt. The test is a substring search, so any path containing
                    // ".txt" somewhere is kept as entered.
                    if (sf.FileName.IndexOf(TFileInfo.Extension, 0) < 0)
                        _p2PFileTransmit.TFileInfo.fullName = sf.FileName + TFileInfo.Extension;
                    else
                        _p2PFileTransmit.TFileInfo.fullName = sf.FileName;
                    // The user-chosen target starts with true; the default-path download in
                    // lblDown_Click passes false.
                    _p2PFileTransmit.Start(true);
                }
                else
                {
                    if (sf.FileName.IndexOf(TFileInfo.Extension, 0) < 0)
                        _tcpOfflineFileClient.TFileInfo.fullName = sf.FileName + TFileInfo.Extension;
                    else
                        _tcpOfflineFileClient.TFileInfo.fullName = sf.FileName;
                    _tcpOfflineFileClient.Start();
                }

                // All choice links are hidden once a target is picked; a cancelled dialog leaves
                // them as they were.
                this.lblOpenFile.Visible = false;
                this.lblDown.Visible = false;
                this.lblReceive.Visible = false;
                this.lblChangedName.Visible = false;
            }
        }


        /// <summary>
        /// 离线下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblDown_Click(object sender, EventArgs e)
        {
            // The choice links are hidden first, so a repeated click has nothing left to press.
            this.lblOpenFile.Visible = false;
            this.lblDown.Visible = false;
            this.lblReceive.Visible = false;
            this.lblChangedName.Visible = false;
            if (!_isFolder)
            {
                // Path.GetFileName drops any directory part of Name, so the file lands directly
                // inside the configured subfolder of the application folder.
                _p2PFileTransmit.TFileInfo.fullName = Application.StartupPath + "\\" + LanguageConfig.UcLanguage.FileTransmit_Recive + Path.GetFileName(this.TFileInfo.Name);
                _p2PFileTransmit.Start(false);
            }
            else
            {
                // Offline downloads use a different configured subfolder string than P2P ones.
                _tcpOfflineFileClient.TFileInfo.fullName = Application.StartupPath + "\\" + LanguageConfig.UcLanguage.FileTransmit_ReciveFolder + Path.GetFileName(this.TFileInfo.Name);
                _tcpOfflineFileClient.Start();
            }
        }

        /// <summary>
        /// 取消传输
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblCancel_Click(object sender, EventArgs e)
        {
            // Disabled first so a second click cannot cancel again and raise fileTransmitCancel
            // twice.
            this.lblCancel.Enabled = false;
            this.CancelTransmit();
            if (fileTransmitCancel != null)
            {
                fileTransmitCancel(this);
            }
        }

        #region Actions
        /// <summary>
        /// 文件操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblReceive_Click(object sender, EventArgs e)
        {
            // For offline transfers this link does the same as a fresh download, so the handler
            // defers to lblDown_Click.
            if (_isFolder)
            {
                lblDown_Click(sender, e);
                return;
            }
            this.lblOpenFile.Visible = false;
            this.lblDown.Visible = false;
            this.lblReceive.Visible = false;
            // Uses the same default folder as lblDown_Click but starts with true, the flag Save As
            // also uses; the name is taken from the P2P client's TFileInfo.
            _p2PFileTransmit.TFileInfo.fullName = Application.StartupPath + "\\" + LanguageConfig.UcLanguage.FileTransmit_Recive + Path.GetFileName(_p2PFileTransmit.TFileInfo.Name);
            _p2PFileTransmit.Start(true);
        }
        //取消传输
        public void CancelTransmit()
        {
            // Works with either, both or neither client attached; each attached client gets
            // CancelTransmit.
            if (this.P2PFileTransmit != null) this.P2PFileTransmit.CancelTransmit();
            if (this.tcpOfflineFileClient != null) this.tcpOfflineFileClient.CancelTransmit();
        }
        /// <summary>
        /// 下次接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblChangedName_Click(object sender, EventArgs e)
        {
            // Only notifies the owner; the transfer itself is not touched here.
            if (offlineFileNextReceive != null)
            {
                offlineFileNextReceive(this);
            }
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Assigning null through the property only clears the field, since its setter
                // skips all work for null.
                if (this.P2PFileTransmit != null)
                {
                    this.P2PFileTransmit.CancelTransmit();
                    this.P2PFileTransmit.Dispose();
                    this.P2PFileTransmit = null;
                }
                // The offline client is cancelled and its reference dropped, without a Dispose
                // call here.
                if (this.tcpOfflineFileClient != null)
                {
                    this.tcpOfflineFileClient.CancelTransmit();
                    this.tcpOfflineFileClient = null;
                }
                // Releases the designer's component container, which InitializeComponent never
                // fills.
                if (this.components != null)
                    this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #endregion

        #region 文件传输方式        
        #region P2P文件传输事件
        /// <summary>
        /// Each P2P handler forwards its event as a TransmitState through SetTransmitState, so
        /// SetState runs on the control's thread.
        /// </summary>
        private void YSFileTransmit_fileTransmitConnected(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.Connected, e.fileInfo);
        }
        private void YSFileTransmit_fileTransmitting(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.Transmitting, e.fileInfo);
        }
        //连接或传输超时
        private void YSFileTransmit_fileTransmitOutTime(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.OutTime, e.fileInfo);
        }
        //传输完成
        private void pFileClient_fileTransmitted(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.Transmited, e.fileInfo);
        }
        private void pClient_fileTransmitBefore(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.ErrFile, e.fileInfo);
        }

        /// <summary>
        /// Sets link visibility directly instead of going through SetTransmitState, swapping the
        /// receive link for the resume link.
        /// </summary>
        private void p2pFileClient_fileAllowResume(object sender, fileTransmitEvnetArgs e)
        {
            this.lblDown.Visible = false;
            this.lblReceive.Visible = true;
        }

        private void p2pFileClient_fileTransmitBefore(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.ErrFile, e.fileInfo);
        }

        private void p2pFileClient_GetIPEndPoint(object sender, IPEndPoint local, IPEndPoint remote)
        {
            // Relays the client's endpoints to the owner through this control's GetIPEndPoint
            // event.
            OnGetIPEndPoint(this, local, remote);
        }
        /// <summary>
        /// p2p传输用的事件声明
        /// </summary>
        /// <param name="yS"></param>
        private void _P2pFileEvent(p2pFileClient yS)
        {
            // Called from the P2PFileTransmit setter for every non-null client assigned.
            yS.fileTransmitConnected += new FileTransmitBase.fileTransmitEventHandler(YSFileTransmit_fileTransmitConnected);
            yS.fileTransmitting += new FileTransmitBase.fileTransmitEventHandler(YSFileTransmit_fileTransmitting);
            yS.fileTransmitOutTime += new FileTransmitBase.fileTransmitEventHandler(YSFileTransmit_fileTransmitOutTime);
            yS.fileTransmitted += new FileTransmitBase.fileTransmitEventHandler(pFileClient_fileTransmitted);
            yS.fileTransmitBefore += new FileTransmitBase.fileTransmitEventHandler(pClient_fileTransmitBefore);
            yS.fileAllowResume += new FileTransmitBase.fileTransmitEventHandler(p2pFileClient_fileAllowResume);
            yS.fileTransmitBefore+=new FileTransmitBase.fileTransmitEventHandler(p2pFileClient_fileTransmitBefore);
            yS.GetIPEndPoint += new UDPP2PTransmit.GetIPEndPointEventHandler(p2pFileClient_GetIPEndPoint);
        }
        #endregion

        #region 离线文件传输事件
        /// <summary>
        /// The offline handlers mirror the P2P ones, adding the busy and offline events.
        /// </summary>
        private void pOfflineFileClient_fileTransmitConnected(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.Connected, e.fileInfo);
        }
        private void pOfflineFileClient_fileTransmitting(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.Transmitting, e.fileInfo);
        }
        //传输完成
        private void pOfflineFileClient_fileTransmitted(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.Transmited, e.fileInfo);
        }
        private void pOfflineFileClient_fileElseTransmiting(object sender, fileTransmitEvnetArgs e)
        {
            // Leads to a modal message and then fileElseTransmiting in SetState.
            SetTransmitState(TransmitState.Else_Transmiting, e.fileInfo);
        }

        private void pOfflineFileClient_fileTransmitBefore(object sender, fileTransmitEvnetArgs e)
        {
            SetTransmitState(TransmitState.ErrFile, e.fileInfo);
        }

        private void pOfflineFileClient_fileAllowResume(object sender, fileTransmitEvnetArgs e)
        {
            this.lblDown.Visible = false;
            this.lblReceive.Visible = true;
        }

        private void pOfflineFileClient_GetIPEndPoint(object sender, IPEndPoint local, IPEndPoint remote)
        {
            OnGetIPEndPoint(this, local, remote);
        }

        /// <summary>
        /// 离线文件传输用的事件声明
        /// </summary>
        /// <param name="p"></param>
        private void _OfflineFileEvent(TcpOfflineFileClient p)
        {
            p.fileTransmitConnected += new FileTransmitBase.fileTransmitEventHandler(pOfflineFileClient_fileTransmitConnected);
            p.fileTransmitting += new FileTransmitBase.fileTransmitEventHandler(pOfflineFileClient_fileTransmitting);
            p.fileTransmitted += new FileTransmitBase.fileTransmitEventHandler(pOfflineFileClient_fileTransmitted);
            p.fileElseTransmiting += new FileTransmitBase.fileTransmitEventHandler(pOfflineFileClient_fileElseTransmiting);
            p.fileTransmitBefore += new FileTransmitBase.fileTransmitEventHandler(pOfflineFileClient_fileTransmitBefore);
            p.fileAllowResume += new FileTransmitBase.fileTransmitEventHandler(pOfflineFileClient_fileAllowResume);
            p.GetIPEndPoint += new UDPP2PTransmit.GetIPEndPointEventHandler(pOfflineFileClient_GetIPEndPoint);


            // Only the offline client's OfflineFile event is relayed, through p_OfflineFile, to
            // this control's OfflineFile event.
            p.OfflineFile += new FileTransmitBase.fileTransmitEventHandler(p_OfflineFile);
        }

        //离线发送
        private void lblOfflineSend_Click(object sender, EventArgs e)
        {
            // A client is created only when none is attached; assigning it through the property
            // wires its events, sets _isFolder and fills the labels from its TFileInfo.
            if (tcpOfflineFileClient == null)
                tcpOfflineFileClient = new TcpOfflineFileClient(_offlineFileServerEP, this.TFileInfo.fullName);
            // Sender and receiver are set again here as well, so a client attached earlier gets
            // them too.
            tcpOfflineFileClient.from = _from;
            tcpOfflineFileClient.to = _to;
            // Start runs before OnOfflineFile, and the offline-send link is hidden between the two
            // calls.
            tcpOfflineFileClient.Start();
            this.lblOfflineSend.Visible = false;
            tcpOfflineFileClient.OnOfflineFile();
        }

        private void p_OfflineFile(object sender, fileTransmitEvnetArgs e)
        {
            if (OfflineFile != null)
            {
                // Re-raises with this control as sender, dropping the client's event arguments.
                OfflineFile(this);
            }
        }
        #endregion
        #endregion
        #endregion

    }

}
