/*
 * Writes one file extension as an XML element whose attributes carry the MIME type when it is not
 * blank, the extension name, an update-default marker and the open-with list.
 */
using System.Collections.Generic;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class FileExtension: ISaveable
  {
    public FileExtension(string extension)
    {
      Extension = extension;
    }

    public List<string> OpenWithList { get; } = new List<string>();

    public bool UpdateDefault { get; set; } = false;

    public string Extension { get; }

    public string ContentType { get; set; }

    public NanoXmlElement Save(string name)
    {
      NanoXmlElement result = new NanoXmlElement(name);
      if (!string.IsNullOrWhiteSpace(ContentType))
        result.AddAttribute("mime-type", ContentType);
      result.AddAttribute("name", Extension);
      // Written as "1" only when true; otherwise the attribute is absent.
      if (UpdateDefault)
        result.AddAttribute("updateDefault", "1");
      // Open-with entries are joined with commas, while Client joins its lists with semicolons.
      if (OpenWithList.Count > 0)
        result.AddAttribute("openWith", string.Join(",", OpenWithList));
      return result;
    }
  }
}
