/*
 * Bit flags that select window chrome changes, such as removing the icon.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;

namespace VallaVio.Shared.Wpf
{
  [Flags]
  public enum WindowLongFlags
  {
    Minimize = 1,
    Maximize = 2,
    SystemMenu = 4,
    RemoveIcon = 8
  }
}
