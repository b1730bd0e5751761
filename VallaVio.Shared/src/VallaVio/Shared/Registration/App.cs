/*
 * Describes an application's registration: four required strings, optional flags, icon and name
 * references, path extensions, and lists of ProgIds and Clients. Save checks the whole object
 * before writing anything. Every ProgId must have at least one verb. Every file extension and URL
 * protocol a Client claims must be declared by some ProgId. Only then does it build one element:
 * attributes for the scalar values, then child elements for the references, ProgIds and Clients,
 * in that order.
 */
using System;
using System.Collections.Generic;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class App : ISaveable
  {
    public List<ProgId> ProgIds { get; } = new List<ProgId>();
    public List<Client> Clients { get; } = new List<Client>();

    /// <summary>
    /// Whitespace-only text is rejected like null, so "  " for any argument throws
    /// ArgumentNullException.
    /// </summary>
    public App(string company, string name, string description, string appPath)
    {
      if (string.IsNullOrWhiteSpace(company))
        throw new ArgumentNullException("company");

      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException("name");

      if (string.IsNullOrWhiteSpace(description))
        throw new ArgumentNullException("description");

      if (string.IsNullOrWhiteSpace(appPath))
        throw new ArgumentNullException("appPath");

      Company = company;
      Description = description;
      AppPath = appPath;
      Name = name;
    }

    public string Company { get; }
    public string Name { get; }
    public string Description { get; }
    public string AppPath { get; }
    public string PathExtensions { get; set; }

    public ExecutableFlags Flags { get; set; }

    public Reference DefaultIcon { get; set; }
    public Reference FriendlyAppName { get; set; }
    public Reference TaskbarGroupIcon { get; set; }

    /// <summary>
    /// All checks run before the element is created, so a failed check throws
    /// InvalidOperationException and no partial element is returned.
    /// </summary>
    public NanoXmlElement Save(string name)
    {
      // validation first
      foreach (ProgId progId in ProgIds)
        if (progId.Verbs.Count == 0)
          throw new InvalidOperationException("No verbs for progID " + progId.Name);

      foreach (Client client in Clients)
      {
        // A linear search over every ProgId's extensions: a client claiming ".txt" passes if any
        // one ProgId lists ".txt", and otherwise throws.
        foreach (var ext in client.FileAssociations)
        {
          bool found = false;
          foreach (ProgId progId in ProgIds)
          {
            foreach (var fileExt in progId.Extensions)
              if (fileExt.Extension == ext)
              {
                found = true;
                break;
              }

            if (found)
              break;
          }

          if (!found)
            throw new InvalidOperationException("Extension " + ext + " not found in registered ProgIDs.");
        }


        // Same search for protocols, matched by the registered protocol's Name.
        foreach (var protocol in client.UrlAssociations)
        {
          bool found = false;
          foreach (ProgId progId in ProgIds)
          {
            foreach (var regProtocol in progId.Protocols)
              if (regProtocol.Name == protocol)
              {
                found = true;
                break;
              }

            if (found)
              break;
          }

          if (!found)
            throw new InvalidOperationException("Protocol " + protocol + " not found in registered ProgIDs.");
        }
      }

      NanoXmlElement res = new NanoXmlElement(name);
      res.AddAttribute("company", Company);
      res.AddAttribute("name", Name);
      res.AddAttribute("desc", Description);
      res.AddAttribute("path", AppPath);
      // Flags is written as its integer value, not as enum names.
      res.AddAttribute("flags", (int)Flags);

      if (DefaultIcon != null)
        res.AppendChild(DefaultIcon.Save("defaultIcon"));

      if (FriendlyAppName != null)
        res.AppendChild(FriendlyAppName.Save("friendlyAppName"));

      if (TaskbarGroupIcon != null)
        res.AppendChild(TaskbarGroupIcon.Save("taskbarGroupIcon"));

      // pathExt is written only when it has non-whitespace text.
      if(!string.IsNullOrWhiteSpace(PathExtensions))
        res.AddAttribute("pathExt", PathExtensions);

      // ProgIds are appended before Clients, after any reference children, so child order follows
      // this method's order.
      foreach (ProgId progId in ProgIds)
        res.AppendChild(progId.Save("progId"));

      foreach (Client client in Clients)
        res.AppendChild(client.Save("client"));

      return res;
    }
  }
}
