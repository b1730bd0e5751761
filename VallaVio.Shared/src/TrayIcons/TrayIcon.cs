/*
 * Puts an icon in the Windows notification area through Shell_NotifyIcon and turns the shell's
 * callback messages into events stored in the component's Events list. The owner form's window
 * handle plus a per-instance id name the icon to the shell, and ProcessWindowMessage takes that
 * window's messages and dispatches mouse, balloon, popup, theme and taskbar-restart notifications.
 * The iconVisible and iconAdded flags let ShowIcon add, version and modify the icon, and add it
 * again after the taskbar is recreated. On Vista and later the extended structure with version 4
 * is used, while older systems take the legacy paths. When default tips are off, popup
 * notifications drive either user handlers or the nested HintWindow, which measures, positions and
 * paints its own hint.
 */
#region using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using Startup;

#endregion

namespace TrayIcons;

#pragma warning disable SYSLIB1054

/// <summary>
///     Class implementing Notification Area icon (AKA Taskbar Notifications Area, AKA
///     System Tray)
/// </summary>
[DefaultProperty("Text")]
[DefaultEvent("MouseDoubleClick")]
public class TrayIcon : Component
{
    /// <summary>
    /// The same string yields the same message id in every process, which is how
    /// TaskbarCreatedMessage matches the shell's broadcast.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto)]
    private static extern int RegisterWindowMessage(string message);

