/*
 * Builds an ApplicationDescription from an XML element, applying attributes and child elements in
 * document order. The root supplies common data and executable settings. Each progId child becomes
 * a ProgId with its extensions, protocols and verbs, and each client child becomes a Client whose
 * protocols and capabilities are looked up among the ProgIds already loaded. When no client is
 * loaded, a DefaultAppInfo built from every ProgId is used instead. Subclasses can change how
 * values are read through the virtual Load methods and ProcessString.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using VallaVio.Registerer.Model;
using VallaVio.Registerer.Values;

namespace VallaVio.Registerer
{
  public class ModelLoader
  {
    /// <summary>
    /// The executable description is tied to the same app instance that Result later returns.
    /// </summary>
    public ModelLoader()
    {
      app = new ApplicationDescription();
      app.Executable = new ExecutableDescription(app);
    }

    public virtual void Load(XmlElement root)
    {
      ApplyCommonData(
        ProcessString(root.GetAttribute("name")),
        ProcessString(root.GetAttribute("desc")),
        ProcessString(root.GetAttribute("company")),
        ProcessString(root.GetAttribute("path")));

      // The flags attribute must be present and numeric, since int.Parse throws on the empty
      // string GetAttribute returns for a missing attribute.
      ApplyExecutableData((ExecutableFlags)int.Parse(root.GetAttribute("flags")), LoadResource(root["defaultIcon"]), LoadString(root["friendlyAppName"]), LoadResource(root["taskbarGroupIcon"]), root.GetAttribute("pathExt"));

      // Order matters: a client can only name protocols and extensions of progId elements that
      // appear before it, or FindProtocol and FindExtension throw.
      foreach (XmlNode node in root.ChildNodes)
      {
        if (node.NodeType != XmlNodeType.Element)
          continue;

        XmlElement el = (XmlElement)node;
        if (el.Name == "progId")
          ApplyProgId(LoadProgId(el));
        else if (el.Name == "client")
          ApplyClient(LoadClient(el));
      }

      // fallback mode, if no clients used
      if (app.Clients.Count == 0)
        CreateDefaultInfo();
    }

    /// <summary>
    /// Collects the extensions and protocols of all ProgIds into one Capabilities, so the fallback
    /// registration lists everything the ProgIds declare.
    /// </summary>
    protected virtual void CreateDefaultInfo()
    {
      Capabilities c = new Capabilities();
      c.Description = app;

      foreach (ProgId progId in app.ProgIds)
      {
        c.FileAssociations.AddRange(progId.Extensions);
        c.UrlAssociations.AddRange(progId.Protocols);
      }

      app.AppInfo = new DefaultAppInfo() { Capabilities = c, Description = app };
    }

    protected void ApplyCommonData(string name, string description, string company, string appExePath)
    {
      app.Name = name;
      app.Description = description;
      app.Company = company;
      app.AppPath = appExePath;
    }

    protected void ApplyExecutableData(ExecutableFlags flags, IResource defaultIcon, IString friendlyAppName, IResource taskbarGroupIcon = null, string pathExtensions = null)
    {
      app.Executable.Flags = flags;
      app.Executable.DefaultIcon = defaultIcon;
      app.Executable.FriendlyAppName = friendlyAppName;
      app.Executable.TaskbarGroupIcon = taskbarGroupIcon;
      // A blank or whitespace pathExt attribute leaves the executable's PathExtensions untouched.
      if (!string.IsNullOrWhiteSpace(pathExtensions))
        app.Executable.PathExtensions = pathExtensions;
    }

    protected void ApplyProgId(ProgId progId)
    {
      app.ProgIds.Add(progId);
      // Extensions are also listed as types the executable supports, so they must already be
      // loaded into the ProgId when it is applied.
      app.Executable.SupportedTypes.AddRange(progId.Extensions);
    }

    /// <summary>
    /// Returns the input unchanged by default; it is a hook applied to most attribute and text
    /// values.
    /// </summary>
    protected virtual string ProcessString(string s) => s;

    protected virtual IString LoadString(XmlElement el)
    {
      if (el == null)
        return null;

      // With an index attribute, the text is a module path made into an indirect string reference;
      // without one, the raw inner text is stored as is, not passed through ProcessString.
      if (el.HasAttribute("index"))
        return new StringReference(ProcessString(el.InnerText), int.Parse(el.GetAttribute("index")));

      return new DirectString(el.InnerText);
    }

    protected virtual void ApplyClient(Client client)
    {
      client.Description = app;
      app.Clients.Add(client);
    }

    protected virtual Client LoadClient(XmlElement el)
    {
      Client client = new Client();
      client.ClientType = el.GetAttribute("type");

      client.DefaultIcon = LoadResource(el["defaultIcon"]);

      foreach (XmlNode node in el.ChildNodes)
      {
        if (node.NodeType != XmlNodeType.Element)
          continue;

        XmlElement child = (XmlElement)node;
        if (node.Name == "verb")
          client.Verbs.Add(LoadVerb(child));
      }

      // Names are separated by semicolons and empty entries are dropped, e.g. "http;;ftp" yields
      // http and ftp.
      foreach (string protocolName in el.GetAttribute("protocols").Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        client.Protocols.Add(FindProtocol(protocolName));

      client.Capabilities = LoadCapabilities(el["capabilities"]);

      return client;
    }

    /// <summary>
    /// Returns the first protocol with that exact name, searching the ProgIds in load order.
    /// </summary>
    protected Protocol FindProtocol(string name)
    {
      foreach (ProgId progId in app.ProgIds)
        foreach (Protocol proto in progId.Protocols)
          if (proto.Name == name)
            return proto;

      throw new InvalidOperationException("Protocol not found: " + name);
    }

    protected FileExtension FindExtension(string name)
    {
      foreach (ProgId progId in app.ProgIds)
        foreach (FileExtension ext in progId.Extensions)
          if (ext.Extension == name)
            return ext;

      throw new InvalidOperationException("Extension not found: " + name);
    }

    protected virtual IResource LoadResource(XmlElement el)
    {
      if (el == null)
        return null;

      // Without an index, the text is written as a plain string; with one, it becomes a path,index
      // resource reference.
      if (!el.HasAttribute("index"))
        return new DirectString(ProcessString(el.InnerText));

      return new ResourceReference(ProcessString(el.InnerText), int.Parse(el.GetAttribute("index")));
    }

    protected virtual ProgId LoadProgId(XmlElement el)
    {
      ProgId pId = new ProgId(app);

      pId.Name = ProcessString(el.GetAttribute("name"));
      pId.Description = ProcessString(el.GetAttribute("desc"));
      pId.ProgIdFlags = (ProgIdFlags)int.Parse(el.GetAttribute("flags"));
      pId.EditFlags = (FileTypeAttributeFlags)int.Parse(el.GetAttribute("editFlags"));

      pId.DefaultIcon = LoadResource(el["defaultIcon"]);
      pId.InfoTip = LoadString(el["infoTip"]);
      pId.FriendlyTypeName = LoadString(el["friendlyTypeName"]);

      foreach (XmlNode node in el.ChildNodes)
      {
        if (node.NodeType != XmlNodeType.Element)
          continue;

        XmlElement child = (XmlElement)node;
        if (node.Name == "ext")
        {
          FileExtension ext = LoadFileExtension(child);
          ext.ProgId = pId;
          pId.Extensions.Add(ext);
        }
        else if (node.Name == "proto")
        {
          Protocol proto = LoadProtocol(child);
          proto.ProgId = pId;
          pId.Protocols.Add(proto);
        }
        else if (node.Name == "verb")
          pId.Verbs.Add(LoadVerb(child));
      }

      return pId;
    }

    protected virtual FileExtension LoadFileExtension(XmlElement el)
    {
      FileExtension ext = new FileExtension();
      if (el.HasAttribute("mime-type"))
        ext.ContentType = el.GetAttribute("mime-type");

      ext.Extension = el.GetAttribute("name");
      // The attribute's presence alone sets UpdateDefault, so updateDefault="false" still sets it.
      if (el.HasAttribute("updateDefault"))
        ext.UpdateDefault = true;

      if (el.HasAttribute("openWith"))
        ext.OpenWithList.AddRange(el.GetAttribute("openWith").Split(','));

      return ext;
    }

    protected virtual Protocol LoadProtocol(XmlElement el) =>
      new Protocol
      {
        Description = ProcessString(el.GetAttribute("desc")),
        Name = ProcessString(el.GetAttribute("name"))
      };

    protected virtual VerbCommand LoadVerb(XmlElement el)
    {
      VerbCommand verb = new VerbCommand();
      verb.Verb = el.GetAttribute("verb");

      if (el.HasAttribute("desc"))
        verb.Description = ProcessString(el.GetAttribute("desc"));

      verb.CommandLine = ProcessString(el.InnerText);
      // A blank body falls back to the quoted app path followed by a quoted %1, e.g.
      // "C:\Apps\viewer.exe" "%1"; AppPath is already set because Load applies common data first.
      if (string.IsNullOrWhiteSpace(verb.CommandLine))
        verb.CommandLine = "\"" + app.AppPath + "\" \"%1\"";

      return verb;
    }

    protected virtual Capabilities LoadCapabilities(XmlElement el)
    {
      Capabilities capabilities = new Capabilities();
      capabilities.Description = app;

      // exts and protos are semicolon-separated names resolved against the ProgIds already loaded;
      // an unknown name throws InvalidOperationException.
      foreach (string extName in el.GetAttribute("exts").Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        capabilities.FileAssociations.Add(FindExtension(extName));

      foreach (string protoName in el.GetAttribute("protos").Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        capabilities.UrlAssociations.Add(FindProtocol(protoName));

      return capabilities;
    }

    protected readonly ApplicationDescription app;

    public ApplicationDescription Result => app;
  }
}
