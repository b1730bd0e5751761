using System.Drawing;
using System.Windows.Forms;

namespace VallaVio.Shared.Rest {
  /// <summary>
  /// App identity interface to allow callbacks to app.
  /// </summary>
  public interface IAppIdentity {

    /// <summary>
    /// Application ID (GUID) in form 12345678-1234-1234-1234-1234567890ab.
    /// </summary>
    string AppId { get; }

    /// <summary>
    /// Application name.
    /// </summary>
    string AppName { get; }

    /// <summary>
    /// Restart the app.
    /// </summary>
    void RestartApp();

    /// <summary>
    /// Whether it is possible to restart the app.
    /// </summary>
    bool CanRestart { get; }

    /// <summary>
    /// Save unsaveable info to create next instance from roughly the same state.
    /// </summary>
    void Save();

    /// <summary>
    /// Color of the accent app color.
    /// </summary>
    Color AccentColor { get; }

    /// <summary>
    /// Color of text rendered at the AccentColor background.
    /// </summary>
    Color AccentTextColor { get; }

    /// <summary>
    /// Gets the app main window.
    /// </summary>
    IWin32Window MainWindow { get; }
  }
}
