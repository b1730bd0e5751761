/*
 * A text part whose value is encoded with the given encoding. The encoding's web name is added as
 * the charset, so the server can decode the bytes that were written.
 */
using System.IO;
using System.Text;

namespace VallaVio.Shared.Rest
{
  /// <summary>
  /// A text part, sent in the given encoding.
  /// </summary>
  public class HttpPostString: HttpPostPart
  {
    private readonly string value;
    private readonly Encoding encoding;

    public HttpPostString(string name, string contentType, string value, Encoding encoding): base(name, contentType)
    {
      this.value = value;
      this.encoding = encoding;
    }

    internal override string ContentTypeHeader
    {
      // "application/xml" with Encoding.UTF8 gives "application/xml; charset=utf-8".
      get { return ContentType + "; charset=" + encoding.WebName; }
    }

    internal override void WriteContent(Stream stream)
    {
      // GetBytes writes no byte order mark, so the part holds only the text itself.
      byte[] bytes = encoding.GetBytes(value);
      stream.Write(bytes, 0, bytes.Length);
    }
  }
}
