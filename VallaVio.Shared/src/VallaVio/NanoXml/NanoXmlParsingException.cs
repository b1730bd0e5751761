using System;

namespace VallaVio.NanoXml
{
  /// <summary>
  /// Thrown by NanoXmlDocument when the text is not well-formed XML.
  /// </summary>
  public class NanoXmlParsingException : Exception
  {
    public NanoXmlParsingException(string message) : base(message)
    {
    }
  }
}
