/*
 * Reads registration settings from an XML document whose root must carry version "1". The child
 * elements cmd, app, appLong, company, companyLong and path give the single strings. Every ext and
 * proto child becomes an Extension, kept in document order.
 */
namespace VallaVio.Shared
{
  using System;
  using System.Collections.Generic;
  using System.Xml;

  internal class ExtensionParams
  {
    private readonly string command;
    private readonly string companyLong;
    private readonly string companyShort;
    private readonly string appLong;
    private readonly string appShort;
    private readonly string path;

    private List<Extension> extensions = new List<Extension>();
    private List<Extension> protocols = new List<Extension>();

    public ExtensionParams(XmlDocument xml)
    {
      XmlElement root = xml.DocumentElement;

      string version = root.GetAttribute("version");
      // A missing version attribute reads as an empty string and is rejected like any other value,
      // before any element is read.
      if (version != "1")
        throw new Exception("Unsupported version: " + version);

      // The indexer returns the first child element of that name; if it is absent, it returns null
      // and reading InnerText throws.
      command = root["cmd"].InnerText;
      appShort = root["app"].InnerText;
      appLong = root["appLong"].InnerText;
      companyShort = root["company"].InnerText;
      companyLong = root["companyLong"].InnerText;

      path = root["path"].InnerText;

      foreach (XmlNode node in root.ChildNodes)
      {
        // Comments and text nodes are skipped, as are elements other than ext and proto; list
        // order follows the document, which RegisterExtensions relies on for its duplicate check.
        if (node.NodeType != XmlNodeType.Element)
          continue;

        if (node.LocalName == "ext")
          extensions.Add(new Extension((XmlElement)node));
        if (node.LocalName == "proto")
          protocols.Add(new Extension((XmlElement)node));
      }
    }

    public string Path => path;

    public string Command => command;

    public string CompanyLong => companyLong;

    public string CompanyShort => companyShort;

    public string AppLong => appLong;

    public string AppShort => appShort;

    public List<Extension> Extensions { get => extensions; set => extensions = value; }

    public List<Extension> Protocols { get => protocols; set => protocols = value; }
  }
}
