namespace IMLibrary4.Controls
{
    partial class FileTransmit
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblOfflineSend = new System.Windows.Forms.LinkLabel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblName = new System.Windows.Forms.Label();
            this.lblStatue = new System.Windows.Forms.Label();
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.lblState = new System.Windows.Forms.Label();
            this.pgbTransmit = new System.Windows.Forms.ProgressBar();
            this.lblSize = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.lblChangedName = new System.Windows.Forms.LinkLabel();
            this.lblDown = new System.Windows.Forms.LinkLabel();
            this.lblReceive = new System.Windows.Forms.LinkLabel();
            this.lblOpenFile = new System.Windows.Forms.LinkLabel();
            this.lblCancel = new System.Windows.Forms.LinkLabel();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(4, 86);
            this.panel1.TabIndex = 9;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(210, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(6, 86);
            this.panel2.TabIndex = 10;
            // 
            // lblOfflineSend
            // 
            this.lblOfflineSend.AutoSize = true;
            this.lblOfflineSend.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.lblOfflineSend.Location = new System.Drawing.Point(3, 4);
            this.lblOfflineSend.Name = "lblOfflineSend";
            this.lblOfflineSend.Size = new System.Drawing.Size(77, 12);
            this.lblOfflineSend.TabIndex = 7;
            this.lblOfflineSend.TabStop = true;
            this.lblOfflineSend.Text = "发送离线文件";
            this.lblOfflineSend.Visible = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lblName);
            this.panel3.Controls.Add(this.lblStatue);
            this.panel3.Controls.Add(this.picIcon);
            this.panel3.Controls.Add(this.lblState);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(4, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(206, 42);
            this.panel3.TabIndex = 14;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(40, 23);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(47, 12);
            this.lblName.TabIndex = 11;
            this.lblName.Text = "";
            // 
            // lblStatue
            // 
            this.lblStatue.AutoSize = true;
            this.lblStatue.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.lblStatue.Location = new System.Drawing.Point(40, 7);
            this.lblStatue.Name = "lblStatue";
            this.lblStatue.Size = new System.Drawing.Size(89, 12);
            this.lblStatue.TabIndex = 10;
            this.lblStatue.Text = "";
            // 
            // picIcon
            // 
            this.picIcon.BackColor = System.Drawing.Color.Transparent;
            this.picIcon.Location = new System.Drawing.Point(2, 2);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(32, 38);
            this.picIcon.TabIndex = 9;
            this.picIcon.TabStop = false;
            // 
            // lblState
            // 
            this.lblState.AutoSize = true;
            this.lblState.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblState.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.lblState.Location = new System.Drawing.Point(206, 0);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(0, 12);
            this.lblState.TabIndex = 8;
            // 
            // pgbTransmit
            // 
            this.pgbTransmit.Dock = System.Windows.Forms.DockStyle.Top;
            this.pgbTransmit.Location = new System.Drawing.Point(4, 42);
            this.pgbTransmit.Name = "pgbTransmit";
            this.pgbTransmit.Size = new System.Drawing.Size(206, 12);
            this.pgbTransmit.TabIndex = 15;
            // 
            // lblSize
            // 
            this.lblSize.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblSize.Location = new System.Drawing.Point(4, 54);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(206, 12);
            this.lblSize.TabIndex = 16;
            this.lblSize.Text = "";
            this.lblSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.lblChangedName);
            this.panel4.Controls.Add(this.lblOfflineSend);
            this.panel4.Controls.Add(this.lblDown);
            this.panel4.Controls.Add(this.lblReceive);
            this.panel4.Controls.Add(this.lblOpenFile);
            this.panel4.Controls.Add(this.lblCancel);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel4.Location = new System.Drawing.Point(6, 66);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(204, 20);
            this.panel4.TabIndex = 17;
            // 
            // lblChangedName
            // 
            this.lblChangedName.AutoSize = true;
            this.lblChangedName.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.lblChangedName.Location = new System.Drawing.Point(3, 4);
            this.lblChangedName.Name = "lblChangedName";
            this.lblChangedName.Size = new System.Drawing.Size(53, 12);
            this.lblChangedName.TabIndex = 8;
            this.lblChangedName.TabStop = true;
            this.lblChangedName.Text = "下次接收";
            this.lblChangedName.Visible = false;
            // 
            // lblDown
            // 
            this.lblDown.AutoSize = true;
            this.lblDown.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.lblDown.Location = new System.Drawing.Point(88, 4);
            this.lblDown.Name = "lblDown";
            this.lblDown.Size = new System.Drawing.Size(29, 12);
            this.lblDown.TabIndex = 5;
            this.lblDown.TabStop = true;
            this.lblDown.Text = "接收";
            // 
            // lblReceive
            // 
            this.lblReceive.AutoSize = true;
            this.lblReceive.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.lblReceive.Location = new System.Drawing.Point(89, 4);
            this.lblReceive.Name = "lblReceive";
            this.lblReceive.Size = new System.Drawing.Size(29, 12);
            this.lblReceive.TabIndex = 6;
            this.lblReceive.TabStop = true;
            this.lblReceive.Text = "续传";
            this.lblReceive.Visible = false;
            // 
            // lblOpenFile
            // 
            this.lblOpenFile.AutoSize = true;
            this.lblOpenFile.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.lblOpenFile.Location = new System.Drawing.Point(125, 4);
            this.lblOpenFile.Name = "lblOpenFile";
            this.lblOpenFile.Size = new System.Drawing.Size(41, 12);
            this.lblOpenFile.TabIndex = 4;
            this.lblOpenFile.TabStop = true;
            this.lblOpenFile.Text = "另存为";
            // 
            // lblCancel
            // 
            this.lblCancel.AutoSize = true;
            this.lblCancel.LinkColor = System.Drawing.Color.FromArgb(128, 128, 255);
            this.lblCancel.Location = new System.Drawing.Point(172, 4);
            this.lblCancel.Name = "lblCancel";
            this.lblCancel.Size = new System.Drawing.Size(29, 12);
            this.lblCancel.TabIndex = 3;
            this.lblCancel.TabStop = true;
            this.lblCancel.Text = "取消";
            // 
            // FileTransmit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FloralWhite;
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.pgbTransmit);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "FileTransmit";
            this.Size = new System.Drawing.Size(216, 86);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.LinkLabel lblOfflineSend;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblStatue;
        private System.Windows.Forms.PictureBox picIcon;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.ProgressBar pgbTransmit;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.LinkLabel lblDown;
        private System.Windows.Forms.LinkLabel lblReceive;
        private System.Windows.Forms.LinkLabel lblOpenFile;
        private System.Windows.Forms.LinkLabel lblCancel;
        private System.Windows.Forms.LinkLabel lblChangedName;
    }
}
