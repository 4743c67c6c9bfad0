using System.Windows.Forms;
using AddinExpress.OL;

namespace galvadex.Client.COMAddin.OL
{
    public partial class olfrmExplorerDS
    {
        /// <summary>
        /// Creates the arrows and the selection timer and wires the form's events. The timer
        /// starts enabled, so the selection present when the pane is made is shown after 90 ms; its
        /// handler stops it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            imlArrows = new ImageList(components);
            picCollapse = new PictureBox();
            picExpandEnabled = new PictureBox();
            picExpandDisabled = new PictureBox();
            tmrSelection = new System.Windows.Forms.Timer(components);
            ((System.ComponentModel.ISupportInitialize)picCollapse).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picExpandEnabled).BeginInit();
            ((System.ComponentModel.ISupportInitialize)picExpandDisabled).BeginInit();
            SuspendLayout();
            // 
            // imlArrows
            // 
            imlArrows.ColorDepth = ColorDepth.Depth32Bit;
            imlArrows.ImageSize = new System.Drawing.Size(16, 16);
            imlArrows.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // picCollapse
            // 
            picCollapse.BackColor = System.Drawing.Color.Transparent;
            picCollapse.Cursor = Cursors.Hand;
            picCollapse.Location = new System.Drawing.Point(2, 6);
            picCollapse.Name = "picCollapse";
            picCollapse.Size = new System.Drawing.Size(25, 25);
            picCollapse.TabIndex = 3;
            picCollapse.TabStop = false;
            picCollapse.Visible = false;
            picCollapse.Click += new System.EventHandler(picCollapse_Click);
            // 
            // picExpandEnabled
            // 
            picExpandEnabled.BackColor = System.Drawing.Color.FromArgb(4, 66, 128);
            picExpandEnabled.Cursor = Cursors.Hand;
            picExpandEnabled.Dock = DockStyle.Left;
            picExpandEnabled.Location = new System.Drawing.Point(0, 0);
            picExpandEnabled.Name = "picExpandEnabled";
            picExpandEnabled.Size = new System.Drawing.Size(24, 300);
            picExpandEnabled.TabIndex = 2;
            picExpandEnabled.TabStop = false;
            picExpandEnabled.Visible = false;
            picExpandEnabled.Click += new System.EventHandler(picExpand_Click);
            picExpandEnabled.MouseEnter += new System.EventHandler(picExpand_MouseEnter);
            picExpandEnabled.MouseLeave += new System.EventHandler(picExpand_MouseLeave);
            // 
            // picExpandDisabled
            // 
            picExpandDisabled.BackColor = System.Drawing.Color.LightSlateGray;
            picExpandDisabled.Cursor = Cursors.Default;
            picExpandDisabled.Dock = DockStyle.Left;
            picExpandDisabled.Location = new System.Drawing.Point(24, 0);
            picExpandDisabled.Margin = new Padding(0);
            picExpandDisabled.Name = "picExpandDisabled";
            picExpandDisabled.Size = new System.Drawing.Size(24, 300);
            picExpandDisabled.TabIndex = 4;
            picExpandDisabled.TabStop = false;
            picExpandDisabled.Visible = false;
            // 
            // tmrSelection
            // 
            tmrSelection.Interval = 90;
            tmrSelection.Enabled = true;
            tmrSelection.Tick += new System.EventHandler(tmrSelection_Tick);
            // 
            // olfrmExplorerDS
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(253, 300);
            Controls.Add(picExpandDisabled);
            Controls.Add(picCollapse);
            Controls.Add(picExpandEnabled);
            Location = new System.Drawing.Point(0, 0);
            Name = "olfrmExplorerDS";
            ShowIcon = false;
            StartPosition = FormStartPosition.Manual;
            Text = "olfrmPelleMex";
            ADXBeforeFormShow += new ADXOlForm.BeforeFormShow_EventHandler(olfrmExplorerDS_ADXBeforeFormShow);
            ADXAfterFormShow += new ADXOlForm.AfterFormShow_EventHandler(olfrmExplorerDS_ADXAfterFormShow);
            ADXAfterFormHide += new ADXOlForm.ADXAfterFormHideEventHandler(olfrmExplorerDS_ADXAfterFormHide);
            ADXFolderSwitch += new ADXOlForm.ADXFolderSwitchEventHandler(OlfrmExplorerDS_ADXFolderSwitch);
            ADXPostMessageReceived += new ADXOlForm.ADXPostMessageReceivedEventHandler(olfrmExplorerDS_ADXPostMessageReceived);
            ADXBeforeInspectorSubpaneClose += new ADXOlForm.BeforeInspectorSubpaneClose_EventHandler(olfrmExplorerDS_ADXBeforeInspectorSubpaneClose);
            Activated += new System.EventHandler(olfrmExplorerDS_Activated);
            ResizeEnd += new System.EventHandler(olfrmExplorerDS_ResizeEnd);
            ClientSizeChanged += new System.EventHandler(olfrmExplorerDS_ClientSizeChanged);
            ((System.ComponentModel.ISupportInitialize)picCollapse).EndInit();
            ((System.ComponentModel.ISupportInitialize)picExpandEnabled).EndInit();
            ((System.ComponentModel.ISupportInitialize)picExpandDisabled).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
