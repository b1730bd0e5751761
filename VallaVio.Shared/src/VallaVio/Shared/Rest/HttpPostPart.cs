/*
 * Base of one part of a multipart body: Disposition and ContentTypeHeader give its headers, and
 * subclasses can extend them, while WriteContent writes the bytes that follow the headers.
 */
using System.IO;

namespace VallaVio.Shared.Rest
{
  /// <summary>
  /// One named part of an HttpPostBuilder body.
  /// </summary>
  public abstract class HttpPostPart
  {
    protected HttpPostPart(string name, string contentType)
    {
      Name = name;
      ContentType = contentType;
    }

    public string Name { get; }
    public string ContentType { get; }

    internal virtual string Disposition
    {
      // The name is put between quotes as it is.
      get { return "form-data; name=\"" + Name + "\""; }
    }

    internal virtual string ContentTypeHeader
    {
      get { return ContentType; }
    }

    internal abstract void WriteContent(Stream stream);
  }
}
