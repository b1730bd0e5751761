using System;
using System.Drawing;
using System.Windows.Forms;
using VallaVio.Shared.Controls;
using VallaVio.Shared.Registration;
using VallaVio.Shared.Rest;
using VallaVio.Shared.Rest.Responses;
using TrayIcons;
using RegistrationFlags = VallaVio.Shared.Registration.ApplicationRegisterer.RegistrationFlags;

namespace VallaVio.Example
{
  class MainForm : Form
  {
    readonly BrokenListView list = new BrokenListView { Dock = DockStyle.Fill };
    readonly DropDownButton menuButton = new DropDownButton { Text = "Actions", Width = 120 };
    readonly LikesControl likes = new LikesControl { Size = new Size(160, 44) };
    readonly Label status = new Label { AutoSize = true, Padding = new Padding(6) };
    readonly TrayIcon trayIcon = new TrayIcon();

    public MainForm()
    {
      Text = "VallaVio Example";
      ClientSize = new Size(560, 360);

      list.Columns.Add("File type").Width = 180;
      list.Columns.Add("Description").Width = 300;
      foreach (string[] row in new[] { new[] { ".vvex", "Example document" }, new[] { ".vvexl", "Example list" }, new[] { "vvex:", "Example link" } })
        list.Items.Add(row[0]).Subitems.Add(row[1]);

      ContextMenuStrip menu = new ContextMenuStrip();
      menu.Items.Add("Register file types", null, (s, e) => Register(false));
      menu.Items.Add("Remove registration", null, (s, e) => Register(true));
      menu.Items.Add("Report a problem", null, (s, e) => RestApi.Instance.SendProblemReport(this));
      menu.Items.Add("Check for updates", null, (s, e) => CheckForUpdates());
      menu.Items.Add("Throw an exception", null, (s, e) => throw new InvalidOperationException("Thrown from the example's menu."));
      menuButton.DropDownMenu = menu;

      FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
      bar.Controls.AddRange(new Control[] { menuButton, likes, status });
      Controls.Add(list);
      Controls.Add(bar);

      trayIcon.OwnerForm = this;
      trayIcon.Icon = Icon;
      trayIcon.IconText = Text;
      trayIcon.ContextMenu = menu;
      Shown += async (s, e) =>
      {
        trayIcon.IconVisible = true;
        await likes.UpdateLikes();
      };
    }

    void Register(bool remove)
    {
      App app = new App("VallaVio", "VallaVioExample", "VallaVio example program", Application.ExecutablePath);
      ProgId progId = new ProgId("VallaVio.Example.Document") { Description = "Example document", DefaultIcon = new Reference(Application.ExecutablePath, 0) };
      progId.Verbs.Add(new VerbCommand("open") { Description = "Open", CommandLine = "\"" + Application.ExecutablePath + "\" \"%1\"" });
      progId.Extensions.Add(new FileExtension(".vvex") { ContentType = "application/x-vvex" });
      progId.Extensions.Add(new FileExtension(".vvexl"));
      progId.Protocols.Add(new Protocol("vvex") { Description = "Example link" });
      app.ProgIds.Add(progId);

      RegistrationFlags flags = RegistrationFlags.All | RegistrationFlags.CurrentUserOnly | RegistrationFlags.ShellNotification;
      if (remove)
        flags = RegistrationFlags.All | RegistrationFlags.CurrentUserOnly | RegistrationFlags.RemoveRegistration;

      string error = new ApplicationRegisterer(app).Run(flags);
      status.Text = error ?? (remove ? "Registration removed." : "File types registered.");
    }

    void CheckForUpdates()
    {
      var response = VersionResponse.Get();
      status.Text = response.Status == RestResponseStatus.Ok && response.Result != null
        ? "Latest version: " + response.Result.Version
        : "Update check failed: " + response.ErrorDescription;
    }

    protected override void WndProc(ref Message m)
    {
      if (!trayIcon.ProcessWindowMessage(ref m))
        base.WndProc(ref m);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      trayIcon.IconVisible = false;
      base.OnFormClosed(e);
    }
  }
}
