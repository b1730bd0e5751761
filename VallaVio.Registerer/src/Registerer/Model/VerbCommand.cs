/*
 * Writes one shell verb as a subkey of the given shell key, with optional display text and a
 * command subkey whose default value holds CommandLine.
 */
using System;
using Microsoft.Win32;

namespace VallaVio.Registerer.Model
{
  public class VerbCommand
  {
    public string Verb { get; set; }
    public string Description { get; set; }
    public string CommandLine { get; set; }

    public void Write(RegistryKey root)
    {
      using (RegistryKey verb = root.CreateOrOpen(Verb, true))
      {
        if (!String.IsNullOrWhiteSpace(Description))
          verb.SetValue("", Description, RegistryValueKind.String);

        using (RegistryKey command = verb.CreateSubKey("command"))
          command.SetValue("", CommandLine, RegistryValueKind.String);
      }
    }
  }
}
