/*
 * Describes a client entry for the registration XML: its type, an optional icon, its verbs and the
 * file and URL associations it handles. Save builds the element and throws
 * InvalidOperationException when there are no verbs or no URL associations.
 */
using System;
using System.Collections.Generic;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class Client: ISaveable
  {
    public Client(string clientType)
    {
      ClientType = clientType;
    }

    public string ClientType { get; }

    public Reference DefaultIcon { get; set; }

    public List<VerbCommand> Verbs { get; } = new List<VerbCommand>();

    public List<string> FileAssociations { get; } = new List<string>();

    public List<string> UrlAssociations { get; } = new List<string>();

    public NanoXmlElement Save(string name)
    {
      NanoXmlElement result = new NanoXmlElement(name);
      result.AddAttribute("type", ClientType);

      if (DefaultIcon != null)
        result.AppendChild(DefaultIcon.Save("defaultIcon"));

      // This check runs after the icon child has been added, but a throw discards the whole
      // element.
      if (Verbs == null || Verbs.Count == 0)
        throw new InvalidOperationException("No verbs in client " + ClientType + ". At least \"open\" is required.");

      foreach (VerbCommand verb in Verbs)
        result.AppendChild(verb.Save("verb"));

      if (UrlAssociations.Count == 0)
        throw new InvalidOperationException("No protocols in client " + ClientType + ".");

      // Protocols are written twice: joined with semicolons as an attribute on the element, and
      // again in the capabilities child. File extensions go only into capabilities, and only when
      // there are some.
      result.AddAttribute("protocols", string.Join(";", UrlAssociations));
      NanoXmlElement capabilities = result.AppendChild(new NanoXmlElement("capabilities"));
      if (FileAssociations.Count > 0)
        capabilities.AddAttribute("exts", string.Join(";", FileAssociations));
      capabilities.AddAttribute("protos", string.Join(";", UrlAssociations));

      return result;
    }
  }
}