    /// <summary>
    /// Two declarations share one entry point, one per structure class; a class marshals as a
    /// pointer to its fields, and its Size field tells the shell which layout it got.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Bool)]
    [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIcon", CharSet = CharSet.Auto)]
    private static extern bool ShellNotifyIcon(NotifyIconMessage message, NotifyIconData data);

    [return: MarshalAs(UnmanagedType.Bool)]
    [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIcon", CharSet = CharSet.Auto)]
    private static extern bool ShellNotifyIcon(NotifyIconMessage message, NotifyIconDataEx data);

    /// <summary>
    /// Returns an HRESULT; on success the rect holds the icon's screen bounds.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIconGetRect", CharSet = CharSet.Auto)]
    private static extern int ShellNotifyIconGetRect(ref NotifyIconIdentifier identifier, ref NativeMethods.Rect rect);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetForegroundWindow(IntPtr handle);

    #region Fields and Constants

    /// <summary>
    /// Sent as CallbackMessage in ShowIcon, so the shell posts this icon's notifications to the
    /// owner window under this id; ProcessWindowMessage returns false for every other message
    /// besides WM_DESTROY, TaskbarCreated and WM_THEMECHANGED.
    /// </summary>
    private const int CallbackMessageId = 0x0800;

    /// <summary>
    /// Its Handle goes to the shell on each ShowIcon; null sends a zero icon handle.
    /// </summary>
    private Icon icon;

    /// <summary>
    /// Its window handle and iconId identify the icon; while null, ShowIcon, HideIcon, ShowBalloon
    /// and ShowBalloonWithIcon return without doing anything.
    /// </summary>
    private Form ownerForm;

    // keep whether icon is visible - to show it after explorer restarts
    private bool iconVisible;

    // keep whether icon is added to the notification area
    private bool iconAdded;

    /// <summary>
    /// Set once from iconCounter in the constructor and sent as the icon id by FillIdentity and
    /// GetIconPosition.
    /// </summary>
    private int iconId;

    // double-click already fired, suppress the click on button up
    private bool doubleClicked;

    /// <summary>
    /// When set, a right-button release shows this menu and RightClick is not raised.
    /// </summary>
    private ContextMenuStrip contextMenu;

    /// <summary>
    /// Computed once in the constructor; chooses between the NotifyIconDataEx paths with version 4
    /// and the legacy NotifyIconData paths.
    /// </summary>
    private bool isVistaOrLater;

    /// <summary>
    /// When true, over-long icon text, balloon captions and balloon texts are cut; when false they
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    private bool trimLongText;

    private Guid guid;

    /// <summary>
    /// Null until the first popup opens with an owner on Vista or later; destroyed and cleared in
    /// Dispose.
    /// </summary>
    private HintWindow hintWindow;

    private bool useCustomHint;

    /// <summary>
    /// Changed only by OnHintShow and OnHintHide, which return first when ShowDefaultTips is true.
    /// </summary>
    private bool isHintShowing;

    /// <summary>
    /// Last anchor passed to the hint window, reused by UpdateHintPosition.
    /// </summary>
    private Point hintLocation;

    /// <summary>
    /// Static and shared by every instance, so ids run 1, 2, 3 in creation order within the
    /// process.
    /// </summary>
    private static int iconCounter;

    private string iconText = string.Empty;

    /// <summary>
    /// HintWindow draws and measures this text, falling back to iconText when it is null or empty.
    /// </summary>
    private string hintText = string.Empty;

    private bool useLargeIcons = true;

    private bool showDefaultTips = true;

    /// <summary>
    /// Broadcast by the shell when the taskbar is created, which is the signal that earlier icons
    /// are gone.
    /// </summary>
    private static readonly int
        TaskbarCreatedMessage = RegisterWindowMessage("TaskbarCreated");

    #endregion

    #region Events

    /// <summary>
    /// Static keys into the per-instance Events list; the keys are shared across instances, but
    /// each component keeps its own handlers under them.
    /// </summary>
    private static readonly object MouseDownEvent = new();
    private static readonly object MouseMoveEvent = new();
    private static readonly object MouseUpEvent = new();
    private static readonly object MouseClickEvent = new();
    private static readonly object MouseDoubleClickEvent = new();
    private static readonly object BalloonShownEvent = new();
    private static readonly object BalloonClickedEvent = new();
    private static readonly object BalloonHiddenEvent = new();
    private static readonly object HintShownEvent = new();
    private static readonly object HintHiddenEvent = new();
    private static readonly object HintMeasureEvent = new();
    private static readonly object HintPaintEvent = new();
    private static readonly object RightClickEvent = new();

    #endregion

    /// <summary>
    /// Adding to the container makes the container dispose this icon with its other components.
    /// </summary>
    public TrayIcon(IContainer container) : this()
    {
        container.Add(this);
    }

    /// <summary>
    /// Each instance takes the next id from the static counter, so two icons on one owner window
    /// stay distinct.
    /// </summary>
    public TrayIcon()
    {
        iconId = ++iconCounter;
        isVistaOrLater = OsVersion.IsVistaOrLater();
        if (isVistaOrLater)
        {
            // Passes TaskbarCreatedMessage with MSGFLT_ADD to WindowMessageFilter.Change.
            WindowMessageFilter.Change(TaskbarCreatedMessage, MessageConstants.MSGFLT_ADD);
        }
    }

    #region Properties

    [Description("Tray icon text. Should be less than 64 chars")]
    public string IconText
    {
        get { return iconText; }
        set
        {
            // Assigning the current value returns here, so the shell is not sent an unchanged
            // tooltip.
            if (iconText == value)
            {
                return;
            }

            // Values of 128 chars or more are cut or rejected; with TrimLongText a 150-char value
            // becomes its first 124 chars plus "...", 127 chars in all, which fits the 128-char
            // Tooltip buffer with its terminator. Null passes this check unchanged.
            if (value != null && value.Length >= 128)
            {
                if (trimLongText)
                {
                    value = value.Substring(0, 124) + "...";
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", value.Length, "Hint text should be less than 128 chars long");
                }
            }

            iconText = value;
            // A visible icon is modified at once; a hidden one picks up the text the next time
            // ShowIcon runs.
            if (iconVisible)
            {
                ShowIcon();
            }
        }
    }

    [Description("Hint text to be shown in hint when running on Vista+")]
    public string HintText
    {
        get { return hintText; }
        set
        {
            if (hintText == value)
            {
                return;
            }

            // Nothing is sent to the shell; the hint window reads this text each time it measures
            // and paints.
            hintText = value;
        }
    }

    [Description("Tray icon")]
    public Icon Icon
    {
        get { return icon; }
        set
        {
            if (icon == value)
            {
                return;
            }

            icon = value;
            if (iconVisible)
            {
                ShowIcon();
            }
        }
    }

    [Description("Owner form")]
    public Form OwnerForm
    {
        get { return ownerForm; }
        set
        {
            // If IconVisible was set to true before any owner existed, ShowIcon returned early
            // then, so assigning the form here is what adds the icon.
            ownerForm = value;
            if (ownerForm == null)
            {
                return;
            }

            if (iconVisible)
            {
                ShowIcon();
            }
        }
    }

    [Description("Show custom UI instead of standart Hint")]
    public bool UseCustomHint
    {
        get { return useCustomHint; }
        // Chosen at popup time: true raises HintShown and HintHidden, while false uses the
        // built-in HintWindow.
        set { useCustomHint = value; }
    }

    [Description("If the icon is visible")]
    public bool IconVisible
    {
        get { return iconVisible; }
        set
        {
            if (iconVisible == value)
            {
                return;
            }

            // ShowIcon needs OwnerForm; with none, the flag is stored and the icon appears once a
            // form is assigned.
            iconVisible = value;
            if (value)
            {
                ShowIcon();
                return;
            }

            HideIcon();
        }
    }

    [Description("GUID for this icon of this application")]
    public Guid Guid
    {
        get { return guid; }
        // Copied into ItemGuid by FillIdentity on each call to the shell.
        set { guid = value; }
    }

    [Description("Context menu shown when user releases right mouse button on the tray icon")]
    public ContextMenuStrip ContextMenu
    {
        get { return contextMenu; }
        set { contextMenu = value; }
    }

    [DefaultValue(false)]
    [Description("Trim long text in tray icon params if is too long. Will throw exception otherwise")]
    public bool TrimLongText
    {
        get { return trimLongText; }
        set { trimLongText = value; }
    }

    [Description("Use large system icons is it is possible (WinVista or later)")]
    [DefaultValue(true)]
    public bool UseLargeIcons
    {
        get { return useLargeIcons; }
        // Read only when a balloon is built, where it adds LargeIcon to its flags.
        set { useLargeIcons = value; }
    }

    [DefaultValue(true)]
    [Description("Show default tips instead of user-defined UI when running on Vista or later")]
    public bool ShowDefaultTips
    {
        get { return showDefaultTips; }
        set
        {
            // Re-sending through ShowIcon adds or drops the ShowTip flag on a visible icon; the
            // legacy path never sends that flag.
            showDefaultTips = value;
            if (iconVisible)
            {
                ShowIcon();
            }
        }
    }

    [ReadOnly(true)]
    [Browsable(false)]
    public bool IsHintShowing
    {
        // True between a popup open and close handled without default tips, in both custom and
        // built-in hint modes.
        get { return isHintShowing; }
    }

    #endregion

    #region Event accessors

    /// <summary>
    /// Each Add/Remove pair stores the handler in Events under its static key; several handlers on
    /// one key combine, and the matching On method casts the entry back to the delegate type used
    /// here.
    /// </summary>
    public void AddBalloonClicked(EventHandler handler)
    {
        Events.AddHandler(BalloonClickedEvent, handler);
    }

    public void RemoveBalloonClicked(EventHandler handler)
    {
        Events.RemoveHandler(BalloonClickedEvent, handler);
    }

    public void AddRightClick(EventHandler handler)
    {
        Events.AddHandler(RightClickEvent, handler);
    }

    public void RemoveRightClick(EventHandler handler)
    {
        Events.RemoveHandler(RightClickEvent, handler);
    }

    public void AddHintShown(EventHandler<PointEventArgs> handler)
    {
        Events.AddHandler(HintShownEvent, handler);
    }

    public void RemoveHintShown(EventHandler<PointEventArgs> handler)
    {
        Events.RemoveHandler(HintShownEvent, handler);
    }

    public void AddHintHidden(EventHandler handler)
    {
        Events.AddHandler(HintHiddenEvent, handler);
    }

    public void RemoveHintHidden(EventHandler handler)
    {
        Events.RemoveHandler(HintHiddenEvent, handler);
    }

    public void AddHintMeasure(EventHandler<HintMeasureEventArgs> handler)
    {
        Events.AddHandler(HintMeasureEvent, handler);
    }

    public void RemoveHintMeasure(EventHandler<HintMeasureEventArgs> handler)
    {
        Events.RemoveHandler(HintMeasureEvent, handler);
    }

    public void AddHintPaint(EventHandler<HintPaintEventArgs> handler)
    {
        Events.AddHandler(HintPaintEvent, handler);
    }

    public void RemoveHintPaint(EventHandler<HintPaintEventArgs> handler)
    {
        Events.RemoveHandler(HintPaintEvent, handler);
    }

    public void AddBalloonHidden(EventHandler handler)
    {
        Events.AddHandler(BalloonHiddenEvent, handler);
    }

    public void RemoveBalloonHidden(EventHandler handler)
    {
        Events.RemoveHandler(BalloonHiddenEvent, handler);
    }

    public void AddBalloonShown(EventHandler handler)
    {
        Events.AddHandler(BalloonShownEvent, handler);
    }

    public void RemoveBalloonShown(EventHandler handler)
    {
        Events.RemoveHandler(BalloonShownEvent, handler);
    }

    public void AddMouseClick(MouseEventHandler handler)
    {
        Events.AddHandler(MouseClickEvent, handler);
    }

    public void RemoveMouseClick(MouseEventHandler handler)
    {
        Events.RemoveHandler(MouseClickEvent, handler);
    }

    public void AddMouseDoubleClick(MouseEventHandler handler)
    {
        Events.AddHandler(MouseDoubleClickEvent, handler);
    }

    public void RemoveMouseDoubleClick(MouseEventHandler handler)
    {
        Events.RemoveHandler(MouseDoubleClickEvent, handler);
    }

    public void AddMouseDown(MouseEventHandler handler)
    {
        Events.AddHandler(MouseDownEvent, handler);
    }

    public void RemoveMouseDown(MouseEventHandler handler)
    {
        Events.RemoveHandler(MouseDownEvent, handler);
    }

    public void AddMouseMove(MouseEventHandler handler)
    {
        Events.AddHandler(MouseMoveEvent, handler);
    }

    public void RemoveMouseMove(MouseEventHandler handler)
    {
        Events.RemoveHandler(MouseMoveEvent, handler);
    }

    public void AddMouseUp(MouseEventHandler handler)
    {
        Events.AddHandler(MouseUpEvent, handler);
    }

    public void RemoveMouseUp(MouseEventHandler handler)
    {
        Events.RemoveHandler(MouseUpEvent, handler);
    }

    #endregion

    #region Event raising

    private void OnBalloonClicked()
    {
        // ShowIcon runs before the handlers, re-sending the icon's image, tooltip and callback
        // settings to the shell.
        ShowIcon();

        var handler = (EventHandler)Events[BalloonClickedEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// x and y come from the popup notification's WParam in ProcessWindowMessage.
    /// </summary>
    private void OnHintShow(int x, int y)
    {
        // With default tips the shell draws its own tooltip, so neither handlers nor the hint
        // window are involved.
        if (showDefaultTips)
        {
            return;
        }

        isHintShowing = true;
        if (useCustomHint)
        {
            var handler = (EventHandler<PointEventArgs>)Events[HintShownEvent];
            if (handler == null)
            {
                return;
            }

            handler(this, new PointEventArgs(new Point(x, y)));
            return;
        }

        // A new hint window is built on every popup open, in place of the earlier one. If the owner
        // is missing or the system is older, an earlier window is reused.
        if (ownerForm != null && isVistaOrLater)
        {
            hintWindow?.DestroyHandle();
            hintWindow = new HintWindow(IntPtr.Zero, this);
        }

        // The anchor is kept in hintLocation so UpdateHintPosition can move the window back to it
        // later.
        hintWindow.ShowAt(hintLocation = new Point(x, y));
    }

    private void OnHintHide()
    {
        if (showDefaultTips)
        {
            return;
        }

        isHintShowing = false;
        // The same mode switch as in OnHintShow decides whether handlers or the hint window are
        // told to hide.
        if (useCustomHint)
        {
            var handler = (EventHandler)Events[HintHiddenEvent];
            if (handler == null)
            {
                return;
            }

            handler(this, EventArgs.Empty);
        }
        else
        {
            if (hintWindow != null)
            {
                hintWindow.Hide();
            }
        }
    }

    private void OnBalloonHidden()
    {
        // Reached for both balloon hide and balloon timeout, and re-sends the icon settings before
        // handlers run.
        ShowIcon();

        var handler = (EventHandler)Events[BalloonHiddenEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, EventArgs.Empty);
    }

    private void OnBalloonShown()
    {
        var handler = (EventHandler)Events[BalloonShownEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, EventArgs.Empty);
    }

    private void OnMouseClick(MouseEventArgs e)
    {
        var handler = (MouseEventHandler)Events[MouseClickEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, e);
    }

    private void OnMouseDoubleClick(MouseEventArgs e)
    {
        var handler = (MouseEventHandler)Events[MouseDoubleClickEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, e);
    }

    private void OnMouseDown(MouseEventArgs e)
    {
        var handler = (MouseEventHandler)Events[MouseDownEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, e);
    }

    private void OnMouseMove(MouseEventArgs e)
    {
        var handler = (MouseEventHandler)Events[MouseMoveEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, e);
    }

    private void OnMouseUp(MouseEventArgs e)
    {
        var handler = (MouseEventHandler)Events[MouseUpEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, e);
    }

    #endregion

    #region Processing WindowProc for this component

    /// <summary>
    /// A click count of 2 raises MouseDoubleClick and then MouseDown, both with 2 clicks, and sets
    /// doubleClicked so the matching release raises no MouseClick. The event coordinates are always
    /// 0.
    /// </summary>
    private void ProcessMouseDown(ref Message m, MouseButtons buttons, int clicks)
    {
        // Fire double-click first
        if (clicks == 2)
        {
            OnMouseDoubleClick(new MouseEventArgs(buttons, 2, 0, 0, 0));
            doubleClicked = true;
        }

        OnMouseDown(new MouseEventArgs(buttons, clicks, 0, 0, 0));
    }

    private void ProcessMouseMove(ref Message m)
    {
        // The shell callback carries no button state here, so Control.MouseButtons reads the
        // buttons held at this moment.
        OnMouseMove(new MouseEventArgs(Control.MouseButtons, 0, 0, 0, 0));
    }

    /// <summary>
    /// Sequence for a double click: down gives MouseDown and, on release, MouseUp and MouseClick;
    /// the double-click message gives MouseDoubleClick and MouseDown; the next release gives
    /// MouseUp only and clears the flag.
    /// </summary>
    private void ProcessMouseUp(ref Message m, MouseButtons buttons)
    {
        OnMouseUp(new MouseEventArgs(buttons, 0, 0, 0, 0));
        if (!doubleClicked)
        {
            OnMouseClick(new MouseEventArgs(buttons, 0, 0, 0, 0));
        }

        doubleClicked = false;
    }

    /// <summary>
    /// Returns true for messages it consumed and false for those the window should still handle
    /// itself.
    /// </summary>
    public bool ProcessWindowMessage(ref Message m)
    {
        if (m.Msg == 0x0002) // WM_DESTROY
        {
            // Disposing removes the icon while the owner handle is still valid; false lets the
            // window's own destroy handling continue.
            Dispose(true);
            return false;
        }

        if (m.Msg == TaskbarCreatedMessage)
        {
            OnTaskbarCreated();
            return true;
        }

        if (m.Msg == 0x031A) // WM_THEMECHANGED
        {
            OnThemeChanged();
            return true;
        }

        if (m.Msg != CallbackMessageId)
        {
            return false;
        }

        // With version 4 set in ShowIcon, the low word of LParam holds the event and the high word
        // the icon id; for example LParam 0x00010205 gives 0x0205, a right-button release.
        switch ((int)m.LParam & 0xFFFF)
        {
            // Menu-related messages are consumed here without raising any event.
            case 0x0111: // WM_COMMAND
                return true;
            case 0x0117: // WM_INITMENUPOPUP
                return true;
            case 0x0200: // WM_MOUSEMOVE
                ProcessMouseMove(ref m);
                return true;
            case 0x0201: // WM_LBUTTONDOWN
                ProcessMouseDown(ref m, MouseButtons.Left, 1);
                return true;
            case 0x0202: // WM_LBUTTONUP
                ProcessMouseUp(ref m, MouseButtons.Left);
                return true;
            case 0x0203: // WM_LBUTTONDBLCLK
                ProcessMouseDown(ref m, MouseButtons.Left, 2);
                return true;
            case 0x0204: // WM_RBUTTONDOWN
                ProcessMouseDown(ref m, MouseButtons.Right, 1);
                return true;
            case 0x0205: // WM_RBUTTONUP
                // The menu or RightClick comes before MouseUp and MouseClick for the right button.
                ShowContextMenu();
                ProcessMouseUp(ref m, MouseButtons.Right);
                return true;
            case 0x0206: // WM_RBUTTONDBLCLK
                ProcessMouseDown(ref m, MouseButtons.Right, 2);
                return true;
            case 0x0207: // WM_MBUTTONDOWN
                ProcessMouseDown(ref m, MouseButtons.Middle, 1);
                return true;
            case 0x0208: // WM_MBUTTONUP
                ProcessMouseUp(ref m, MouseButtons.Middle);
                return true;
            case 0x0209: // WM_MBUTTONDBLCLK
                ProcessMouseDown(ref m, MouseButtons.Middle, 2);
                return true;
            case 0x0402: // NIN_BALLOONSHOW
                OnBalloonShown();
                return true;
            case 0x0403: // NIN_BALLOONHIDE
                OnBalloonHidden();
                return true;
            // A timeout is reported the same way as a hide, so BalloonHidden covers both.
            case 0x0404: // NIN_BALLOONTIMEOUT
                OnBalloonHidden();
                return true;
            case 0x0405: // NIN_BALLOONUSERCLICK
                OnBalloonClicked();
                return true;
            case 0x0406: // NIN_POPUPOPEN
                // WParam packs the anchor as x in the low word and y in the high word; WParam
                // 0x01F40320 gives x 0x0320 = 800 and y 0x01F4 = 500.
                OnHintShow((int)m.WParam & 0xFFFF, (int)m.WParam >> 16 & 0xFFFF);
                return true;
            case 0x0407: // NIN_POPUPCLOSE
                OnHintHide();
                return true;
            default:
                // Other events under the callback id return false and reach the window's default
                // handling.
                return false;
        }
    }

    #endregion

    #region Processing Tray icon

    private void OnTaskbarCreated()
    {
        // The old taskbar's icon no longer exists, so the flag is cleared and ShowIcon goes
        // through Add and SetVersion again.
        iconAdded = false;
        if (iconVisible)
        {
            // Explorer has been restarted, tray icon is gone
            ShowIcon();
        }
    }

    #endregion

    /// <summary>
    /// All handlers share one args object; whatever Size it holds after the last handler replaces
    /// the measured size.
    /// </summary>
    private void MeasureHint(ref Size size, VisualStyleRenderer renderer)
    {
        var handler = (EventHandler<HintMeasureEventArgs>)Events[HintMeasureEvent];
        if (handler != null)
        {
            var args = new HintMeasureEventArgs(size, renderer);
            handler(this, args);
            size = args.Size;
        }
    }

    /// <summary>
    /// Returns true whenever any handler is attached, whatever it drew, and the hint window then
    /// skips its default text.
    /// </summary>
    private bool PaintHint(Graphics graphics, Size size, VisualStyleRenderer renderer)
    {
        var handler = (EventHandler<HintPaintEventArgs>)Events[HintPaintEvent];
        if (handler != null)
        {
            handler(this, new HintPaintEventArgs(graphics, size, renderer));
            return true;
        }

        return false;
    }

    private void OnThemeChanged()
    {
        // Visual theme has changed, reload the hint renderer
        hintWindow?.InitRenderer();
    }

    /// <summary>
    /// HideIcon runs only with an owner, since the shell needs its handle; clearing ownerForm and
    /// hintWindow makes a second Dispose, such as one after WM_DESTROY, do nothing beyond the base
    /// call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (ownerForm != null)
        {
            HideIcon();
        }

        hintWindow?.DestroyHandle();
        hintWindow = null;

        ownerForm = null;
        base.Dispose(disposing);
    }

    #region Balloons

    /// <summary>
    /// Without an owner it returns silently. A null caption or text throws at its Length check.
    /// </summary>
    public void ShowBalloon(string caption, string text, BalloonIcon balloonIcon, bool noSound = false, bool realtime = false)
    {
        if (ownerForm == null)
        {
            return;
        }

        // With TrimLongText an 80-char caption keeps its first 63 chars; otherwise 64 or more
        // throws.
        if (caption.Length >= 64)
        {
            if (trimLongText)
            {
                caption = caption.Substring(0, 63);
            }
            else
            {
                throw new ArgumentOutOfRangeException("caption", caption.Length, "Caption should be less than 64 chars");
            }
        }

        // Likewise a 300-char text keeps its first 255 chars, and 256 or more throws without
        // trimming.
        if (text.Length >= 256)
        {
            if (trimLongText)
            {
                text = text.Substring(0, 255);
            }
            else
            {
                throw new ArgumentOutOfRangeException("text", text.Length, "Text should be less than 256 chars");
            }
        }

        if (!isVistaOrLater)
        {
            ShowBalloonLegacy(caption, text, balloonIcon, noSound, realtime);
            return;
        }

        // Only the Info flag and the balloon fields are set, so Modify shows the balloon without
        // changing the icon, tooltip or callback.
        var data = new NotifyIconDataEx();
        FillIdentity(ref data);
        data.BalloonTitle = caption;
        data.BalloonText = text;
        data.Flags = NotifyIconFlags.Info;
        if (realtime)
        {
            data.Flags |= NotifyIconFlags.Realtime;
        }

        // The icon kind sets the low bits of InfoFlags; a value outside the listed cases leaves
        // them 0, which is the None icon.
        switch (balloonIcon)
        {
            case BalloonIcon.None:
                data.InfoFlags = BalloonFlags.None;
                break;
            case BalloonIcon.Error:
                data.InfoFlags = BalloonFlags.Error;
                break;
            case BalloonIcon.Info:
                data.InfoFlags = BalloonFlags.Info;
                break;
            case BalloonIcon.Warning:
                data.InfoFlags = BalloonFlags.Warning;
                break;
            case BalloonIcon.User:
                data.InfoFlags = BalloonFlags.User;
                break;
        }

        // RespectQuietTime is added to every balloon.
        data.InfoFlags |= BalloonFlags.RespectQuietTime;
        if (useLargeIcons)
        {
            data.InfoFlags |= BalloonFlags.LargeIcon;
        }

        if (noSound)
        {
            data.InfoFlags |= BalloonFlags.NoSound;
        }

        // The result of the call is not checked; a failure leaves no trace here.
        ShellNotifyIcon(NotifyIconMessage.Modify, data);
    }

    /// <summary>
    /// Shows a balloon with the caller's icon on Vista and later; before Vista it takes the legacy
    /// balloon, where balloonIcon picks a stock icon.
    /// </summary>
    public void ShowBalloonWithIcon(string caption, string text, Icon customIcon, BalloonIcon balloonIcon, bool noSound = false, bool realtime = false)
    {
        if (ownerForm == null)
        {
            return;
        }

        // Trimming here keeps the first 61 chars and appends "...".
        if (caption.Length >= 64)
        {
            if (trimLongText)
            {
                caption = caption.Substring(0, 61) + "...";
            }
            else
            {
                throw new ArgumentOutOfRangeException("caption", caption.Length, "Caption should be less than 64 chars");
            }
        }

        if (text.Length >= 256)
        {
            if (trimLongText)
            {
                // A long text keeps its first 253 chars plus "...".
                text = text.Substring(0, 253) + "...";
            }
            else
            {
                throw new ArgumentOutOfRangeException("text", text.Length, "Text should be less than 256 chars");
            }
        }

        if (!isVistaOrLater)
        {
            ShowBalloonLegacy(caption, text, balloonIcon, noSound, realtime);
            return;
        }

        var data = new NotifyIconDataEx();
        FillIdentity(ref data);
        data.BalloonTitle = caption;
        data.BalloonText = text;
        data.Flags = NotifyIconFlags.Info;
        if (realtime)
        {
            data.Flags |= NotifyIconFlags.Realtime;
        }

        // User tells the shell to take the balloon icon from CustomIcon, which only
        // NotifyIconDataEx carries.
        data.InfoFlags = BalloonFlags.User;
        // A null customIcon throws here.
        data.CustomIcon = customIcon.Handle;
        data.InfoFlags |= BalloonFlags.RespectQuietTime;
        if (useLargeIcons)
        {
            data.InfoFlags |= BalloonFlags.LargeIcon;
        }

        if (noSound)
        {
            data.InfoFlags |= BalloonFlags.NoSound;
        }

        ShellNotifyIcon(NotifyIconMessage.Modify, data);
    }

    /// <summary>
    /// Same flag building as ShowBalloon, sent in the older structure with its smaller Size.
    /// </summary>
    private void ShowBalloonLegacy(string caption, string text, BalloonIcon balloonIcon, bool noSound = false, bool realtime = false)
    {
        var data = new NotifyIconData();
        FillIdentity(ref data);
        data.BalloonTitle = caption;
        data.BalloonText = text;
        data.Flags = NotifyIconFlags.Info;
        if (realtime)
        {
            data.Flags |= NotifyIconFlags.Realtime;
        }

        switch (balloonIcon)
        {
            case BalloonIcon.None:
                data.InfoFlags = BalloonFlags.None;
                break;
            case BalloonIcon.Error:
                data.InfoFlags = BalloonFlags.Error;
                break;
            case BalloonIcon.Info:
                data.InfoFlags = BalloonFlags.Info;
                break;
            case BalloonIcon.Warning:
                data.InfoFlags = BalloonFlags.Warning;
                break;
            case BalloonIcon.User:
                data.InfoFlags = BalloonFlags.User;
                break;
        }

        data.InfoFlags |= BalloonFlags.RespectQuietTime;
        if (useLargeIcons)
        {
            data.InfoFlags |= BalloonFlags.LargeIcon;
        }

        if (noSound)
        {
            data.InfoFlags |= BalloonFlags.NoSound;
        }

        ShellNotifyIcon(NotifyIconMessage.Modify, data);
    }

    #endregion

    public Point GetIconPosition()
    {
        // Shell_NotifyIconGetRect exists from Windows 7 on, so older systems get the current
        // cursor position.
        if (!OsVersion.IsWindows7OrLater())
        {
            return Cursor.Position;
        }

        var identifier = new NotifyIconIdentifier();
        // The shell checks this size against the structure it expects.
        identifier.Size = (uint)Marshal.SizeOf(typeof(NotifyIconIdentifier));
        identifier.WindowHandle = ownerForm.Handle;
        identifier.Id = (uint)iconId;
        var rect = new NativeMethods.Rect();
        // The HRESULT is ignored; if the call fails, the rect stays zeroed and the result is (0,
        // 0).
        ShellNotifyIconGetRect(ref identifier, ref rect);
        return new Point(rect.left, rect.top);
    }

    /// <summary>
    /// Sends SetFocus with the identity fields only; it needs OwnerForm, whose Handle is read in
    /// FillIdentity.
    /// </summary>
    public void SetIconFocus()
    {
        var data = new NotifyIconData();
        FillIdentity(ref data);
        ShellNotifyIcon(NotifyIconMessage.SetFocus, data);
    }

    /// <summary>
    /// Moves a shown custom hint back to where it last opened; it needs the hint window built in
    /// OnHintShow, which a hint shown through UseCustomHint's handlers has not.
    /// </summary>
    public void UpdateHintPosition()
    {
        // These checks match the branch in OnHintShow that builds hintWindow, so past them a hint
        // window exists once a built-in hint has been shown with the current owner.
        if (!isHintShowing || !isVistaOrLater || ownerForm == null || useCustomHint)
        {
            return;
        }

        hintWindow.MoveTo(hintLocation);
    }

    /// <summary>
    /// Both overloads write the same identity; every shell call in this class goes through one of
    /// them, so OwnerForm must be set first.
    /// </summary>
    private void FillIdentity(ref NotifyIconData data)
    {
        data.WindowHandle = ownerForm.Handle;
        data.Id = iconId;
        data.ItemGuid = guid;
    }

    private void FillIdentity(ref NotifyIconDataEx data)
    {
        data.WindowHandle = ownerForm.Handle;
        data.Id = iconId;
        data.ItemGuid = guid;
    }

    /// <summary>
    /// On Vista and later the first call sends Add and SetVersion with the identity only, then
    /// every call sends Modify with the icon, tooltip and callback id.
    /// </summary>
    private void ShowIcon()
    {
        if (ownerForm == null)
        {
            return;
        }

        // Nothing is sent to the shell while the component is hosted in a designer.
        if (DesignMode)
        {
            return;
        }

        if (!isVistaOrLater)
        {
            ShowIconLegacy();
            return;
        }

        var data = new NotifyIconDataEx();
        FillIdentity(ref data);
        if (!iconAdded)
        {
            // NOTIFYICON_VERSION_4
            data.Timeout = 4;
            // If Add or SetVersion fails, iconAdded stays false and the next ShowIcon tries the
            // whole sequence again.
            if (!ShellNotifyIcon(NotifyIconMessage.Add, data))
            {
                return;
            }

            if (!ShellNotifyIcon(NotifyIconMessage.SetVersion, data))
            {
                return;
            }
        }

        // Icon, Tip and Message flags tell the shell which fields to read; the tooltip is at most
        // 127 chars after the IconText check.
        data.Icon = icon == null ? IntPtr.Zero : icon.Handle;
        data.Tooltip = iconText;
        data.CallbackMessage = CallbackMessageId;
        data.Flags = NotifyIconFlags.Message | NotifyIconFlags.Icon | NotifyIconFlags.Tip;
        if (showDefaultTips)
        {
            // Without ShowTip under version 4, the shell leaves the tooltip to the application
            // through the popup notifications.
            data.Flags |= NotifyIconFlags.ShowTip;
        }

        if (!ShellNotifyIcon(NotifyIconMessage.Modify, data))
        {
            return;
        }

        // Set only after Modify succeeds, so a failed Modify leads the next call to send Add
        // again.
        iconAdded = true;
    }

    private void ShowIconLegacy()
    {
        var data = new NotifyIconData();
        FillIdentity(ref data);
        // Add is skipped once the icon exists; only a failed Add stops here. No version is set on
        // this path.
        if (!iconAdded && !ShellNotifyIcon(NotifyIconMessage.Add, data))
        {
            return;
        }

        data.Icon = icon == null ? IntPtr.Zero : icon.Handle;
        data.Tooltip = iconText;
        data.CallbackMessage = CallbackMessageId;
        data.Flags = NotifyIconFlags.Message | NotifyIconFlags.Icon | NotifyIconFlags.Tip;
        if (!ShellNotifyIcon(NotifyIconMessage.Modify, data))
        {
            return;
        }

        iconAdded = true;
    }

    /// <summary>
    /// Returns early when there is no owner or no added icon, so hiding twice sends Delete once.
    /// </summary>
    private void HideIcon()
    {
        if (ownerForm == null)
        {
            return;
        }

        if (!iconAdded)
        {
            return;
        }

        if (!isVistaOrLater)
        {
            HideIconLegacy();
            return;
        }

        var data = new NotifyIconDataEx();
        FillIdentity(ref data);
        ShellNotifyIcon(NotifyIconMessage.Delete, data);
        // Cleared without checking the Delete result.
        iconAdded = false;
    }

    /// <summary>
    /// Repeats HideIcon's checks and sends Delete in the older structure.
    /// </summary>
    private void HideIconLegacy()
    {
        if (ownerForm == null)
        {
            return;
        }

        if (!iconAdded)
        {
            return;
        }

        var data = new NotifyIconData();
        FillIdentity(ref data);
        ShellNotifyIcon(NotifyIconMessage.Delete, data);
        iconAdded = false;
    }

    /// <summary>
    /// Needs OwnerForm when a menu is set, because both the foreground call and GetIconPosition
    /// read its Handle.
    /// </summary>
    private void ShowContextMenu()
    {
        if (contextMenu != null)
        {
            // The owner window is brought forward first; without this a tray menu may stay open
            // after the user clicks elsewhere.
            SetForegroundWindow(ownerForm.Handle);
            // The menu opens at the icon's top-left corner on Windows 7 and later, or at the
            // cursor on older systems.
            contextMenu.Show(GetIconPosition());
            return;
        }

        // RightClick is raised only when no context menu is set.
        var handler = (EventHandler)Events[RightClickEvent];
        if (handler == null)
        {
            return;
        }

        handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Hint window used when default tips and UseCustomHint are both off; it reads the owner's
    /// texts and lets the owner's HintMeasure and HintPaint handlers resize or draw it.
    /// </summary>
    private class HintWindow : ToolTipBase
    {
        /// <summary>
        /// Pixels of padding; PositionAt adds twice this to each dimension.
        /// </summary>
        private const int TextMargin = 4;
        private readonly TrayIcon owner;
        private VisualStyleRenderer renderer;

        public HintWindow(IntPtr handle, TrayIcon owner) : base(handle)
        {
            this.owner = owner;
            InitRenderer();
        }

        /// <summary>
        /// Leaves renderer null when visual styles are off or the tooltip element is undefined, so
        /// painting and measuring fall back to GDI+ with system colours. OnThemeChanged calls it
        /// again after a theme change.
        /// </summary>
        public void InitRenderer()
        {
            if (VisualStyleRenderer.IsSupported &&
                VisualStyleRenderer.IsElementDefined(VisualStyleElement.ToolTip.Standard.Normal))
            {
                renderer = new VisualStyleRenderer(VisualStyleElement.ToolTip.Standard.Normal);
                return;
            }

            renderer = null;
        }

        /// <summary>
        /// BackgroundColor is filled first, so a HintPaint handler draws over a cleared surface.
        /// </summary>
        protected override void OnPaint(Graphics graphics, Size size)
        {
            using (var background = new SolidBrush(BackgroundColor))
            {
                graphics.FillRectangle(background, 0, 0, size.Width, size.Height);
            }

            if (owner.PaintHint(graphics, size, renderer))
            {
                return;
            }

            var text = string.IsNullOrEmpty(owner.hintText) ? owner.iconText : owner.hintText;

            // Without a themed renderer, the system Info colours and the default font stand in for
            // the tooltip style.
            if (renderer == null)
            {
                using (var fill = new SolidBrush(SystemColors.Info))
                {
                    graphics.FillRectangle(fill, new Rectangle(Point.Empty, size));
                }

                using (var textBrush = new SolidBrush(SystemColors.InfoText))
                {
                    graphics.DrawString(
                        text, SystemFonts.DefaultFont, textBrush,
                        new Rectangle(TextMargin, TextMargin, size.Width - TextMargin, size.Height - TextMargin), StringFormat.GenericTypographic
                    );
                }
            }
            else
            {
                renderer.DrawBackground(graphics, new Rectangle(Point.Empty, size));
                renderer.DrawText(
                    graphics, new Rectangle(TextMargin, TextMargin, size.Width - TextMargin, size.Height - TextMargin),
                    text, false, TextFormatFlags.TextBoxControl
                );
            }
        }

        /// <summary>
        /// Measures the text, lets HintMeasure handlers adjust it, adds margins, puts the window
        /// above the anchor and clamps it into the screen's working area. Example: text 120x16
        /// becomes 128x24; anchor (1800, 1050) in a 1920x1040 area moves Y to 1026, then X to 1792
        /// and Y to 1016.
        /// </summary>
        protected override void PositionAt(ref Point location, out Size size)
        {
            var text = string.IsNullOrEmpty(owner.hintText) ? owner.iconText : owner.hintText;

            using (var graphics = Graphics.FromHwnd(Handle))
            {
                if (renderer != null)
                {
                    size = renderer.GetTextExtent(graphics, text, TextFormatFlags.TextBoxControl).Size;
                }
                else
                {
                    // Width 0 places no wrapping limit, so the text is measured on its natural
                    // lines.
                    var measured = graphics.MeasureString(text, SystemFonts.DefaultFont, 0, StringFormat.GenericTypographic);
                    size = new Size((int)measured.Width, (int)measured.Height);
                }
            }

            // Handlers see the bare text size, before the margins are added.
            owner.MeasureHint(ref size, renderer);

            size = new Size(size.Width + TextMargin * 2, size.Height + TextMargin * 2);
            // The hint's bottom edge sits on the anchor point.
            location.Y -= size.Height;

            // The left and top checks come before right and bottom, so a hint larger than the
            // working area ends up aligned to its right and bottom edges.
            var workingArea = Screen.GetWorkingArea(location);
            if (location.X < workingArea.X)
            {
                location.X = workingArea.X;
            }

            if (location.Y < workingArea.Y)
            {
                location.Y = workingArea.Y;
            }

            if (location.X + size.Width > workingArea.Right)
            {
                location.X = workingArea.Right - size.Width;
            }

            if (location.Y + size.Height > workingArea.Bottom)
            {
                location.Y = workingArea.Bottom - size.Height;
            }
        }
    }

    #region WinAPI stuff for NOTIFYICONDATA structure

    /// <summary>
    /// Mirrors the shell's icon identifier; Size must be set to its marshalled size before the
    /// call, as GetIconPosition does.
    /// </summary>
    public struct NotifyIconIdentifier
    {
        public uint Size;
        public IntPtr WindowHandle;
        public uint Id;
        public Guid ItemGuid;
    }

    /// <summary>
    /// Field order follows the native notification structure, and as a class it is passed to
    /// Shell_NotifyIcon as a pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private class NotifyIconData
    {
        /// <summary>
        /// The field initializer runs before any derived constructor, so NotifyIconDataEx can
        /// overwrite this with its larger size.
        /// </summary>
        public int Size = Marshal.SizeOf(typeof(NotifyIconData));
        public IntPtr WindowHandle;
        public int Id;
        public NotifyIconFlags Flags;
        public int CallbackMessage;
        public IntPtr Icon;
        /// <summary>
        /// ByValTStr buffers hold SizeConst chars including the terminator, so Tooltip fits 127
        /// chars, BalloonText 255 and BalloonTitle 63.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Tooltip;
        public NotifyIconState State;
        public int StateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string BalloonText;
        /// <summary>
        /// Also serves as the version value, as ShowIcon sets it before SetVersion.
        /// </summary>
        public int Timeout;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string BalloonTitle;
        public BalloonFlags InfoFlags;
        public Guid ItemGuid;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private class NotifyIconDataEx : NotifyIconData
    {
        /// <summary>
        /// Appended after ItemGuid, so only the larger structure carries the balloon icon handle
        /// used with BalloonFlags.User.
        /// </summary>
        public IntPtr CustomIcon;

        /// <summary>
        /// Replaces the base Size so the shell reads the extra CustomIcon field.
        /// </summary>
        public NotifyIconDataEx() => Size = Marshal.SizeOf(typeof(NotifyIconDataEx));
    }

    [Flags]
    private enum NotifyIconState
    {
        Hidden = 0x00000001,
        SharedIcon = 0x00000002
    }

    /// <summary>
    /// Values sent as the first Shell_NotifyIcon argument; this class sends Add, Modify, Delete,
    /// SetFocus and SetVersion.
    /// </summary>
    private enum NotifyIconMessage
    {
        Add = 0,
        Modify = 1,
        Delete = 2,
        SetFocus = 3,
        SetVersion = 4
    }

    /// <summary>
    /// Each flag tells the shell which structure fields to read on a call.
    /// </summary>
    [Flags]
    private enum NotifyIconFlags
    {
        Message = 0x00000001,
        Icon = 0x00000002,
        Tip = 0x00000004,
        State = 0x00000008,
        Info = 0x00000010,
        Guid = 0x00000020,
        Realtime = 0x00000040,
        ShowTip = 0x00000080
    }

    /// <summary>
    /// The icon kinds are values inside IconMask, not separate bits, so one is set and the other
    /// flags are ORed above it; Warning | LargeIcon | RespectQuietTime = 0x02 | 0x20 | 0x80 = 0xA2.
    /// </summary>
    [Flags]
    private enum BalloonFlags
    {
        None = 0x00000000, // No icon
        Info = 0x00000001, // Information
        Warning = 0x00000002, // Warning
        Error = 0x00000003, // Error
        User = 0x00000004, // User icon
        NoSound = 0x00000010, // Do not play sound
        LargeIcon = 0x00000020, // Use large icon
        RespectQuietTime = 0x00000080, // WinVista or later
        IconMask = 0x0000000f
    }

    #endregion
}
