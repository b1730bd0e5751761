/*
 * Writes a shell verb as an XML element with the verb name as an attribute, an optional
 * description attribute and the command line as the element text.
 */
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class VerbCommand: ISaveable
  {
    public VerbCommand(string verb)
    {
      Verb = verb;
    }

    public string Verb { get; }

    public string Description { get; set; }

    public string CommandLine { get; set; }

    public NanoXmlElement Save(string name)
    {
      NanoXmlElement result = new NanoXmlElement(name);
      result.AddAttribute("verb", Verb);
      // A description or command line that is empty or only whitespace is left out entirely.
      if(!string.IsNullOrWhiteSpace(Description))
        result.AddAttribute("desc", Description);
      if(!string.IsNullOrWhiteSpace(CommandLine))
        result.Value = CommandLine;
      return result;
    }
  }
}
