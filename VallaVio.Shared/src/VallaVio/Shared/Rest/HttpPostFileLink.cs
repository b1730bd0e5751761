using System.IO;

namespace VallaVio.Shared.Rest
{
  /// <summary>
  /// A file part. The file is read only when the request is built, so it is sent as it is then.
  /// </summary>
  public class HttpPostFileLink: HttpPostPart
  {
    private readonly string path;
    private readonly string fileName;

    /// <summary>
    /// fileName is the name given to the server; null sends the file's own name.
    /// </summary>
    public HttpPostFileLink(string name, string contentType, string path, string fileName): base(name, contentType)
    {
      this.path = path;
      this.fileName = fileName ?? Path.GetFileName(path);
    }

    internal override string Disposition
    {
      get { return base.Disposition + "; filename=\"" + fileName.Replace("\"", "%22") + "\""; }
    }

    internal override void WriteContent(Stream stream)
    {
      using (FileStream file = File.OpenRead(path))
        file.CopyTo(stream);
    }
  }
}
