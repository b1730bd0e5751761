/*
 * Shows a dialog where the user describes a problem and drags files onto a list, then uploads both
 * to the "report" REST method. The comment box shows a grey placeholder until it gets focus. OK
 * stays disabled while the placeholder or an empty box is showing. OK builds a multipart post from
 * the report XML, the entry assembly's version and one part per listed file, disables the input,
 * and hands the post to a worker thread. That thread posts back either DoClose on a 200 response
 * or OnReportFailed, which shows the reason and re-enables the form for another try.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VallaVio.NanoXml;
using VallaVio.Shared.Rest.Responses;
using ThumbnailProgressState = VallaVio.Shared.Win7FormExtension.ThumbnailProgressState;

namespace VallaVio.Shared.Rest.WinForms
{
  /// <summary>
  /// Dialog that collects a problem description and dropped files, then posts them as one multipart
  /// report on a worker thread.
  /// </summary>
  internal class ProblemReportForm: Forms.BaseForm
  {
    /// <summary>
    /// True while the box shows the placeholder text rather than user input.
    /// </summary>
    private bool cueEnabled;
    /// <summary>
    /// SendReport compares the box text against this string, so typed text identical to it is
    /// treated as the placeholder and not sent.
    /// </summary>
    private const string CUE_TEXT = "Please describe the problem.";

    /// <summary>
    /// Maps file extensions to indices in imageList, which the attachment list draws its large
    /// icons from.
    /// </summary>
    private ExplorerIcons icons;

    /// <summary>
    /// Owns imageList, which is created with this container, so Dispose frees it through here.
    /// </summary>
    private IContainer components;
    private Label lblVersion;
    private Button btnOk;
    private TabControl tabControl;
    private TabPage tpComment;
    private TextBox tbComment;
    private Label lblComment;
    private TabPage tpAttachment;
    private Button btnRemove;
    private Label lblDragMessage;
    private ListView lvAttachements;
    private Label lblSmile;
    private Label lblSorry;
    private Label lblMessage;
    private Button btnCancel;
    private Indicator indicator;
    private Label lblStatus;
    private ImageList imageList;

    public ProblemReportForm()
    {
      // Must run first: EnableCueText and the icon mapping both use controls created here.
      InitializeComponent();
      EnableCueText(true);

      icons = new ExplorerIcons(imageList, ExplorerIcons.IconSize.Large);

      HeaderText = RestApi.Instance.Identity.AppName;
      // The base form fills this label; it sits in the coloured header area.
      VersionLabel = lblVersion;
    }

    private void EnableCueText(bool enable)
    {
      cueEnabled = enable;

      if (enable)
      {
        tbComment.ForeColor = Color.Gray;
        tbComment.Text = CUE_TEXT;
        // Setting Text above raises TextChanged, which enables OK for any non-empty text, so OK
        // must be disabled after it.
        btnOk.Enabled = false;
      }
      else
      {
        // Clear raises TextChanged, which keeps OK disabled until something is typed.
        tbComment.Clear();
        tbComment.ForeColor = Control.DefaultForeColor;
      }
    }

    private void tbComment_Leave(object sender, EventArgs e)
    {
      // Leaving the box empty brings the placeholder back and disables OK again.
      if (string.IsNullOrEmpty(tbComment.Text))
        EnableCueText(true);
    }

    /// <summary>
    /// Removes the placeholder as soon as the box gets focus, so typing never mixes with it.
    /// </summary>
    private void tbComment_Enter(object sender, EventArgs e)
    {
      if (cueEnabled)
        EnableCueText(false);
    }

    /// <summary>
    /// Recurses so every file under the folder is listed on its own; folders themselves are never
    /// attached.
    /// </summary>
    private void AttachDirectory(string path)
    {
      // Entries include both files and subfolders; an empty folder adds nothing to the list.
      foreach (string filename in Directory.GetFileSystemEntries(path))
      {
        if ((File.GetAttributes(filename) & FileAttributes.Directory) != 0)
          AttachDirectory(filename);
        else
          AttachFile(filename);
      }
    }

    private void AttachFile(string path)
    {
      // Only the file name is shown, so files with the same name from different folders look alike
      // in the list.
      ListViewItem item = new ListViewItem(PathUtils.GetFilename(path));
      // The full path is kept in Tag; SendReport reads it as the file to upload.
      item.Tag = path;
      item.ImageIndex = icons.GetIconIndex(Path.GetExtension(path));

      lvAttachements.Items.Add(item);
    }

    private void lvAttachements_DragEnter(object sender, DragEventArgs e)
    {
      // Only file drops are accepted; other data shows the no-drop cursor.
      e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    private void lvAttachements_DragDrop(object sender, DragEventArgs e)
    {
      if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        return;

      // FileDrop data is an array of full paths, one per dropped file or folder.
      string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
      foreach (string filename in filenames)
      {
        // Nothing is de-duplicated, so a file dropped twice is listed and uploaded twice.
        if ((File.GetAttributes(filename) & FileAttributes.Directory) != 0)
          AttachDirectory(filename);
        else
          AttachFile(filename);
      }
    }

    private void lvAttachements_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Remove is usable only while at least one attachment is selected.
      btnRemove.Enabled = lvAttachements.SelectedItems.Count > 0;
    }

    private void btnRemove_Click(object sender, EventArgs e)
    {
      // do a copy first to avoid modification of collection
      List<ListViewItem> items = new List<ListViewItem>();
      foreach (ListViewItem item in lvAttachements.SelectedItems)
        items.Add(item);

      foreach (ListViewItem item in items)
        item.Remove();
    }

    /// <summary>
    /// Cancel is disabled along with OK, and the form has no control box, so the dialog can't be
    /// closed while a send is running.
    /// </summary>
    private void ToggleUI(bool enable)
    {
      tabControl.Enabled = enable;
      // Enabling also turns OK on whatever the comment text is.
      btnOk.Enabled = btnCancel.Enabled = enable;

      if (enable)
      {
        this.SetTaskbarProgressState(ThumbnailProgressState.Normal);
        // Resets the taskbar bar from the error state set by OnReportFailed.
        this.SetTaskbarProgressValue(0, 0);
      }
      else
        this.SetTaskbarProgressState(ThumbnailProgressState.Indeterminate);
    }

    private void SendReport()
    {
      // The UI is disabled first so OK can't start a second send while this one runs.
      ToggleUI(false);

      CrashReport report = new CrashReport("Problem Reporter", "User's report");

      // With the placeholder showing, no comment is set at all.
      if (tbComment.Text != CUE_TEXT)
        report.Comment = tbComment.Text;

      lblStatus.Visible = true;
      indicator.IndicatorEnabled = true;

      HttpPostBuilder builder = new HttpPostBuilder();
      builder.Add(new HttpPostString("data", "application/xml", report.BuildXml(), Encoding.UTF8));
      // The version comes from the entry assembly, not from this library.
      builder.Add(new HttpPostString("version", "text/plain", Assembly.GetEntryAssembly().GetName().Version.ToString(), Encoding.UTF8));

      // Parts are named file0, file1, ... in list order.
      int attachementNumber = 0;
      foreach (ListViewItem item in lvAttachements.Items)
        builder.Add(new HttpPostFileLink("file" + attachementNumber++, "application/octet-stream", (string)item.Tag, null));

      // The post runs off the UI thread; results come back through Context.Post because controls
      // may only be touched on the UI thread.
      Thread thread = new Thread(SendReportThreadProc);
      thread.Start(builder);
    }

    /// <summary>
    /// Every branch posts exactly one callback, so the form is either closed or re-enabled for a
    /// retry.
    /// </summary>
    private void SendReportThreadProc(object obj)
    {
      // Runs on the worker thread; obj is the builder passed to Thread.Start in SendReport.
      RestResponse<NanoXmlElement> response = RestApi.Instance.CallMethodPost("report", (HttpPostBuilder)obj);

      switch (response.Status)
      {
        case RestResponseStatus.Ok:
          // Ok only means a response arrived; any code other than 200 is a failure and its reason
          // is read from the msg attribute of the result.
          if (response.StatusCode != HttpStatusCode.OK)
            RestApi.Instance.Context.Post(OnReportFailed, response.Result.GetAttribute("msg"));
          else
            RestApi.Instance.Context.Post(DoClose, null);

          break;
        // Network and permission failures both report the description supplied with the response.
        case RestResponseStatus.NetworkFailure:
          RestApi.Instance.Context.Post(OnReportFailed, response.ErrorDescription);
          break;
        case RestResponseStatus.Forbidden:
          RestApi.Instance.Context.Post(OnReportFailed, response.ErrorDescription);
          break;
        default:
          RestApi.Instance.Context.Post(OnReportFailed, "Reason unknown. Tray again later.");
          break;
      }
    }

    /// <summary>
    /// The optional argument lets this serve both as a post callback and as a plain call.
    /// </summary>
    private void DoClose(object obj = null)
    {
      Close();
    }

    /// <summary>
    /// Runs on the UI thread through Context.Post, so it can touch controls directly.
    /// </summary>
    private void OnReportFailed(object message)
    {
      // Error state with a full bar shows the failure on the taskbar button.
      this.SetTaskbarProgressState(ThumbnailProgressState.Error);
      this.SetTaskbarProgressValue(100, 100);

      indicator.IndicatorEnabled = false;
      lblStatus.Visible = false;

      // The dialog is modal, so the form stays disabled until the user dismisses it.
      MessageBox.Show(this, "Problem report was failed to be sent:\n" + message, "Failed to Send a Report", MessageBoxButtons.OK, MessageBoxIcon.Stop);
      indicator.IndicatorEnabled = false;
      lblStatus.Visible = false;

      // Input is re-enabled so the user can edit and send again.
      ToggleUI(true);
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
      SendReport();
    }

    /// <summary>
    /// Any non-empty text enables OK, including the placeholder; EnableCueText turns OK off again
    /// after setting it.
    /// </summary>
    private void tbComment_TextChanged(object sender, EventArgs e)
    {
      btnOk.Enabled = !string.IsNullOrEmpty(tbComment.Text);
    }

    private void ProblemReportForm_Load(object sender, EventArgs e)
    {
      // Puts the focus in the comment box when the dialog opens.
      tbComment.Select();
    }

    protected override void Dispose(bool disposing)
    {
      // Disposing components also frees imageList and its icons.
      if (disposing && components != null)
        components.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>
    /// OK starts disabled, and Cancel is both the CancelButton and a DialogResult.Cancel button, so
    /// Esc or Cancel closes the dialog without sending. The lblMessage text comes from the form's
    /// resources.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(ProblemReportForm));
      this.lblVersion = new Label();
      this.btnOk = new Button();
      this.tabControl = new TabControl();
      this.tpComment = new TabPage();
      this.tbComment = new TextBox();
      this.lblComment = new Label();
      this.tpAttachment = new TabPage();
      this.btnRemove = new Button();
      this.lblDragMessage = new Label();
      this.lvAttachements = new ListView();
      this.imageList = new ImageList(this.components);
      this.lblSmile = new Label();
      this.lblSorry = new Label();
      this.lblMessage = new Label();
      this.btnCancel = new Button();
      this.indicator = new Indicator();
      this.lblStatus = new Label();
      this.tabControl.SuspendLayout();
      this.tpComment.SuspendLayout();
      this.tpAttachment.SuspendLayout();
      this.SuspendLayout();
      //
      // lblVersion
      //
      this.lblVersion.AutoSize = true;
      this.lblVersion.BackColor = Color.MistyRose;
      this.lblVersion.Location = new Point(57, 29);
      this.lblVersion.Name = "lblVersion";
      this.lblVersion.Size = new Size(38, 13);
      this.lblVersion.TabIndex = 0;
      this.lblVersion.Text = "label1";
      //
      // btnOk
      //
      this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnOk.Enabled = false;
      this.btnOk.Location = new Point(428, 417);
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new Size(100, 23);
      this.btnOk.TabIndex = 1;
      this.btnOk.Text = "OK";
      this.btnOk.UseVisualStyleBackColor = true;
      this.btnOk.Click += new EventHandler(this.btnOk_Click);
      //
      // tabControl
      //
      this.tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.tabControl.Controls.Add(this.tpComment);
      this.tabControl.Controls.Add(this.tpAttachment);
      this.tabControl.Location = new Point(12, 148);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new Size(621, 251);
      this.tabControl.TabIndex = 0;
      //
      // tpComment
      //
      this.tpComment.Controls.Add(this.tbComment);
      this.tpComment.Controls.Add(this.lblComment);
      this.tpComment.Location = new Point(4, 22);
      this.tpComment.Name = "tpComment";
      this.tpComment.Padding = new Padding(3);
      this.tpComment.Size = new Size(613, 225);
      this.tpComment.TabIndex = 0;
      this.tpComment.Text = "Details";
      this.tpComment.UseVisualStyleBackColor = true;
      //
      // tbComment
      //
      this.tbComment.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.tbComment.Location = new Point(9, 19);
      this.tbComment.Multiline = true;
      this.tbComment.Name = "tbComment";
      this.tbComment.ScrollBars = ScrollBars.Vertical;
      this.tbComment.Size = new Size(598, 200);
      this.tbComment.TabIndex = 0;
      this.tbComment.TextChanged += new EventHandler(this.tbComment_TextChanged);
      this.tbComment.Enter += new EventHandler(this.tbComment_Enter);
      this.tbComment.Leave += new EventHandler(this.tbComment_Leave);
      //
      // lblComment
      //
      this.lblComment.AutoSize = true;
      this.lblComment.Location = new Point(6, 3);
      this.lblComment.Name = "lblComment";
      this.lblComment.Size = new Size(113, 13);
      this.lblComment.TabIndex = 15;
      this.lblComment.Text = "Problem description:";
      //
      // tpAttachment
      //
      this.tpAttachment.Controls.Add(this.btnRemove);
      this.tpAttachment.Controls.Add(this.lblDragMessage);
      this.tpAttachment.Controls.Add(this.lvAttachements);
      this.tpAttachment.Location = new Point(4, 22);
      this.tpAttachment.Name = "tpAttachment";
      this.tpAttachment.Padding = new Padding(3);
      this.tpAttachment.Size = new Size(613, 225);
      this.tpAttachment.TabIndex = 1;
      this.tpAttachment.Text = "Attachment";
      this.tpAttachment.UseVisualStyleBackColor = true;
      //
      // btnRemove
      //
      this.btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnRemove.Enabled = false;
      this.btnRemove.Location = new Point(507, 196);
      this.btnRemove.Name = "btnRemove";
      this.btnRemove.Size = new Size(100, 23);
      this.btnRemove.TabIndex = 2;
      this.btnRemove.Text = "Remove";
      this.btnRemove.UseVisualStyleBackColor = true;
      this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
      //
      // lblDragMessage
      //
      this.lblDragMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.lblDragMessage.AutoSize = true;
      this.lblDragMessage.Location = new Point(6, 201);
      this.lblDragMessage.Name = "lblDragMessage";
      this.lblDragMessage.Size = new Size(207, 13);
      this.lblDragMessage.TabIndex = 1;
      this.lblDragMessage.Text = "Drop files to attach them to the report.";
      //
      // lvAttachements
      //
      this.lvAttachements.AllowDrop = true;
      this.lvAttachements.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.lvAttachements.LargeImageList = this.imageList;
      this.lvAttachements.Location = new Point(6, 6);
      this.lvAttachements.Name = "lvAttachements";
      this.lvAttachements.Size = new Size(601, 184);
      this.lvAttachements.TabIndex = 0;
      this.lvAttachements.UseCompatibleStateImageBehavior = false;
      this.lvAttachements.SelectedIndexChanged += new EventHandler(this.lvAttachements_SelectedIndexChanged);
      this.lvAttachements.DragDrop += new DragEventHandler(this.lvAttachements_DragDrop);
      this.lvAttachements.DragEnter += new DragEventHandler(this.lvAttachements_DragEnter);
      //
      // imageList
      //
      this.imageList.ColorDepth = ColorDepth.Depth32Bit;
      this.imageList.ImageSize = new Size(32, 32);
      this.imageList.TransparentColor = Color.Transparent;
      //
      // lblSmile
      //
      this.lblSmile.AutoSize = true;
      this.lblSmile.Font = new Font("Wingdings", 40F);
      this.lblSmile.Location = new Point(12, 57);
      this.lblSmile.Name = "lblSmile";
      this.lblSmile.Size = new Size(71, 59);
      this.lblSmile.TabIndex = 24;
      this.lblSmile.Text = "L";
      //
      // lblSorry
      //
      this.lblSorry.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.lblSorry.AutoEllipsis = true;
      this.lblSorry.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
      this.lblSorry.Location = new Point(89, 57);
      this.lblSorry.Name = "lblSorry";
      this.lblSorry.Size = new Size(544, 26);
      this.lblSorry.TabIndex = 23;
      this.lblSorry.Text = "Found a Problem?";
      //
      // lblMessage
      //
      this.lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.lblMessage.Location = new Point(90, 83);
      this.lblMessage.Name = "lblMessage";
      this.lblMessage.Size = new Size(544, 62);
      this.lblMessage.TabIndex = 25;
      this.lblMessage.Text = resources.GetString("lblMessage.Text");
      //
      // btnCancel
      //
      this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point(534, 417);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size(100, 23);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      //
      // indicator
      //
      this.indicator.BackColor = Color.Transparent;
      this.indicator.ForeColor = Color.RoyalBlue;
      this.indicator.LinkedControl = null;
      this.indicator.Location = new Point(15, 417);
      this.indicator.Name = "indicator";
      this.indicator.Size = new Size(24, 24);
      this.indicator.TabIndex = 28;
      this.indicator.Text = "indicator1";
      //
      // lblStatus
      //
      this.lblStatus.AutoSize = true;
      this.lblStatus.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold);
      this.lblStatus.Location = new Point(45, 422);
      this.lblStatus.Name = "lblStatus";
      this.lblStatus.Size = new Size(114, 13);
      this.lblStatus.TabIndex = 27;
      this.lblStatus.Text = "Sending the report...";
      this.lblStatus.Visible = false;
      //
      // ProblemReportForm
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new Size(645, 449);
      this.ControlBox = false;
      this.Controls.Add(this.indicator);
      this.Controls.Add(this.lblStatus);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.lblMessage);
      this.Controls.Add(this.lblSmile);
      this.Controls.Add(this.lblSorry);
      this.Controls.Add(this.tabControl);
      this.Controls.Add(this.btnOk);
      this.Controls.Add(this.lblVersion);
      this.FillColor = Color.MistyRose;
      this.Font = new Font("Segoe UI", 8.25F);
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ProblemReportForm";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "VallaVio Problem Reporter";
      this.Load += new EventHandler(this.ProblemReportForm_Load);
      this.tabControl.ResumeLayout(false);
      this.tpComment.ResumeLayout(false);
      this.tpComment.PerformLayout();
      this.tpAttachment.ResumeLayout(false);
      this.tpAttachment.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
