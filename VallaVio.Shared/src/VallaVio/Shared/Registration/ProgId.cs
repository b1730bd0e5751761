/*
 * Describes a programmatic identifier for the registration XML. Save writes the name, the
 * description and both flag sets as attributes, then the optional icon, info tip and friendly type
 * name children. It adds one child per extension and per protocol, and writes the verbs last,
 * throwing InvalidOperationException if there are none. The Reference properties accept plain
 * strings through Reference's implicit conversion.
 */
using System;
using System.Collections.Generic;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class ProgId: ISaveable
  {
    public ProgId(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public string Description { get; set; }

    public ProgIdFlags ProgIdFlags { get; set; }

    public Reference FriendlyTypeName { get; set; }

    public Reference DefaultIcon { get; set; }

    public FileTypeAttributeFlags EditFlags { get; set; }

    public List<VerbCommand> Verbs { get; } = new List<VerbCommand>();

    public List<FileExtension> Extensions { get; } = new List<FileExtension>();

    public List<Protocol> Protocols { get; } = new List<Protocol>();

    public Reference InfoTip { get; set; }

    public NanoXmlElement Save(string name)
    {
      NanoXmlElement result = new NanoXmlElement(name);
      result.AddAttribute("name", Name);
      result.AddAttribute("desc", Description);
      // Flag enums are written as their integer values.
      result.AddAttribute("flags", (int) ProgIdFlags);
      result.AddAttribute("editFlags", (int) EditFlags);

      if (DefaultIcon != null)
        result.AppendChild(DefaultIcon.Save("defaultIcon"));

      if (InfoTip != null)
        result.AppendChild(InfoTip.Save("infoTip"));

      if (FriendlyTypeName != null)
        result.AppendChild(FriendlyTypeName.Save("friendlyTypeName"));

      foreach (FileExtension ext in Extensions)
        result.AppendChild(ext.Save("ext"));

      foreach (Protocol proto in Protocols)
        result.AppendChild(proto.Save("proto"));

      // This check runs after the other children are built, so a ProgID without verbs fails only
      // at the end, and no element is returned.
      if (Verbs.Count == 0)
        throw new InvalidOperationException("ProgID " + Name + " has no verbs. At least \"open\" is required.");

      foreach (VerbCommand verb in Verbs)
        result.AppendChild(verb.Save("verb"));

      return result;
    }
  }
}
