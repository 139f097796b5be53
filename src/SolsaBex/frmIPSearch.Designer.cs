namespace SolsaBex
{
    partial class frmIPSearch
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmdUpdateIPInfo = new System.Windows.Forms.Button();
            this.txtSubnetMask = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.txtNetworkAddress = new System.Windows.Forms.TextBox();
            this.txtLocalIPAddrs = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.txtWebIOIPList = new System.Windows.Forms.TextBox();
            this.txtIPSearch = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.listLocalIPAddrs = new System.Windows.Forms.ListBox();
            this.cmdNetFind = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.txtURL = new System.Windows.Forms.TextBox();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.txtWebIOversion = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cmdUpdateIPInfo
            // 
            this.cmdUpdateIPInfo.Location = new System.Drawing.Point(469, 104);
            this.cmdUpdateIPInfo.Name = "cmdUpdateIPInfo";
            this.cmdUpdateIPInfo.Size = new System.Drawing.Size(64, 31);
            this.cmdUpdateIPInfo.TabIndex = 45;
            this.cmdUpdateIPInfo.Text = "IP Info";
            this.cmdUpdateIPInfo.UseVisualStyleBackColor = true;
            this.cmdUpdateIPInfo.Click += new System.EventHandler(this.cmdUpdateIPInfo_Click);
            // 
            // txtSubnetMask
            // 
            this.txtSubnetMask.Location = new System.Drawing.Point(291, 147);
            this.txtSubnetMask.Name = "txtSubnetMask";
            this.txtSubnetMask.Size = new System.Drawing.Size(118, 20);
            this.txtSubnetMask.TabIndex = 44;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(295, 128);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(98, 13);
            this.label19.TabIndex = 43;
            this.label19.Text = "Your Subnet Mask:";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(291, 89);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(116, 13);
            this.label18.TabIndex = 42;
            this.label18.Text = "Your Network Address:";
            // 
            // txtNetworkAddress
            // 
            this.txtNetworkAddress.Location = new System.Drawing.Point(288, 104);
            this.txtNetworkAddress.Name = "txtNetworkAddress";
            this.txtNetworkAddress.Size = new System.Drawing.Size(123, 20);
            this.txtNetworkAddress.TabIndex = 41;
            // 
            // txtLocalIPAddrs
            // 
            this.txtLocalIPAddrs.Location = new System.Drawing.Point(291, 44);
            this.txtLocalIPAddrs.Multiline = true;
            this.txtLocalIPAddrs.Name = "txtLocalIPAddrs";
            this.txtLocalIPAddrs.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLocalIPAddrs.Size = new System.Drawing.Size(159, 42);
            this.txtLocalIPAddrs.TabIndex = 40;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(289, 23);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(137, 13);
            this.label17.TabIndex = 39;
            this.label17.Text = "Your Local (PC) IP address:";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(283, 221);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(89, 13);
            this.label16.TabIndex = 38;
            this.label16.Text = "WebIO Found at:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(284, 179);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(176, 13);
            this.label15.TabIndex = 37;
            this.label15.Text = "Searching for WebIO at IP Address:";
            // 
            // txtWebIOIPList
            // 
            this.txtWebIOIPList.Location = new System.Drawing.Point(287, 237);
            this.txtWebIOIPList.Multiline = true;
            this.txtWebIOIPList.Name = "txtWebIOIPList";
            this.txtWebIOIPList.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtWebIOIPList.Size = new System.Drawing.Size(161, 68);
            this.txtWebIOIPList.TabIndex = 36;
            // 
            // txtIPSearch
            // 
            this.txtIPSearch.Location = new System.Drawing.Point(287, 196);
            this.txtIPSearch.Name = "txtIPSearch";
            this.txtIPSearch.Size = new System.Drawing.Size(135, 20);
            this.txtIPSearch.TabIndex = 35;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(286, 311);
            this.progressBar1.Maximum = 255;
            this.progressBar1.Minimum = 1;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(162, 15);
            this.progressBar1.TabIndex = 34;
            this.progressBar1.Value = 1;
            // 
            // listLocalIPAddrs
            // 
            this.listLocalIPAddrs.FormattingEnabled = true;
            this.listLocalIPAddrs.Location = new System.Drawing.Point(46, 191);
            this.listLocalIPAddrs.Name = "listLocalIPAddrs";
            this.listLocalIPAddrs.Size = new System.Drawing.Size(179, 43);
            this.listLocalIPAddrs.TabIndex = 49;
            // 
            // cmdNetFind
            // 
            this.cmdNetFind.Location = new System.Drawing.Point(102, 160);
            this.cmdNetFind.Name = "cmdNetFind";
            this.cmdNetFind.Size = new System.Drawing.Size(123, 25);
            this.cmdNetFind.TabIndex = 48;
            this.cmdNetFind.Text = "Advanced Find  >>";
            this.cmdNetFind.UseVisualStyleBackColor = true;
            this.cmdNetFind.Click += new System.EventHandler(this.cmdNetFind_Click);
            // 
            // button1
            // 
            this.button1.Enabled = false;
            this.button1.Location = new System.Drawing.Point(172, 281);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(53, 26);
            this.button1.TabIndex = 47;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // txtURL
            // 
            this.txtURL.Location = new System.Drawing.Point(55, 285);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new System.Drawing.Size(111, 20);
            this.txtURL.TabIndex = 46;
            this.txtURL.Text = "http://192.168.1.88";
            this.txtURL.Visible = false;
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(132, 51);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(106, 20);
            this.txtIP.TabIndex = 53;
            this.txtIP.Text = "192.168.1.88";
            // 
            // txtWebIOversion
            // 
            this.txtWebIOversion.Location = new System.Drawing.Point(125, 82);
            this.txtWebIOversion.Name = "txtWebIOversion";
            this.txtWebIOversion.Size = new System.Drawing.Size(113, 20);
            this.txtWebIOversion.TabIndex = 52;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(41, 84);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 51;
            this.label3.Text = "WebIO Version:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 13);
            this.label1.TabIndex = 50;
            this.label1.Text = "WebIO IP Address:";
            // 
            // frmIPSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(595, 348);
            this.Controls.Add(this.txtIP);
            this.Controls.Add(this.txtWebIOversion);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listLocalIPAddrs);
            this.Controls.Add(this.cmdNetFind);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtURL);
            this.Controls.Add(this.cmdUpdateIPInfo);
            this.Controls.Add(this.txtSubnetMask);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.txtNetworkAddress);
            this.Controls.Add(this.txtLocalIPAddrs);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.txtWebIOIPList);
            this.Controls.Add(this.txtIPSearch);
            this.Controls.Add(this.progressBar1);
            this.Name = "frmIPSearch";
            this.Text = "frmIPSearch";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button cmdUpdateIPInfo;
        private System.Windows.Forms.TextBox txtSubnetMask;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txtNetworkAddress;
        private System.Windows.Forms.TextBox txtLocalIPAddrs;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox txtWebIOIPList;
        private System.Windows.Forms.TextBox txtIPSearch;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.ListBox listLocalIPAddrs;
        private System.Windows.Forms.Button cmdNetFind;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox txtURL;
        private System.Windows.Forms.TextBox txtIP;
        private System.Windows.Forms.TextBox txtWebIOversion;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
    }
}
