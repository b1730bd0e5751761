/*
 * Shows a crash dialog where the user can add a free-text comment and drop attachment files, then
 * either posts the report or skips it, and finally closes the form, kills the process or restarts
 * the app. The constructor fixes the crash type, and UpdateButton rebuilds the button caption and
 * status line from that type and the two check boxes whenever either box changes. Sending runs on
 * a worker thread started by SendReport. Its outcome is posted back through the REST API's
 * synchronization context, to DoClose on success or to OnSendFailed otherwise, which can retry,
 * exit, or re-enable the controls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VallaVio.NanoXml;
using VallaVio.Shared.Rest.Responses;

namespace VallaVio.Shared.Rest.WinForms
{
    internal class CrashReportForm : Forms.BaseForm
    {
        /// <summary>
        /// Supplies the app name for the header and texts, and the restart action that DoClose
        /// calls.
        /// </summary>
        private IAppIdentity identity;
        private readonly CrashReport report;
        /// <summary>
        /// Set once in the constructor; it picks both the captions in UpdateButton and the exit
        /// action in DoClose.
        /// </summary>
        private readonly CrashType crashType;
        /// <summary>
        /// True while tbComment holds the gray placeholder rather than user text.
        /// </summary>
        private bool cueEnabled;
        private const string CUE_TEXT = "Please describe how we can reproduce the problem";

        /// <summary>
        /// Maps file extensions to icon indices in imageList for the attachment list.
        /// </summary>
        private ExplorerIcons icons;

        private IContainer components;
        private Label lblMessage;
        private Label lblSorry;
        private Button btnDone;
        private Label label1;
        private CheckBox cbSendReport;
        private CheckBox cbRestart;
        private Label lblStatus;
        private TabControl tabControl;
        private TabPage tpComment;
        private TextBox tbComment;
        private Label lblComment;
        private TabPage tpAttachment;
        private Button btnRemove;
        private Label lblDragMessage;
        private ListView lvAttachements;
        private Indicator indicator;
        private ImageList imageList;
        private LinkLabel llblViewReport;

        public CrashReportForm(IAppIdentity identity, CrashReport report, CrashType crashType)
        {
            this.identity = identity;
            this.report = report;
            this.crashType = crashType;

            InitializeComponent();
            HeaderText = identity.AppName;

            lblSorry.Text = "Oops! " + identity.AppName + " ran into a problem that it couldn't handle.";
            // CrashReportForm_Load later selects tbComment, so the Enter handler can clear this
            // placeholder as soon as the box gets focus.
            EnableCueText(true);

            icons = new ExplorerIcons(imageList, ExplorerIcons.IconSize.Large);

            // The restart box is shown only for AllowRestart, and UpdateButton and DoClose read
            // its value only in that case.
            cbRestart.Visible = crashType == CrashType.AllowRestart;

            // Both check boxes start checked, so an AllowRestart crash opens with "Send&Restart"
            // and a green status line.
            UpdateButton();
        }

        /// <summary>
        /// Turning the cue on writes CUE_TEXT in gray; turning it off empties the box and restores
        /// the default color so typed text looks normal.
        /// </summary>
        private void EnableCueText(bool enable)
        {
            cueEnabled = enable;

            if (enable)
            {
                tbComment.ForeColor = Color.Gray;
                tbComment.Text = CUE_TEXT;
            }
            else
            {
                tbComment.Clear();
                tbComment.ForeColor = DefaultForeColor;
            }
        }

        /// <summary>
        /// Example: Terminate with Send unchecked gives "Close" and "Application will be
        /// terminated." in dark red. btnDone has UseMnemonic off, so the ampersand in
        /// "Send&amp;Close" is drawn as a literal character.
        /// </summary>
        private void UpdateButton()
        {
            switch (crashType)
            {
                case CrashType.JustReport:
                case CrashType.SilentlyIgnore:
                    btnDone.Text = cbSendReport.Checked ? "Send&Close" : "Close";
                    lblStatus.Text = cbSendReport.Checked ?
                      "Report will be sent before the reporter closes." : "Report will be ignored.";
                  break;

                case CrashType.Terminate:
                    btnDone.Text = cbSendReport.Checked ? "Send&Close" : "Close";
                    lblStatus.Text = cbSendReport.Checked ?
                      "Report will be sent before application will be terminated." : "Application will be terminated.";
                    break;

                case CrashType.AllowRestart:
                    if (cbRestart.Checked)
                    {
                        btnDone.Text = cbSendReport.Checked ? "Send&Restart" : "Restart";
                        lblStatus.Text = cbSendReport.Checked ?
                          "Report will be sent before application will be restarted." : "Application will be restarted.";
                    }
                    else
                    {
                        btnDone.Text = cbSendReport.Checked ? "Send&Close" : "Close";
                        lblStatus.Text = cbSendReport.Checked ?
                          "Report will be sent before application will be terminated." : "Application will be terminated.";
                    }

                    break;
            }

            lblStatus.ForeColor = cbSendReport.Checked ? Color.Green : Color.DarkRed;
        }

        private void tbComment_Leave(object sender, EventArgs e)
        {
            // Only a fully empty box gets the placeholder back; whitespace-only text is kept as
            // the comment.
            if (string.IsNullOrEmpty(tbComment.Text))
            {
                EnableCueText(true);
            }
        }

        private void tbComment_Enter(object sender, EventArgs e)
        {
            // Re-entering the box clears only the placeholder, never text the user already typed.
            if (cueEnabled)
                EnableCueText(false);
        }

        private void cbSendReport_CheckedChanged(object sender, EventArgs e)
        {
            UpdateButton();
        }

        private void cbRestart_CheckedChanged(object sender, EventArgs e)
        {
            UpdateButton();
        }

        // attachments =============================================================================
        private void AttachDirectory(string path)
        {
            // Recurses into subfolders, so every file under a dropped folder is listed on its own,
            // and folders themselves never appear in the list.
            foreach (string file in Directory.GetFileSystemEntries(path))
            {
                if ((File.GetAttributes(file) & FileAttributes.Directory) != 0)
                    AttachDirectory(file);
                else
                    AttachFile(file);
            }
        }

        private void AttachFile(string path)
        {
            // The item shows only the file name; Tag holds the full path, which SendReport reads
            // back for the upload.
            ListViewItem item = new ListViewItem(PathUtils.GetFilename(path));
            item.Tag = path;
            item.ImageIndex = icons.GetIconIndex(Path.GetExtension(path));

            // There is no duplicate check: a file dropped twice is listed and uploaded twice.
            lvAttachements.Items.Add(item);
        }

        private void lvAttachements_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, shown with the Link cursor; any other data shows the
            // no-drop cursor.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Link : DragDropEffects.None;
        }

        private void lvAttachements_DragDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            string[]    paths = (string[])e.Data.GetData(DataFormats.FileDrop);

            foreach (string path in paths)
            {
                // Each dropped path is checked by its attributes: folders expand recursively and
                // plain files are added directly.
                if ((File.GetAttributes(path) & FileAttributes.Directory) != 0)
                    AttachDirectory(path);
                else
                    AttachFile(path);
            }
        }

        private void lvAttachements_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnRemove.Enabled = lvAttachements.SelectedItems.Count > 0;
          }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // The selection is copied first because removing items changes SelectedItems while it
            // is being enumerated.
            var lst = new System.Collections.Generic.List<ListViewItem>();

            foreach (ListViewItem item in lvAttachements.SelectedItems)
            {
                lst.Add(item);
            }

            foreach (ListViewItem item in lst)
            {
                item.Remove();
            }
        }

        // send report =============================================================================
        private void ToggleUI(bool enable)
        {
            // During a send, the tabs, button and both check boxes are locked and the taskbar
            // shows indeterminate progress; llblViewReport stays usable.
            tabControl.Enabled = enable;
            btnDone.Enabled = enable;
            cbRestart.Enabled = cbSendReport.Enabled = enable;

            if (enable)
                this.SetTaskbarProgressState(Win7FormExtension.ThumbnailProgressState.Normal);
            else
                this.SetTaskbarProgressState(Win7FormExtension.ThumbnailProgressState.Indeterminate);
        }

        private void SendReport()
        {
            ToggleUI(false);

            // While the placeholder is showing, report.Comment is left as it was instead of being
            // set to the cue text.
            if (tbComment.Text != CUE_TEXT)
                report.Comment = tbComment.Text;

            lblStatus.ForeColor = SystemColors.WindowText;
            lblStatus.Text = "Sending the report...";
            indicator.IndicatorEnabled = true;

            // The post has a "data" part holding the report XML and a "version" part holding the
            // entry assembly version, then one part per attachment in list order; two attachments
            // become parts file0 and file1.
            HttpPostBuilder builder = new HttpPostBuilder();
            builder.Add(new HttpPostString("data", "application/xml", report.BuildXml(), Encoding.UTF8));
            builder.Add(new HttpPostString("version", "text/plain", Assembly.GetEntryAssembly().GetName().Version.ToString(), Encoding.UTF8));

            int idx = 0;
            foreach (ListViewItem item in lvAttachements.Items)
                builder.Add(new HttpPostFileLink("file" + (idx++), "application/octet-stream", (string)item.Tag, null));

            // The upload runs off the UI thread so the dialog stays responsive; the builder is
            // passed as the thread argument.
            Thread thread = new Thread(SendReportThreadProc);
            thread.Start(builder);
        }

        /// <summary>
        /// Runs on the worker thread, so it touches no controls and hands every outcome to the REST
        /// API's context via Post.
        /// </summary>
        private void SendReportThreadProc(object obj)
        {
            var response = RestApi.Instance.CallMethodPost("report", (HttpPostBuilder) obj);

            switch (response.Status)
            {
                case RestResponseStatus.Ok:
                    RestApi.Instance.Context.Post(DoClose, null);
                    break;

                case RestResponseStatus.NetworkFailure:
                case RestResponseStatus.Forbidden:
                    // Network and forbidden failures show the server's own error text; any other
                    // non-Ok status gets a generic message.
                    RestApi.Instance.Context.Post(OnSendFailed, response.ErrorDescription);
                    break;

                default:
                    RestApi.Instance.Context.Post(OnSendFailed, "Reason unknown. Tray again later.");
                    break;
            }
        }

        /// <summary>
        /// The optional parameter lets this be called directly and also as a posted callback, which
        /// passes null.
        /// </summary>
        private void DoClose(object obj = null)
        {
            switch (crashType)
            {
                case CrashType.JustReport:
                case CrashType.SilentlyIgnore:
                    Close();
                    break;
                case CrashType.Terminate:
                    Process.GetCurrentProcess().Kill();
                    break;
                case CrashType.AllowRestart:
                    if (cbRestart.Checked)
                        identity.RestartApp();
                    else
                        Process.GetCurrentProcess().Kill();
                    break;
            }
        }

        private void OnSendFailed(object message)
        {
            // Runs on the context thread; the taskbar shows a full bar in the error state while
            // the user decides.
            this.SetTaskbarProgressState(Win7FormExtension.ThumbnailProgressState.Error);
            this.SetTaskbarProgressValue(100, 100);

            indicator.IndicatorEnabled = false;
            lblStatus.Text = "Failed to send a report";

            DialogResult result = MessageBox.Show(this, "Crash report was failed to be sent:\n" + message,
                "Failed to Send a Report", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);

            // Retry calls SendReport again, which rebuilds the post from the current comment and
            // attachments. Ignore exits as if the user had not chosen to send. Abort, the default,
            // unlocks the dialog so the user can edit the report or uncheck Send.
            switch (result)
            {
                case DialogResult.Retry:
                    SendReport();
                    break;
                case DialogResult.Ignore:
                    DoClose();
                    break;
                default:
                    indicator.IndicatorEnabled = false;

                    UpdateButton();
                    ToggleUI(true);
                    break;
            }
        }

        private void btnDone_Click(object sender, EventArgs e)
        {
            // When Send is checked, the exit action runs only after a successful upload, from
            // SendReport's callback.
            if (cbSendReport.Checked)
                SendReport();
            else
                DoClose();
        }

        private void llblViewReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The same BuildXml output that SendReport posts, shown in Notepad.
            report.ShowReport();
        }

        private void CrashReportForm_Load(object sender, EventArgs e)
        {
            // Selecting the box raises its Enter event, which removes the placeholder.
            tbComment.Select();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// lblSorry, btnDone and lblStatus texts set here are overwritten by the constructor and
        /// UpdateButton.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CrashReportForm));
            lblMessage = new Label();
            lblSorry = new Label();
            btnDone = new Button();
            label1 = new Label();
            cbSendReport = new CheckBox();
            cbRestart = new CheckBox();
            lblStatus = new Label();
            tabControl = new TabControl();
            tpComment = new TabPage();
            tbComment = new TextBox();
            lblComment = new Label();
            tpAttachment = new TabPage();
            btnRemove = new Button();
            lblDragMessage = new Label();
            lvAttachements = new ListView();
            imageList = new ImageList(components);
            indicator = new Indicator();
            llblViewReport = new LinkLabel();
            tabControl.SuspendLayout();
            tpComment.SuspendLayout();
            tpAttachment.SuspendLayout();
            SuspendLayout();
            //
            // lblMessage
            //
            lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblMessage.Location = new Point(89, 83);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(544, 42);
            lblMessage.TabIndex = 11;
            lblMessage.Text = resources.GetString("lblMessage.Text");
            //
            // lblSorry
            //
            lblSorry.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblSorry.AutoEllipsis = true;
            lblSorry.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            lblSorry.Location = new Point(89, 57);
            lblSorry.Name = "lblSorry";
            lblSorry.Size = new Size(544, 26);
            lblSorry.TabIndex = 10;
            lblSorry.Text = "Oops! AntiFreeze.NET ran into a problem that it couldn't handle";
            //
            // btnDone
            //
            btnDone.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnDone.Location = new Point(533, 417);
            btnDone.Name = "btnDone";
            btnDone.Size = new Size(100, 23);
            btnDone.TabIndex = 3;
            btnDone.Text = "button1";
            btnDone.UseMnemonic = false;
            btnDone.UseVisualStyleBackColor = true;
            btnDone.Click += btnDone_Click;
            //
            // label1
            //
            label1.AutoSize = true;
            label1.Font = new Font("Wingdings", 40F);
            label1.Location = new Point(12, 57);
            label1.Name = "label1";
            label1.Size = new Size(71, 59);
            label1.TabIndex = 16;
            label1.Text = "L";
            //
            // cbSendReport
            //
            cbSendReport.AutoSize = true;
            cbSendReport.Checked = true;
            cbSendReport.CheckState = CheckState.Checked;
            cbSendReport.Location = new Point(12, 385);
            cbSendReport.Name = "cbSendReport";
            cbSendReport.Size = new Size(96, 17);
            cbSendReport.TabIndex = 1;
            cbSendReport.Text = "Send a report";
            cbSendReport.UseVisualStyleBackColor = true;
            cbSendReport.CheckedChanged += cbSendReport_CheckedChanged;
            //
            // cbRestart
            //
            cbRestart.AutoSize = true;
            cbRestart.Checked = true;
            cbRestart.CheckState = CheckState.Checked;
            cbRestart.Location = new Point(510, 385);
            cbRestart.Name = "cbRestart";
            cbRestart.Size = new Size(123, 17);
            cbRestart.TabIndex = 2;
            cbRestart.Text = "Restart application";
            cbRestart.UseVisualStyleBackColor = true;
            cbRestart.CheckedChanged += cbRestart_CheckedChanged;
            //
            // lblStatus
            //
            lblStatus.AutoSize = true;
            lblStatus.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold);
            lblStatus.Location = new Point(42, 422);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(38, 13);
            lblStatus.TabIndex = 20;
            lblStatus.Text = "label2";
            //
            // tabControl
            //
            tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tabControl.Controls.Add(tpComment);
            tabControl.Controls.Add(tpAttachment);
            tabControl.Location = new Point(12, 128);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size(621, 251);
            tabControl.TabIndex = 0;
            //
            // tpComment
            //
            tpComment.Controls.Add(tbComment);
            tpComment.Controls.Add(lblComment);
            tpComment.Location = new Point(4, 22);
            tpComment.Name = "tpComment";
            tpComment.Padding = new Padding(3);
            tpComment.Size = new Size(613, 225);
            tpComment.TabIndex = 0;
            tpComment.Text = "Details";
            tpComment.UseVisualStyleBackColor = true;
            //
            // tbComment
            //
            tbComment.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tbComment.Location = new Point(9, 19);
            tbComment.Multiline = true;
            tbComment.Name = "tbComment";
            tbComment.ScrollBars = ScrollBars.Vertical;
            tbComment.Size = new Size(598, 200);
            tbComment.TabIndex = 0;
            tbComment.Enter += tbComment_Enter;
            tbComment.Leave += tbComment_Leave;
            //
            // lblComment
            //
            lblComment.AutoSize = true;
            lblComment.Location = new Point(6, 3);
            lblComment.Name = "lblComment";
            lblComment.Size = new Size(128, 13);
            lblComment.TabIndex = 15;
            lblComment.Text = "Additional information:";
            //
            // tpAttachment
            //
            tpAttachment.Controls.Add(btnRemove);
            tpAttachment.Controls.Add(lblDragMessage);
            tpAttachment.Controls.Add(lvAttachements);
            tpAttachment.Location = new Point(4, 22);
            tpAttachment.Name = "tpAttachment";
            tpAttachment.Padding = new Padding(3);
            tpAttachment.Size = new Size(613, 225);
            tpAttachment.TabIndex = 1;
            tpAttachment.Text = "Attachment";
            tpAttachment.UseVisualStyleBackColor = true;
            //
            // btnRemove
            //
            btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnRemove.Enabled = false;
            btnRemove.Location = new Point(507, 196);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new Size(100, 23);
            btnRemove.TabIndex = 2;
            btnRemove.Text = "Remove";
            btnRemove.UseVisualStyleBackColor = true;
            btnRemove.Click += btnRemove_Click;
            //
            // lblDragMessage
            //
            lblDragMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblDragMessage.AutoSize = true;
            lblDragMessage.Location = new Point(6, 201);
            lblDragMessage.Name = "lblDragMessage";
            lblDragMessage.Size = new Size(207, 13);
            lblDragMessage.TabIndex = 1;
            lblDragMessage.Text = "Drop files to attach them to the report.";
            //
            // lvAttachements
            //
            lvAttachements.AllowDrop = true;
            lvAttachements.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvAttachements.LargeImageList = imageList;
            lvAttachements.Location = new Point(6, 6);
            lvAttachements.Name = "lvAttachements";
            lvAttachements.Size = new Size(601, 184);
            lvAttachements.TabIndex = 0;
            lvAttachements.UseCompatibleStateImageBehavior = false;
            lvAttachements.SelectedIndexChanged += lvAttachements_SelectedIndexChanged;
            lvAttachements.DragDrop += lvAttachements_DragDrop;
            lvAttachements.DragEnter += lvAttachements_DragEnter;
            //
            // imageList
            //
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.ImageSize = new Size(32, 32);
            imageList.TransparentColor = Color.Transparent;
            //
            // indicator
            //
            indicator.BackColor = Color.Transparent;
            indicator.ForeColor = Color.RoyalBlue;
            indicator.LinkedControl = null;
            indicator.Location = new Point(12, 417);
            indicator.Name = "indicator";
            indicator.Size = new Size(24, 24);
            indicator.TabIndex = 22;
            indicator.Text = "indicator1";
            //
            // llblViewReport
            //
            llblViewReport.AutoSize = true;
            llblViewReport.Location = new Point(457, 422);
            llblViewReport.Name = "llblViewReport";
            llblViewReport.Size = new Size(70, 13);
            llblViewReport.TabIndex = 23;
            llblViewReport.TabStop = true;
            llblViewReport.Text = "View Report";
            llblViewReport.LinkClicked += llblViewReport_LinkClicked;
            //
            // CrashReportForm
            //
            AcceptButton = btnDone;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(645, 449);
            ControlBox = false;
            Controls.Add(llblViewReport);
            Controls.Add(indicator);
            Controls.Add(tabControl);
            Controls.Add(lblStatus);
            Controls.Add(cbRestart);
            Controls.Add(cbSendReport);
            Controls.Add(label1);
            Controls.Add(btnDone);
            Controls.Add(lblMessage);
            Controls.Add(lblSorry);
            FillColor = Color.Red;
            Font = new Font("Segoe UI", 8.25F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            HeaderColor = Color.White;
            HeaderPosition = new Point(55, 8);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CrashReportForm";
            ShowHeaderIcon = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "VallaVio Crash Reporter";
            Load += CrashReportForm_Load;
            tabControl.ResumeLayout(false);
            tpComment.ResumeLayout(false);
            tpComment.PerformLayout();
            tpAttachment.ResumeLayout(false);
            tpAttachment.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
