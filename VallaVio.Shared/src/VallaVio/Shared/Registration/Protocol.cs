/*
 * Writes a protocol as an XML element with its description and name as attributes.
 */
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class Protocol: ISaveable
  {
    public Protocol(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public string Description { get; set; }

    public NanoXmlElement Save(string name)
    {
      NanoXmlElement result = new NanoXmlElement(name);
      result.AddAttribute("desc", Description);
      result.AddAttribute("name", Name);

      return result;
    }
  }
}
