/*
 * Adds, removes and checks named values under the current user's Run registry key. Each method
 * returns false if that key cannot be opened.
 */
namespace Startup;

using Microsoft.Win32;

public static class StartupRegistry{private const string RunKeyPath="SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";public static bool AddStartupEntry(string path,string name){RegistryKey key=Registry.CurrentUser.OpenSubKey(RunKeyPath,true);if(key==null){return false;}
key.SetValue(name,path,RegistryValueKind.String);key.Close();return true;}
/// <summary>
/// DeleteValue is told not to throw, so removing a name that is not there still returns true.
/// </summary>
public static bool RemoveStartupEntry(string name){RegistryKey key=Registry.CurrentUser.OpenSubKey(RunKeyPath,true);if(key==null){return false;}
key.DeleteValue(name,false);key.Close();return true;}
/// <summary>
/// Only checks that the value is present; the stored path is not compared with anything.
/// </summary>
public static bool HasStartupEntry(string name){RegistryKey key=Registry.CurrentUser.OpenSubKey(RunKeyPath);if(key==null){return false;}
bool exists=key.GetValue(name)!=null;key.Close();return exists;}}
