#define ShowHelpFirstBoot
using System;
using System.Windows.Forms;
using System.Threading;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using galvadex.Client.COMAddin.OL.Dialogs;
using torvelia.Client.ToolbarUi.Resources;
using NLog;

namespace galvadex.Client.Dialogs
{
    public class frmFirstAction : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.WebBrowser wbrActions;
        private System.Windows.Forms.CheckBox chkDisableFirstActions;

        public frmFirstAction()
        {
            InitializeComponent();
            action = EFirstActionTutorial.fatNone;
        }

        public EFirstActionTutorial action { get; set; }
        private static readonly Mutex formLock = new Mutex();
        static private NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private static void ShowForm(object oArgs)
        {
            if (formLock.WaitOne(0) == false) { return; }

            try
            {
                using (var frm = new frmFirstAction())
                {
                    frm.SetOwnerToMainWindow();
                    frm.StartPosition = FormStartPosition.CenterParent;
                    if (frm.Configure((EFirstActionTutorial)oArgs))
                    {
                        frm.ShowDialog(System.Diagnostics.Process
                        .GetCurrentProcess().MainWindowHandle.ToIWin32Window());
                    }
                }
            }
            finally
            {
                formLock.ReleaseMutex();
            }
        }

        public static void ShowFirstAction(EFirstActionTutorial eAction)
        {
            //using STA thread to create the Form instead of locking the Outlook UI thread
            var thread = new Thread(ShowForm)
            {
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(eAction);
        }

        private bool Configure(EFirstActionTutorial eAction)
        {
            logger.Info(string.Format("FirstAction.Configure :: Action: {0}", eAction));
            this.action = eAction;
            bool bShow = true;

            if (eAction == EFirstActionTutorial.fatWelcome) { this.SafeUpdateControls("?page_id=139", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.Welcome]); }
            else if (eAction == EFirstActionTutorial.fatOpenE2m) { this.SafeUpdateControls("?page_id=236", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.SecureMessage]); }
            else if (eAction == EFirstActionTutorial.fatReplyE2m) { this.SafeUpdateControls("?page_id=155", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.SecureMessageReplyForward]); }
            else if (eAction == EFirstActionTutorial.fatNewE2m) { this.SafeUpdateControls("?page_id=162", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.NewSecureMessage]); }
            else if (eAction == EFirstActionTutorial.fatReplyE1m) { this.SafeUpdateControls("?page_id=165", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.BasicEmailReply]); }
            else if (eAction == EFirstActionTutorial.fatNewE1m) { this.SafeUpdateControls("?page_id=167", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.BasicEmail]); }
            else if (eAction == EFirstActionTutorial.fatFirstVideoCreate) { this.SafeUpdateControls("?page_id=169", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.SecureVideoMessage]); }
            else if (eAction == EFirstActionTutorial.fatFirstVideoView) { this.SafeUpdateControls("?page_id=169", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.SecureVideoMessage]); }
            else if (eAction == EFirstActionTutorial.fatRecallMessage) { this.SafeUpdateControls("?page_id=171", SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.SecureMessageRecalled]); }
            else { bShow = false; }

            return bShow;
        }

        private void SafeUpdateControls(string sUrl, string sTitle)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)delegate
                {
                    SafeUpdateControls(sUrl, sTitle);
                });
                return;
            }
            sUrl = "http://help.vendor.example/" + sUrl;
            wbrActions.Navigate(sUrl);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {

            if (chkDisableFirstActions.Checked)
            {
                // Update user preference to stop showing these hints
                COMAddin.OL.AddinModule.Preferences.HideDidYouKnowTooltips = true;
                COMAddin.OL.AddinModule.Preferences.Save();
            }
        }

        private void frmFirstAction_FormClosed(object sender, FormClosedEventArgs e)
        {
#if ShowHelpFirstBoot
            if (this.action == EFirstActionTutorial.fatWelcome) { CConfig.ResetNewInstallFlag(); }
#endif
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFirstAction));
            this.btnOK = new System.Windows.Forms.Button();
            this.wbrActions = new System.Windows.Forms.WebBrowser();
            this.chkDisableFirstActions = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.BackColor = System.Drawing.Color.CornflowerBlue;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Location = new System.Drawing.Point(721, 543);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(51, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // wbrActions
            // 
            this.wbrActions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wbrActions.Location = new System.Drawing.Point(0, 1);
            this.wbrActions.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbrActions.Name = "wbrActions";
            this.wbrActions.Size = new System.Drawing.Size(792, 534);
            this.wbrActions.TabIndex = 2;
            this.wbrActions.Url = new System.Uri("http://docs.vendor.example/first_actions/01_first_galvadex_selected.html", System.UriKind.Absolute);
            // 
            // chkDisableFirstActions
            // 
            this.chkDisableFirstActions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkDisableFirstActions.AutoSize = true;
            this.chkDisableFirstActions.Location = new System.Drawing.Point(11, 548);
            this.chkDisableFirstActions.Name = "chkDisableFirstActions";
            this.chkDisableFirstActions.Size = new System.Drawing.Size(271, 18);
            this.chkDisableFirstActions.TabIndex = 3;
            this.chkDisableFirstActions.Text = SecMsgResources.Instance[SecMsgAddinResourceKey.FirstAction.DisableLink];
            this.chkDisableFirstActions.UseVisualStyleBackColor = true;
            // 
            // frmFirstAction
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(792, 576);
            this.Controls.Add(this.chkDisableFirstActions);
            this.Controls.Add(this.wbrActions);
            this.Controls.Add(this.btnOK);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFirstAction";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Secure Messaging";
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmFirstAction_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
