using System;
using System.Drawing;
using System.Windows.Forms;
using VallaVio.Shared.Rest;

namespace VallaVio.Example
{
  /// <summary>
  /// A short example of a program that uses VallaVio.Shared: it identifies itself to the web
  /// service, reports crashes through the crash report dialog and shows the library's controls.
  /// </summary>
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Identity identity = new Identity();
      RestApi.Init(identity);
      RestApi.RegisterTopLevelExceptionHandling();

      identity.Form = new MainForm();
      // The report dialogs post their results through the UI thread's context, which exists once
      // the first form does.
      RestApi.Instance.InitSynchronizationContext();
      Application.Run(identity.Form);
    }

    class Identity : IAppIdentity
    {
      public Form Form;

      public string AppId => "5d4b1f40-6a53-4d1e-9a3c-7b1e0c2f9a11";
      public string AppName => "VallaVio Example";
      public bool CanRestart => true;
      public Color AccentColor => Color.SteelBlue;
      public Color AccentTextColor => Color.White;
      public IWin32Window MainWindow => Form;

      public void RestartApp() => Application.Restart();

      public void Save()
      {
      }
    }
  }
}
