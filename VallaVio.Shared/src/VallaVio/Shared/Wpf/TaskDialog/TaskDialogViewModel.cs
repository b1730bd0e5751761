/*
 * Drives a TaskDialogWindow from a TaskDialog model and mirrors model changes into the window.
 * Once the window has loaded, it focuses the edit box if one is shown and renders the model's
 * text, optionally turning addresses into clickable links. Later changes to ShowCommands refresh
 * the dependent bindings, and changes to Text re-render the block. A button click with a result
 * stores that result in the model and closes the window. Link clicks are forwarded to
 * Model.FireHyperlink.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using VallaVio.Shared.WinApi;
using VallaVio.Shared.Wpf.TaskDialog;

namespace VallaVio.Shared.Wpf.TaskDialog {
  internal class TaskDialogViewModel : PropertyChanger {
    private BitmapImage image;

    /// <summary>
    /// Subscribes to the model and points every button back at this view model; Window_Closed
    /// undoes both so they don't keep this instance after the dialog ends.
    /// </summary>
    public TaskDialogViewModel(TaskDialog model, Window ownerWindow, TaskDialogButton acceptButton) {
      Model = model;
      AcceptButton = acceptButton;
      model.PropertyChanged += Model_PropertyChanged;

      foreach (TaskDialogButton button in Model.Buttons)
        button.ViewModel = this;

      Window = new TaskDialogWindow();
      Window.Owner = ownerWindow;
      Window.DataContext = this;
      if (ownerWindow == null) {
        Window.ShowInTaskbar = true;
        Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }

      Window.Loaded += Window_Loaded;
      Window.Closed += Window_Closed;
      Window.SourceInitialized += Window_SourceInitialized;
    }

    /// <summary>
    /// The window handle exists from this event on, so window-style changes made through WpfHelpers
    /// here take effect before the window is first shown.
    /// </summary>
    private void Window_SourceInitialized(object sender, EventArgs e) {
      WpfHelpers.ChangeWindowLong(Window, default(WindowLongFlags));
    }

    private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Matched by the model's property-name strings. ShowFooter depends on ShowCommands, so both
      // notifications are raised.
      if (e.PropertyName == "ShowCommands") {
        OnPropertyChanged(nameof(ShowCommands));
        OnPropertyChanged(nameof(ShowFooter));
      }

      if (e.PropertyName == "Text")
        ProcessText(Window.TextBlockText, Model.Text);
    }

    private void Window_Closed(object sender, EventArgs e) {
      Model.PropertyChanged -= Model_PropertyChanged;
      foreach (TaskDialogButton button in Model.Buttons)
        button.ViewModel = null;
      Model.OnWindowClosed(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      if (Model.ShowEditBox) {
        Window.TextBoxEdit.Focus();
        Window.TextBoxEdit.SelectAll();
      }

      ProcessText(Window.TextBlockText, Model.Text);
    }

    private static string SeekHyperlinkEnd(string text, ref int index) {
      var start = index;
      while (index < text.Length) {
        var c = text[index];
        if (c == ' ' || c == '\r' || c == '\n' || c == ')')
          break;
        index++;
      }

      return text.Substring(start, index - start);
    }

    /// <summary>
    /// Empty or whitespace text clears the block. With ParseHyperlinks off the text is set as is.
    /// Otherwise every "http" that starts an absolute address becomes a Hyperlink, and the plain
    /// text between links is kept as separate runs.
    /// </summary>
    private void ProcessText(TextBlock textBlock, string text) {
      if (string.IsNullOrWhiteSpace(text)) {
        textBlock.Text = null;
        return;
      }

      if (!Model.ParseHyperlinks) {
        textBlock.Text = text;
        return;
      }

      textBlock.Inlines.Clear();
      var position = 0;
      while (true) {
        var index = text.IndexOf("http", position);
        if (index == -1)
          break;

        textBlock.Inlines.Add(text.Substring(position, index - position));

        var url = SeekHyperlinkEnd(text, ref index);
        Uri uri;
        // Text that starts with http but is not an absolute address, such as "httpd.conf", stays a
        // plain run.
        if (Uri.TryCreate(url, UriKind.Absolute, out uri)) {
          var link = new Hyperlink();
          link.Inlines.Add(url);
          link.NavigateUri = uri;
          link.RequestNavigate += Link_RequestNavigate;
          textBlock.Inlines.Add(link);
        }
        else
          textBlock.Inlines.Add(url);

        position = index;
      }

      if (position < text.Length)
        textBlock.Inlines.Add(text.Substring(position));
    }

    private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e) {
      Model.FireHyperlink(e.Uri);
    }

    /// <summary>
    /// TaskDialogResult.None leaves the dialog open. Result is stored before Close, so
    /// Window_Closed and Model.OnWindowClosed already see it.
    /// </summary>
    public void OnButtonClick(TaskDialogResult result) {
      if (result == TaskDialogResult.None)
        return;

      Model.Result = result;
      Window.Close();
    }

    #region Properties

    public bool ShowCommands => Model.ShowCommands;

    /// <summary>
    /// The footer shows when the commands are hidden or the checkbox text is set. With ShowCommands
    /// true and blank CheckboxText, it is hidden.
    /// </summary>
    public bool ShowFooter => !Model.ShowCommands || !string.IsNullOrWhiteSpace(Model.CheckboxText);

    public BitmapImage Image {
      get { return image; }
      set {
        image = value;
        OnPropertyChanged(nameof(Image));
      }
    }

    public TaskDialog Model { get; }
    public TaskDialogWindow Window { get; }
    public TaskDialogButton AcceptButton { get; }

    public string EditText {
      get { return Model.EditText; }
      set {
        // Skips equal values, so a two-way binding that writes back the same text raises no
        // notification.
        if (Model.EditText == value)
          return;
        Model.EditText = value;
        OnPropertyChanged(nameof(EditText));
      }
    }

    #endregion
  }
}
