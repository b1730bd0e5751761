/*
 * Models a programmatic identifier and writes it under a root key together with the extensions and
 * protocols that point to it. Write first fills the ProgId key with the description, marker
 * values, friendly name, icon, EditFlags, info tip, shell verbs and Application details. It then
 * writes each extension and protocol under the same root key, beside the ProgId key. Remove
 * deletes only the ProgId's own subtree and leaves extension and protocol keys in place.
 */
using System;
using System.Collections.Generic;
using VallaVio.Registerer.Values;
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  [Flags]
  public enum ProgIdFlags
  {
    IsShortcut = 1,
    NeverShowExt = 2,
    NoOpenWith = 4
  }

  /// <summary>
  /// Bit values stored together as one DWORD in the EditFlags value; None means no value is
  /// written.
  /// </summary>
  [Flags]
  public enum FileTypeAttributeFlags
  {
    None = 0,
    Exclude = 0x0001,
    Show = 0x0002,
    HasExtension = 0x0004,
    NoEdit = 0x0008,
    NoRemove = 0x0010,
    NoNewVerb = 0x0020,
    NoEditVerb = 0x0040,
    NoRemoveVerb = 0x0080,
    NoEditDesc = 0x0100,
    NoEditIcon = 0x0200,
    NoEditDflt = 0x0400,
    NoEditVerbCmd = 0x0800,
    NoEditVerbExe = 0x1000,
    NoDDE = 0x2000,
    NoEditMIME = 0x8000,
    OpenIsSafe = 0x10000,
    AlwaysUnsafe = 0x20000,
    NoRecentDocs = 0x100000,
    SafeForElevation = 0x200000,
    AlwaysUseDirectInvoke = 0x400000
  }

  public class ProgId
  {
    public string Name { get; set; }
    public string Description { get; set; }
    public ProgIdFlags ProgIdFlags { get; set; }
    public IString FriendlyTypeName { get; set; }
    public IResource DefaultIcon { get; set; }
    public FileTypeAttributeFlags EditFlags { get; set; }
    public IString InfoTip { get; set; }
    public List<VerbCommand> Verbs { get; } = new List<VerbCommand>();
    public List<FileExtension> Extensions { get; } = new List<FileExtension>();
    public List<Protocol> Protocols { get; } = new List<Protocol>();

    public ApplicationDescription ApplicationDescription { get; }

    /// <summary>
    /// Internal, so ProgIds are created only inside this assembly; ApplicationDescription is fixed
    /// here, and Write skips the Application subkey when it is null.
    /// </summary>
    internal ProgId(ApplicationDescription applicationDescription)
    {
      ApplicationDescription = applicationDescription;
    }

    public void Write(RegistryKey rootKey)
    {
      using (RegistryKey name = rootKey.CreateOrOpen(Name, true))
      {
        if (!String.IsNullOrWhiteSpace(Description))
          name.SetValue("", Description, RegistryValueKind.String);

        if ((ProgIdFlags & ProgIdFlags.IsShortcut) != 0)
          name.SetValue("IsShortcut", "", RegistryValueKind.String);

        if ((ProgIdFlags & ProgIdFlags.NeverShowExt) != 0)
          name.SetValue("NeverShowExt", "", RegistryValueKind.String);

        if ((ProgIdFlags & ProgIdFlags.NoOpenWith) != 0)
          name.SetValue("NoOpenWith", "", RegistryValueKind.String);


        if (FriendlyTypeName != null)
          FriendlyTypeName.Write(name, "FriendlyTypeName");

        if (DefaultIcon != null)
        {
          using (RegistryKey icon = name.CreateSubKey("DefaultIcon"))
            DefaultIcon.Write(icon, "");
        }

        // Cast to int for a DWORD, e.g. Show | HasExtension (0x2 | 0x4) stores 6.
        if (EditFlags != 0)
          name.SetValue("EditFlags", (int)EditFlags, RegistryValueKind.DWord);

        if (InfoTip != null)
          InfoTip.Write(name, "InfoTip");

        // The shell subkey is created even when there are no verbs, and each verb adds its own
        // subkey under it.
        using (RegistryKey shell = name.CreateOrOpen("shell", true))
        {
          foreach (var verb in Verbs)
            verb.Write(shell);
        }

        if (ApplicationDescription != null)
        {
          using (RegistryKey app = name.CreateSubKey("Application"))
          {
            app.SetValue("ApplicationCompany", ApplicationDescription.Company, RegistryValueKind.String);
            app.SetValue("ApplicationDescription", ApplicationDescription.Description, RegistryValueKind.String);
            app.SetValue("ApplicationName", ApplicationDescription.Name, RegistryValueKind.String);
          }
        }
      }

      // Extensions and protocols are written after the ProgId key is closed, directly under
      // rootKey rather than inside the ProgId key.
      foreach (var extension in Extensions)
        extension.Write(rootKey);

      foreach (var protocol in Protocols)
        protocol.Write(rootKey);
    }

    /// <summary>
    /// Passing false makes a missing ProgId key no error.
    /// </summary>
    public void Remove(RegistryKey rootKey)
    {
      rootKey.DeleteSubKeyTree(Name, false);
    }
  }
}
