/*
 * Holds one extension or protocol entry, with its description and tag, for ExtensionRegisterer.
 */
using System;

namespace VallaVio.Shared
{
  public class ExtensionRegistererItem
  {
    private readonly String extension;
    private readonly String description;
    private readonly String tag;

    public ExtensionRegistererItem(String extension, String description, String tag)
    {
      // Lowercased with the current culture, so entries that differ only in case are written the
      // same way.
      this.extension = extension.ToLower();
      this.description = description;
      this.tag = tag;
    }

    public String Ext
    {
      get { return extension; }
    }

    public String Tag
    {
      get { return tag; }
    }

    public String Description
    {
      get { return description; }
    }
  }
}
