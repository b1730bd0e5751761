using Microsoft.Win32;

namespace VallaVio.Tests
{
  /// <summary>
  /// The tests' side of stubs/registry/seed-registry.sh: creates the keys that a fresh Windows
  /// registry has in the emulated one (build.sh points HOME and MONO_REGISTRY_PATH at a folder of
  /// the run).
  /// </summary>
  static class RegistrySeed
  {
    static readonly string[] Keys =
    {
      @"Software\Classes",
      @"Software\RegisteredApplications",
      @"Software\Clients\Mail",
      @"Software\Clients\Media",
      @"Software\Microsoft\Windows\CurrentVersion\App Paths",
      @"Software\Microsoft\Windows\CurrentVersion\Run",
    };

    public static void Seed()
    {
      foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
        foreach (string key in Keys)
          root.CreateSubKey(key).Close();
    }
  }
}
