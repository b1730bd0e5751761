/*
 * Collects named parts and, when the request is built, writes them one after another into a
 * multipart/form-data body in memory. Each part gets a boundary line, its Content-Disposition and
 * Content-Type headers, a blank line, its content and a CRLF; a boundary line ending in "--"
 * closes the body. The finished bytes go to SimplePostData, which sets the headers and writes the
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace VallaVio.Shared.Rest
{
  /// <summary>
  /// A multipart/form-data body made of named parts, written to the request when it is sent.
  /// </summary>
  public class HttpPostBuilder: IPostData
  {
    /// <summary>
    /// A new GUID for each builder gives a boundary that is unlikely to turn up inside the content.
    /// </summary>
    private readonly string boundary = "----VallaVioBoundary" + Guid.NewGuid().ToString("N");
    private readonly List<HttpPostPart> parts = new List<HttpPostPart>();

    public void Add(HttpPostPart part)
    {
      parts.Add(part);
    }

    public void BuildRequest(HttpWebRequest request)
    {
      MemoryStream body = new MemoryStream();
      foreach (HttpPostPart part in parts)
      {
        WriteText(body, "--" + boundary + "\r\nContent-Disposition: " + part.Disposition +
          "\r\nContent-Type: " + part.ContentTypeHeader + "\r\n\r\n");
        part.WriteContent(body);
        WriteText(body, "\r\n");
      }
      WriteText(body, "--" + boundary + "--\r\n");

      // Building the whole body first gives the exact length that SimplePostData sets as
      // ContentLength.
      new SimplePostData(body.ToArray(), "multipart/form-data; boundary=" + boundary).BuildRequest(request);
    }

    private static void WriteText(Stream stream, string text)
    {
      byte[] bytes = Encoding.UTF8.GetBytes(text);
      stream.Write(bytes, 0, bytes.Length);
    }
  }
}
