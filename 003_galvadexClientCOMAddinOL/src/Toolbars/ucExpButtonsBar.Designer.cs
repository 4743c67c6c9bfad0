namespace galvadex.Client.COMAddin.OL.Toolbars
{
    partial class ucExpButtonsBar
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucExpButtonsBar));
            this.btnHelp = new DevComponents.DotNetBar.ButtonX();
            this.btnHelpItem1 = new DevComponents.DotNetBar.ButtonItem();
            this.btnHelpItem2 = new DevComponents.DotNetBar.ButtonItem();
            this.btnHelpItem3 = new DevComponents.DotNetBar.ButtonItem();
            this.btnHelpItem4 = new DevComponents.DotNetBar.ButtonItem();
            this.btnHelpItem5 = new DevComponents.DotNetBar.ButtonItem();
            this.btnRepOnline = new DevComponents.DotNetBar.ButtonItem();
            this.btnCustomerFeedback = new DevComponents.DotNetBar.ButtonItem();
            this.btnPolicies = new DevComponents.DotNetBar.ButtonItem();
            this.btnTests = new DevComponents.DotNetBar.ButtonItem();
            this.btnTest_MAPISMTPConversion = new DevComponents.DotNetBar.ButtonItem();
            this.btnAbout = new DevComponents.DotNetBar.ButtonItem();
            this.lblContactAdminComment = new DevComponents.DotNetBar.LabelItem();
            this.btnTools = new DevComponents.DotNetBar.ButtonX();
            this.btnCheckForUpdates = new DevComponents.DotNetBar.ButtonItem();
            this.btnReportBug = new DevComponents.DotNetBar.ButtonItem();
            this.btnPreferences = new DevComponents.DotNetBar.ButtonItem();
            this.btnAccounts = new DevComponents.DotNetBar.ButtonItem();
            this.btnNewGalvadex = new DevComponents.DotNetBar.ButtonX();
            this.lblNewEmail2Comment = new DevComponents.DotNetBar.LabelItem();
            this.buttonItem14 = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem15 = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem17 = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem18 = new DevComponents.DotNetBar.ButtonItem();
            this.btnWCI = new DevComponents.DotNetBar.ButtonX();
            this.lblWCIComment = new DevComponents.DotNetBar.LabelItem();
            this.nfyTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.tmrNotifications = new System.Windows.Forms.Timer(this.components);
            this.btnInvite = new DevComponents.DotNetBar.ButtonX();
            this.lblLoading = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnHelp
            // 
            this.btnHelp.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnHelp.AutoExpandOnClick = true;
            this.btnHelp.BackColor = System.Drawing.Color.Transparent;
            this.btnHelp.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnHelp.FocusCuesEnabled = false;
            this.btnHelp.Location = new System.Drawing.Point(298, 0);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.ShowSubItems = false;
            this.btnHelp.Size = new System.Drawing.Size(36, 24);
            this.btnHelp.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.btnHelpItem1,
            this.btnHelpItem2,
            this.btnHelpItem3,
            this.btnHelpItem4,
            this.btnHelpItem5,
            this.btnRepOnline,
            this.btnCustomerFeedback,
            this.btnPolicies,
            this.btnTests,
            this.btnAbout});
            this.btnHelp.TabIndex = 1;
            this.btnHelp.Text = "Help";
            this.btnHelp.Tooltip = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.HelpTooltip];
            this.btnHelp.MouseHover += new System.EventHandler(this.btnMain_MouseHover);
            // 
            // btnHelpItem1
            // 
            this.btnHelpItem1.CommandParameter = "helpItem1";
            this.btnHelpItem1.Name = "btnHelpItem1";
            this.btnHelpItem1.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.Ribbon.OnlineHelp];
            this.btnHelpItem1.Click += new System.EventHandler(this.btnPackageFeatureLink_Click);
            // 
            // btnHelpItem2
            // 
            this.btnHelpItem2.CommandParameter = "helpItem2";
            this.btnHelpItem2.Name = "btnHelpItem2";
            this.btnHelpItem2.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.WhatsNew];
            this.btnHelpItem2.Click += new System.EventHandler(this.btnPackageFeatureLink_Click);
            // 
            // btnHelpItem3
            // 
            this.btnHelpItem3.CommandParameter = "helpItem3";
            this.btnHelpItem3.Name = "btnHelpItem3";
            this.btnHelpItem3.Text = "Help Item 3";
            this.btnHelpItem3.Visible = false;
            this.btnHelpItem3.Click += new System.EventHandler(this.btnPackageFeatureLink_Click);
            // 
            // btnHelpItem4
            // 
            this.btnHelpItem4.CommandParameter = "helpItem4";
            this.btnHelpItem4.Name = "btnHelpItem4";
            this.btnHelpItem4.Text = "Help Item 4";
            this.btnHelpItem4.Visible = false;
            this.btnHelpItem4.Click += new System.EventHandler(this.btnPackageFeatureLink_Click);
            // 
            // btnHelpItem5
            // 
            this.btnHelpItem5.CommandParameter = "helpItem5";
            this.btnHelpItem5.Name = "btnHelpItem5";
            this.btnHelpItem5.Text = "Help Item 5";
            this.btnHelpItem5.Visible = false;
            this.btnHelpItem5.Click += new System.EventHandler(this.btnPackageFeatureLink_Click);
            // 
            // btnRepOnline
            // 
            this.btnRepOnline.Name = "btnRepOnline";
            this.btnRepOnline.Text = "Chat && PortalUser Support";
            this.btnRepOnline.Click += new System.EventHandler(this.btnRepOnline_Click);
            // 
            // btnCustomerFeedback
            // 
            this.btnCustomerFeedback.BeginGroup = true;
            this.btnCustomerFeedback.Name = "btnCustomerFeedback";
            this.btnCustomerFeedback.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.CustomerFeedback];
            this.btnCustomerFeedback.Click += new System.EventHandler(this.btnCustomerFeedback_Click);
            // 
            // btnPolicies
            // 
            this.btnPolicies.BeginGroup = true;
            this.btnPolicies.CommandParameter = "helpItem7Policies";
            this.btnPolicies.Name = "btnPolicies";
            this.btnPolicies.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.Policies];
            this.btnPolicies.Click += new System.EventHandler(this.btnPackageFeatureLink_Click);
            // 
            // btnTests
            // 
            this.btnTests.Name = "btnTests";
            this.btnTests.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.btnTest_MAPISMTPConversion});
            this.btnTests.Text = "Tests";
            this.btnTests.Visible = false;
            // 
            // btnTest_MAPISMTPConversion
            // 
            this.btnTest_MAPISMTPConversion.Name = "btnTest_MAPISMTPConversion";
            this.btnTest_MAPISMTPConversion.Text = "MAPI STMP Conversion";
            this.btnTest_MAPISMTPConversion.Click += new System.EventHandler(this.btnTest_Tests);
            // 
            // btnAbout
            // 
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.About];
            this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
            // 
            // lblContactAdminComment
            // 
            this.lblContactAdminComment.Name = "lblContactAdminComment";
            this.lblContactAdminComment.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.WCIComment];
            this.lblContactAdminComment.MarkupLinkClick += new DevComponents.DotNetBar.MarkupLinkClickEventHandler(this.lblComment_MarkupLinkClick);
            // 
            // btnTools
            // 
            this.btnTools.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnTools.AutoExpandOnClick = true;
            this.btnTools.BackColor = System.Drawing.Color.Transparent;
            this.btnTools.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnTools.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnTools.FocusCuesEnabled = false;
            this.btnTools.Location = new System.Drawing.Point(212, 0);
            this.btnTools.Name = "btnTools";
            this.btnTools.ShowSubItems = false;
            this.btnTools.Size = new System.Drawing.Size(41, 24);
            this.btnTools.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.btnCheckForUpdates,
            this.btnReportBug,
            this.btnPreferences,
            this.btnAccounts});
            this.btnTools.TabIndex = 1;
            this.btnTools.Text = "Tools";
            this.btnTools.Tooltip = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.ToolsTooltip];
            this.btnTools.MouseHover += new System.EventHandler(this.btnMain_MouseHover);
            // 
            // btnCheckForUpdates
            // 
            this.btnCheckForUpdates.Name = "btnCheckForUpdates";
            this.btnCheckForUpdates.Text = "Check for Updates";
            this.btnCheckForUpdates.Click += new System.EventHandler(this.btnCheckForUpdates_Click);
            // 
            // btnReportBug
            // 
            this.btnReportBug.BeginGroup = true;
            this.btnReportBug.Name = "btnReportBug";
            this.btnReportBug.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.ReportError];
            this.btnReportBug.Click += new System.EventHandler(this.btnReportBug_Click);
            // 
            // btnPreferences
            // 
            this.btnPreferences.Name = "btnPreferences";
            this.btnPreferences.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.Preferences];
            this.btnPreferences.Click += new System.EventHandler(this.btnPreferences_Click);
            // 
            // btnAccounts
            // 
            this.btnAccounts.Description = "List of Secure Accounts";
            this.btnAccounts.Name = "btnAccounts";
            this.btnAccounts.Text = "Secure Accounts";
            this.btnAccounts.Click += new System.EventHandler(this.btnAccounts_Click);
            // 
            // btnNewGalvadex
            // 
            this.btnNewGalvadex.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnNewGalvadex.BackColor = System.Drawing.Color.Transparent;
            this.btnNewGalvadex.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnNewGalvadex.FocusCuesEnabled = false;
            this.btnNewGalvadex.Image = global::galvadex.Client.COMAddin.OL.Properties.Resources.penIcon16x;
            this.btnNewGalvadex.Location = new System.Drawing.Point(0, 0);
            this.btnNewGalvadex.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.btnNewGalvadex.Name = "btnNewGalvadex";
            this.btnNewGalvadex.Size = new System.Drawing.Size(113, 24);
            this.btnNewGalvadex.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.lblNewEmail2Comment});
            this.btnNewGalvadex.TabIndex = 0;
            this.btnNewGalvadex.Text = "New Secure";
            this.btnNewGalvadex.Tooltip = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.NewE2mTooltip];
            this.btnNewGalvadex.PopupOpen += new System.EventHandler(this.btnNewE2mWCI_PopupOpen);
            this.btnNewGalvadex.Click += new System.EventHandler(this.btnNewGalvadex_Click);
            this.btnNewGalvadex.Paint += new System.Windows.Forms.PaintEventHandler(this.btnNewGalvadex_Paint);
            this.btnNewGalvadex.MouseHover += new System.EventHandler(this.btnMain_MouseHover);
            // 
            // lblNewEmail2Comment
            // 
            this.lblNewEmail2Comment.Name = "lblNewEmail2Comment";
            this.lblNewEmail2Comment.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.PelleMex.NewEmail2CommentLabel];
            this.lblNewEmail2Comment.MarkupLinkClick += new DevComponents.DotNetBar.MarkupLinkClickEventHandler(this.lblComment_MarkupLinkClick);
            // 
            // buttonItem14
            // 
            this.buttonItem14.Name = "buttonItem14";
            this.buttonItem14.Text = "oPEN Network";
            // 
            // buttonItem15
            // 
            this.buttonItem15.Name = "buttonItem15";
            this.buttonItem15.Text = "other PEN";
            // 
            // buttonItem17
            // 
            this.buttonItem17.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem17.Image")));
            this.buttonItem17.Name = "buttonItem17";
            this.buttonItem17.Text = "oPEN Network";
            // 
            // buttonItem18
            // 
            this.buttonItem18.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem18.Image")));
            this.buttonItem18.Name = "buttonItem18";
            this.buttonItem18.Text = "Beta PreProd";
            // 
            // btnWCI
            // 
            this.btnWCI.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnWCI.BackColor = System.Drawing.Color.Transparent;
            this.btnWCI.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnWCI.FocusCuesEnabled = false;
            this.btnWCI.Location = new System.Drawing.Point(114, 0);
            this.btnWCI.Name = "btnWCI";
            this.btnWCI.Size = new System.Drawing.Size(97, 24);
            this.btnWCI.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.lblWCIComment});
            this.btnWCI.TabIndex = 0;
            this.btnWCI.Text = "Secure Webmail";
            this.btnWCI.Tooltip = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.WCITooltip];
            this.btnWCI.PopupOpen += new System.EventHandler(this.btnNewE2mWCI_PopupOpen);
            this.btnWCI.Click += new System.EventHandler(this.btnWCI_Click);
            this.btnWCI.MouseHover += new System.EventHandler(this.btnMain_MouseHover);
            // 
            // lblWCIComment
            // 
            this.lblWCIComment.Name = "lblWCIComment";
            this.lblWCIComment.Text = torvelia.Client.ToolbarUi.Resources.SecMsgResources.Instance[torvelia.Client.ToolbarUi.Resources.SecMsgAddinResourceKey.ButtonText.WCIComment];
            this.lblWCIComment.MarkupLinkClick += new DevComponents.DotNetBar.MarkupLinkClickEventHandler(this.lblComment_MarkupLinkClick);
            // 
            // nfyTrayIcon
            // 
            this.nfyTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("nfyTrayIcon.Icon")));
            this.nfyTrayIcon.Text = "Secure MS Outlook Toolbar";
            // 
            // tmrNotifications
            // 
            this.tmrNotifications.Tick += new System.EventHandler(this.tmrNotifications_Tick);
            // 
            // btnInvite
            // 
            this.btnInvite.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnInvite.BackColor = System.Drawing.Color.Transparent;
            this.btnInvite.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnInvite.FocusCuesEnabled = false;
            this.btnInvite.Location = new System.Drawing.Point(255, 0);
            this.btnInvite.Name = "btnInvite";
            this.btnInvite.ShowSubItems = false;
            this.btnInvite.Size = new System.Drawing.Size(41, 24);
            this.btnInvite.TabIndex = 3;
            this.btnInvite.Text = "Invite";
            this.btnInvite.Tooltip = "Invite New Users";
            this.btnInvite.Click += new System.EventHandler(this.btnInvite_Click);
            // 
            // lblLoading
            // 
            this.lblLoading.AutoSize = true;
            this.lblLoading.BackColor = System.Drawing.Color.Transparent;
            this.lblLoading.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoading.ForeColor = System.Drawing.Color.White;
            this.lblLoading.Location = new System.Drawing.Point(5, 4);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new System.Drawing.Size(72, 15);
            this.lblLoading.TabIndex = 5;
            this.lblLoading.Text = "initializing...";
            // 
            // ucExpButtonsBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightGray;
            this.Controls.Add(this.lblLoading);
            this.Controls.Add(this.btnInvite);
            this.Controls.Add(this.btnTools);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnWCI);
            this.Controls.Add(this.btnNewGalvadex);
            this.Margin = new System.Windows.Forms.Padding(1);
            this.Name = "ucExpButtonsBar";
            this.Size = new System.Drawing.Size(353, 24);
            this.Load += new System.EventHandler(this.ucExpButtonsBar_Load);
            this.StyleChanged += new System.EventHandler(this.ucExpButtonsBar_StyleChanged);
            this.SystemColorsChanged += new System.EventHandler(this.ucExpButtonsBar_SystemColorsChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevComponents.DotNetBar.ButtonX btnHelp;
        private DevComponents.DotNetBar.ButtonItem btnHelpItem1;
        private DevComponents.DotNetBar.ButtonItem btnHelpItem2;
        private DevComponents.DotNetBar.ButtonX btnTools;
        private DevComponents.DotNetBar.ButtonItem btnCheckForUpdates;
        private DevComponents.DotNetBar.ButtonItem btnReportBug;
        private DevComponents.DotNetBar.ButtonX btnNewGalvadex;
        private DevComponents.DotNetBar.ButtonItem buttonItem14;
        private DevComponents.DotNetBar.ButtonItem buttonItem15;
        private DevComponents.DotNetBar.ButtonItem buttonItem17;
        private DevComponents.DotNetBar.ButtonItem buttonItem18;
        private DevComponents.DotNetBar.ButtonX btnWCI;
        private DevComponents.DotNetBar.LabelItem lblWCIComment;
        private DevComponents.DotNetBar.LabelItem lblNewEmail2Comment;
        private DevComponents.DotNetBar.ButtonItem btnPreferences;
        private DevComponents.DotNetBar.ButtonItem btnCustomerFeedback;
        private DevComponents.DotNetBar.ButtonItem btnPolicies;
        private DevComponents.DotNetBar.ButtonItem btnAbout;
        private DevComponents.DotNetBar.LabelItem lblContactAdminComment;
        private System.Windows.Forms.NotifyIcon nfyTrayIcon;
        private System.Windows.Forms.Timer tmrNotifications;
        private DevComponents.DotNetBar.ButtonX btnInvite;
        private System.Windows.Forms.Label lblLoading;
        private DevComponents.DotNetBar.ButtonItem btnAccounts;
        private DevComponents.DotNetBar.ButtonItem btnRepOnline;
        private DevComponents.DotNetBar.ButtonItem btnTests;
        private DevComponents.DotNetBar.ButtonItem btnTest_MAPISMTPConversion;
        private DevComponents.DotNetBar.ButtonItem btnHelpItem3;
        private DevComponents.DotNetBar.ButtonItem btnHelpItem4;
        private DevComponents.DotNetBar.ButtonItem btnHelpItem5;
    }
}
