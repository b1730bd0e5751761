/*
 * Gives a WinForms text box a cue banner by sending SetCueBannerMessage to its native handle
 * through user32's SendMessage, with the text marshalled as a UTF-16 string.
 */
#region using directives

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace TrayIcons;

public static class TextBoxHelper
{
    private const uint CueBannerMessageBase = 0x1500;
    private const uint SetCueBannerMessage = 0x1501;

    [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, // handle to destination window
        uint Msg, // message
        uint wParam, // first message parameter
        [MarshalAs(UnmanagedType.LPWStr)] string lParam // second message parameter
    );

    /// <summary>
    /// Reading textBox.Handle creates the native control if it does not exist yet, so the message
    /// has a real window to reach.
    /// </summary>
    public static void SetCueBanner(TextBox textBox, string cueText)
    {
        SendMessage(textBox.Handle, SetCueBannerMessage, 0, cueText);
    }
}
