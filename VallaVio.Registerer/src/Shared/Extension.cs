/*
 * Holds one extension or protocol entry taken from an XML element's value, tag and desc
 * attributes, where a missing attribute becomes an empty string.
 */
namespace VallaVio.Shared
{
  using System.Xml;

  internal struct Extension
  {
    private readonly string extension;
    private readonly string description;
    private readonly string tag;

    public Extension(XmlElement element)
    {
      extension = element.GetAttribute("value");
      tag = element.GetAttribute("tag");
      description = element.GetAttribute("desc");
    }

    public string Ext => extension;

    public string Tag => tag;

    public string Description => description;
  }
}
