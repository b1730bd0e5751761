using System.Reflection;

namespace VallaVio.Tests.Host
{
  static class Program
  {
    // RegistrationHost.exe <assembly> <type> <method>: runs a public static int method.
    static int Main(string[] args) => (int)Assembly.LoadFrom(args[0]).GetType(args[1]).GetMethod(args[2]).Invoke(null, null);
  }
}
