using System;
using System.Reflection;
using System.Windows;
using VallaVio.Shared.Wpf.Commands;

namespace VallaVio.Shared.Wpf.Prefabs {
  public class AboutViewModel : DialogViewModel<Window> {
    private const string URL_PLACEHOLDER = "https://placeholder.com";

    private int likesCount;
    private bool likesCountAvailable;
    private bool likeAvailable;

    private Uri actualVersionUrl;
    private Version actualVersion;
    private bool newVersionAvailable;

    public bool DoCheckLikes { get; set; } = true;

    public AboutViewModel(Window ownerWindow, Func<Window> windowCreator) {
      var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
      if (entryAssembly != null) {
        // The version and title stay null when there is no entry assembly or the attribute is
        // missing. The update check then does nothing.
        Version = entryAssembly.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>()?.Version;
        Title = entryAssembly.GetCustomAttribute<System.Reflection.AssemblyTitleAttribute>()?.Title;
        Copyright = entryAssembly.GetCustomAttribute<System.Reflection.AssemblyCopyrightAttribute>()?.Copyright;
      }

      CommandOpenUrl = new RelayCommand(CommandOpenUrl_Execute);
      CommandLike = new RelayCommand(CommandLike_Execute, CommandLike_Update);
      CommandUpdate = new RelayCommand(CommandUpdate_Execute, CommandUpdate_Update);
      CommandReportProblem = new RelayCommand(CommandReportProblem_Execute);

      var window = windowCreator();
      SetupWindow(window, ownerWindow);
      window.Loaded += Window_Loaded;
    }

    /// <summary>
    /// The calls run one after the other: likes are fetched only after the update check finishes.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs args) {
      if (DoCheckForUpdates)
        await CheckForUpdates();
      if (DoCheckLikes)
        await UpdateLikes();
    }

    private async System.Threading.Tasks.Task UpdateLikes() {
      var response = await System.Threading.Tasks.Task.Run(Rest.Responses.LikesResponse.GetLikes);
      if (response.Status != Rest.Responses.RestResponseStatus.Ok)
        return;

      LikesCount = response.Likes;
      LikesCountAvailable = true;
      LikeAvailable = response.CanLike;
    }

    private async System.Threading.Tasks.Task CheckForUpdates() {
      Version currentVersion;
      // A version string that System.Version cannot parse skips the check, since there is nothing
      // to compare against.
      if (Version == null || !System.Version.TryParse(Version, out currentVersion))
        return;

      var response = await System.Threading.Tasks.Task.Run(() => Rest.Responses.VersionResponse.Get(5));

      if (response.Status != Rest.Responses.RestResponseStatus.Ok || response.Result == null)
        return;

      ActualVersion = response.Result.Version;
      ActualVersionUrl = response.Result.InstallerUrl;

      // The comparison is System.Version ordering, so 1.2.10 counts as newer than 1.2.9.
      NewVersionAvailable = ActualVersion > currentVersion;
    }

    #region Properties

    /// <summary>
    /// In the designer a fixed placeholder URL is returned instead of touching the REST singleton.
    /// </summary>
    public string ProjectUrl => WpfHelpers.IsDesignMode() ? URL_PLACEHOLDER : Rest.RestApi.Instance.ProjectUrl;

    public string FacebookUrl => WpfHelpers.IsDesignMode() ? URL_PLACEHOLDER : Rest.RestApi.Instance.FacebookUrl;

    public string RootUrl => WpfHelpers.IsDesignMode() ? URL_PLACEHOLDER : Rest.RestApi.Instance.WebUrl;

    public string DonateUrl => WpfHelpers.IsDesignMode() ? URL_PLACEHOLDER : Rest.RestApi.Instance.DonateUrl;

    public int LikesCount {
      get { return likesCount; }
      private set {
        likesCount = value;
        OnPropertyChanged(nameof(LikesCount));
      }
    }

    public bool LikesCountAvailable {
      get { return likesCountAvailable; }
      private set {
        likesCountAvailable = value;
        OnPropertyChanged(nameof(LikesCountAvailable));
      }
    }

    public bool LikeAvailable {
      get { return likeAvailable; }
      private set {
        likeAvailable = value;
        OnPropertyChanged(nameof(LikeAvailable));
        // The command's enabled state is re-evaluated whenever availability changes.
        CommandLike.Update();
      }
    }

    public Uri ActualVersionUrl {
      get { return actualVersionUrl; }
      private set {
        actualVersionUrl = value;
        OnPropertyChanged(nameof(ActualVersionUrl));
      }
    }

    public Version ActualVersion {
      get { return actualVersion; }
      private set {
        actualVersion = value;
        OnPropertyChanged(nameof(ActualVersion));
      }
    }

    public bool NewVersionAvailable {
      get { return newVersionAvailable; }
      private set {
        newVersionAvailable = value;
        OnPropertyChanged(nameof(NewVersionAvailable));
        CommandUpdate.Update();
      }
    }

    public bool DoCheckForUpdates { get; set; }

    public string Version { get; }
    public string Title { get; }
    public string Copyright { get; }
    #endregion

    public static bool OpenUrl(string url, Window ownerWindow) {
      try {
        System.Diagnostics.Process.Start(url);
        return true;
      } catch (Exception e) {
        MessageBox.Show(ownerWindow, "Failed to open web-browser.\r\n" + "URL: " + url + "\r\n" + "Message: " + e.Message, "Failure", MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }
    }

    #region Commands
    public RelayCommand CommandOpenUrl { get; }
    public RelayCommand CommandLike { get; }
    public RelayCommand CommandUpdate { get; }
    public RelayCommand CommandReportProblem { get; }

    private void CommandOpenUrl_Execute(object obj) {
      // Accepts either a string or a Uri parameter. Anything else is ignored.
      var url = obj as string ?? (obj as Uri)?.ToString();
      if (url != null)
        OpenUrl(url, Window);
    }

    private bool CommandLike_Update() {
      return likeAvailable;
    }

    /// <summary>
    /// Liking is disabled before the request so a second click can't send a second like. Only Error
    /// enables it again. Ok adds one to the shown count locally, without refetching.
    /// </summary>
    private async void CommandLike_Execute() {
      LikeAvailable = false;

      var result = await System.Threading.Tasks.Task.Run(Rest.Responses.LikesResponse.AddLike);

      switch (result) {
        case Rest.Responses.LikeResult.Ok:
          LikesCount++;
          break;
        case Rest.Responses.LikeResult.Error:
          LikeAvailable = true;
          break;
      }
    }

    private bool CommandUpdate_Update() {
      return newVersionAvailable;
    }

    private void CommandUpdate_Execute() {
      OpenUrl(actualVersionUrl.ToString(), Window);
    }

    private void CommandReportProblem_Execute() {
      Rest.RestApi.Instance.SendProblemReport(Window);
    }

    #endregion
  }
}
