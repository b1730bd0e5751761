/*
 * Writes a prepared byte array as the whole request body, with its MIME type as the Content-Type
 * header.
 */
using System.IO;
using System.Net;

namespace VallaVio.Shared.Rest
{
  /// <summary>
  /// A raw request body of one MIME type.
  /// </summary>
  internal class SimplePostData: IPostData
  {
    private readonly byte[] data;
    private readonly string mimeType;

    public SimplePostData(byte[] data, string mimeType)
    {
      this.data = data;
      this.mimeType = mimeType;
    }

    public void BuildRequest(HttpWebRequest request)
    {
      request.ContentType = mimeType;
      // Both headers are set before GetRequestStream, because HttpWebRequest does not allow them
      // to change once the request stream is open.
      request.ContentLength = data.Length;
      using (Stream stream = request.GetRequestStream())
        stream.Write(data, 0, data.Length);
    }
  }
}
