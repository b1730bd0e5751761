using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace VallaVio.Shared.Forms
{
  public class BaseAboutForm: BaseForm
  {
    public static string GetCopyrightString()
    {
      return GetCopyrightString(Assembly.GetEntryAssembly());
    }

    public static string GetCopyrightString(Assembly assembly)
    {
      object[] attributes = assembly.GetCustomAttributes(true);
      AssemblyCopyrightAttribute result = null;

      foreach (object attr in attributes)
      {
        if (result == null)
          result = attr as AssemblyCopyrightAttribute;
      }

      return result?.Copyright;
    }

    public static string GetFullCopyrightString(Assembly assembly)
    {
      object[] attributes = assembly.GetCustomAttributes(true);
      AssemblyCopyrightAttribute copyright = null;
      AssemblyTitleAttribute title = null;
      // The assembly version is part of the assembly's name, not a custom attribute.
      Version version = assembly.GetName().Version;

      foreach (object attr in attributes)
      {
        if (copyright == null)
          copyright = attr as AssemblyCopyrightAttribute;
        if (title == null)
          title = attr as AssemblyTitleAttribute;
      }

      var result = new StringBuilder();
      if (title != null)
        result.Append(title.Title);
      else
        result.Append(assembly.FullName);
      if (version != null)
        result.Append(' ').Append(version);
      if (copyright != null)
        result.Append(". ").Append(copyright.Copyright);

      return result.ToString();
    }

    public static IEnumerable<string> GetSatelliteAssembliesCopyrights()
    {
      foreach (string copyright in GetSatelliteAssembliesCopyrights(Assembly.GetEntryAssembly()))
        yield return copyright;
    }

    /// <summary>
    /// Loads each directly referenced assembly, only one level deep; a failed load throws during
    /// enumeration.
    /// </summary>
    public static IEnumerable<Assembly> EnumerateReferences(Assembly assembly)
    {
      // A null assembly yields an empty sequence instead of throwing.
      if(assembly == null)
        yield break;

      var refs = assembly.GetReferencedAssemblies();

      foreach (var refAsmName in refs)
        yield return Assembly.Load(refAsmName);
    }

    public static IEnumerable<string> GetSatelliteAssembliesCopyrights(Assembly assembly)
    {
      // Each reference is loaded only when the caller reaches it in the enumeration.
      foreach (Assembly refAsm in EnumerateReferences(assembly))
        yield return GetFullCopyrightString(refAsm) ?? refAsm.FullName;
    }
  }
}
