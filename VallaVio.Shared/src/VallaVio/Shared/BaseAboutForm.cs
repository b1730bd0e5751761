using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace VallaVio.Shared
{
  public class BaseAboutForm: BaseForm
  {
    protected String GetCopyrightString()
    {
      return GetCopyrightString(Assembly.GetEntryAssembly());
    }

    protected String GetCopyrightString(Assembly assembly)
    {
      object[] attr = assembly.GetCustomAttributes(true);
      AssemblyCopyrightAttribute copyright = null;
      foreach (object a in attr)
      {
        if (copyright == null)
          copyright = a as AssemblyCopyrightAttribute;
      }

      if (copyright != null)
        return copyright.Copyright;
      return null;
    }

    protected String GetFullCopyrightString(Assembly assembly)
    {
      object[] attr = assembly.GetCustomAttributes(true);
      AssemblyCopyrightAttribute copyright = null;
      AssemblyTitleAttribute title = null;
      // The assembly version is part of the assembly's name, not a custom attribute.
      Version version = assembly.GetName().Version;

      foreach (object a in attr)
      {
        if (copyright == null)
          copyright = a as AssemblyCopyrightAttribute;
        if (title == null)
          title = a as AssemblyTitleAttribute;
      }

      StringBuilder sb = new StringBuilder();

      if (title != null)
        sb.Append(title.Title);
      else
        sb.Append(assembly.FullName);
      if (version != null)
        sb.Append(' ').Append(version);
      if (copyright != null)
        sb.Append(". ").Append(copyright.Copyright);
      return sb.ToString();
    }

    protected IEnumerable<String> GetSatelliteAssembliesCopyrights()
    {
      // As an iterator, this reads the entry assembly only once the sequence is first walked.
      foreach (String copyright in GetSatelliteAssembliesCopyrights(Assembly.GetEntryAssembly()))
        yield return copyright;
    }

    /// <summary>
    /// Each reference is loaded only as the sequence is walked. A reference that cannot be loaded
    /// throws at that point.
    /// </summary>
    protected IEnumerable<Assembly> EnumerateReferences(Assembly assembly)
    {
      AssemblyName[] referenced = assembly.GetReferencedAssemblies();
      foreach (AssemblyName name in referenced)
        yield return Assembly.Load(name);
    }

    protected IEnumerable<String> GetSatelliteAssembliesCopyrights(Assembly assembly)
    {
      foreach (Assembly reference in EnumerateReferences(assembly))
        yield return GetFullCopyrightString(reference) ?? reference.FullName;
    }
  }
}
