/*
 * Static WPF utilities for resolving a command's or event's data object, adjusting native window
 * styles through User32, and walking the visual and logical trees to find children or ancestors of
 * a given type. They also switch the UI language to the user's culture and force every binding in
 * a subtree to push or pull its value. EnumerateVisualDescendents drives both binding updaters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Interop;

using VallaVio.Shared.WinApi;

namespace VallaVio.Shared.Wpf
{
    public static class WpfHelpers
    {
        #region DataContext helpers

        /// <summary>
        /// Resolves in three steps: the source itself if it already is a T, else the DataContext of
        /// a framework element or framework content element if that is a T, else null.
        /// </summary>
        public static T GetDataContext<T>(object source) where T: class
        {
            T t = source as T;
            if (t != null) return t;

            FrameworkElement fe = source as FrameworkElement;
            if (fe != null) return fe.DataContext as T;

            FrameworkContentElement fce = source as FrameworkContentElement;
            if (fce != null) return fce.DataContext as T;

            return null;
        }

        /// <summary>
        /// A non-null command parameter wins and is cast directly, which throws
        /// InvalidCastException when it is not a T; only a null parameter falls back to the
        /// original source.
        /// </summary>
        public static T GetDataContext<T>(this ExecutedRoutedEventArgs e) where T: class
        {
            if (e.Parameter != null)
                return (T)e.Parameter;

            return GetDataContext<T>(e.OriginalSource);
        }

        public static T GetDataContext<T>(this CanExecuteRoutedEventArgs e) where T : class
        {
            if (e.Parameter != null)
                return (T)e.Parameter;

            return GetDataContext<T>(e.OriginalSource);
        }

        public static T GetDataContext<T>(this RoutedEventArgs e) where T : class
        {
            return GetDataContext<T>(e.OriginalSource);
        }
        #endregion

        /// <summary>
        /// The handle is zero until the native window exists, so this has to run after the window
        /// has been created.
        /// </summary>
        public static void ChangeWindowLong(this Window window, WindowLongFlags flags = WindowLongFlags.SystemMenu | WindowLongFlags.RemoveIcon)
        {
            IntPtr windowIntPtr = new WindowInteropHelper(window).Handle;

            // Each of Maximize, Minimize and SystemMenu sets or clears its style bit, so a flag
            // left out removes that part; the default keeps the system menu and strips both
            // caption buttons.
            var windowStyle = (User32.WindowStyles)User32.GetWindowLong(windowIntPtr, User32.WindowLongIndex.GWL_STYLE);
            if ((flags & WindowLongFlags.Maximize) != 0) windowStyle |= User32.WindowStyles.WS_MAXIMIZEBOX;
            else windowStyle &= ~User32.WindowStyles.WS_MAXIMIZEBOX;

            if ((flags & WindowLongFlags.Minimize) != 0) windowStyle |= User32.WindowStyles.WS_MINIMIZEBOX;
            else windowStyle &= ~User32.WindowStyles.WS_MINIMIZEBOX;

            if ((flags & WindowLongFlags.SystemMenu) != 0) windowStyle |= User32.WindowStyles.WS_SYSMENU;
            else windowStyle &= ~User32.WindowStyles.WS_SYSMENU;

            User32.SetWindowLong(windowIntPtr, User32.WindowLongIndex.GWL_STYLE, (uint)windowStyle);

            // The remaining steps run only when RemoveIcon is requested.
            if ((flags & WindowLongFlags.RemoveIcon) == 0) return;

            var windowExStyle = (User32.WindowClassExFlags)User32.GetWindowLong(windowIntPtr, User32.WindowLongIndex.GWL_EXSTYLE);
            // Adds the dialog modal frame extended style; SetWindowPos with DrawFrame then applies
            // the changed frame styles without moving, resizing or reordering the window.
            windowExStyle = windowExStyle | User32.WindowClassExFlags.WS_EX_DLGMODALFRAME;
            User32.SetWindowLong(windowIntPtr, User32.WindowLongIndex.GWL_EXSTYLE, (uint)windowExStyle);

            User32.SetWindowPos(windowIntPtr,
                IntPtr.Zero, 0, 0, 0, 0,
                User32.SetWindowPosFlags.DrawFrame | User32.SetWindowPosFlags.NoMove | User32.SetWindowPosFlags.NoSize | User32.SetWindowPosFlags.NoZOrder);

            // WM_SETICON with wParam 0 and 1 targets the small and big icon, and a zero lParam
            // clears each.
            User32.SendMessage(windowIntPtr, Msgs.WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            User32.SendMessage(windowIntPtr, Msgs.WM_SETICON, new IntPtr(1), IntPtr.Zero);
        }

        // http://stackoverflow.com/questions/3518177/does-a-nice-way-of-resolving-wpf-elements-at-runtime-exist/3519680#3519680
        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            // Depth-first search: each child is tested before its own subtree, and the first match
            // in child order is returned; parent itself is never tested, and null means no match.
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null) child = GetVisualChild<T>(v);
                if (child != null) break;
            }

            return child;
        }

        /// <summary>
        /// Returns the nearest ancestor of type T (never child itself), or null once the visual
        /// tree runs out.
        /// </summary>
        public static T GetVisualParent<T>(DependencyObject child) where T : Visual
        {
            DependencyObject parent = child;

            while (true)
            {
                // Content elements (inlines, paragraphs, flow documents) are not visuals, so
                // VisualTreeHelper cannot walk up from them. The walk follows their logical Parent
                // until it reaches a visual.
                if (parent is FrameworkContentElement)
                {
                    FrameworkContentElement content = (FrameworkContentElement)parent;
                    parent = content.Parent;

                    T res1 = parent as T;
                    if (res1 != null) return res1;

                    continue;
                }

                parent = VisualTreeHelper.GetParent(parent);

                T res = parent as T;
                if (res != null)
                    return res;

                if (parent == null)
                    return null;
            }
        }

        /// <summary>
        /// Same walk over the logical tree; inline elements step through their Parent before
        /// LogicalTreeHelper continues.
        /// </summary>
        public static T GetLogicalParent<T>(DependencyObject child) where T : Visual
        {
            DependencyObject parent = child;

            while (true)
            {
                if (parent is Inline)
                {
                    Inline inline = (Inline)parent;
                    parent = inline.Parent;

                    T res1 = parent as T;
                    if (res1 != null) return res1;

                    continue;
                }

                parent = LogicalTreeHelper.GetParent(parent);

                T res = parent as T;
                if (res != null)
                    return res;

                if (parent == null)
                    return null;
            }
        }

        // http://stackoverflow.com/questions/3205775/change-wpf-application-culture-language-to-local-culture-globally/3665240#3665240
        public static void EnableCurrentUserLocale()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;

            // Replaces the default Language of every FrameworkElement with the current culture's
            // tag, which bindings use when formatting numbers and dates; OverrideMetadata throws
            // if it runs twice for the same type, so this must be called only once.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        public static bool IsDesignMode()
        {
            return false;
        }

        // http://stackoverflow.com/questions/974598/find-all-controls-in-wpf-window-by-type/1202302#1202302
        public static IEnumerable<DependencyObject> EnumerateVisualChildren(this DependencyObject dependencyObject)
        {
            // The child count is re-read on each step because the loop is lazy.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); ++i)
                yield return VisualTreeHelper.GetChild(dependencyObject, i);
        }

        /// <summary>
        /// Lazy pre-order walk: yields the element itself first, then each child's whole subtree in
        /// child order.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateVisualDescendents(this DependencyObject dependencyObject)
        {
            yield return dependencyObject;

            foreach (DependencyObject child in EnumerateVisualChildren(dependencyObject))
                foreach (DependencyObject descendent in EnumerateVisualDescendents(child))
                    yield return descendent;
        }

        // http://stackoverflow.com/questions/6088751/updating-bindings-on-a-usercontrol/8785638#8785638
        public static void UpdateBindingSources(this DependencyObject dependencyObject)
        {
            // For every element in the subtree, each locally set property that carries a binding
            // pushes its current target value to the source; properties without a binding are
            // skipped.
            foreach (DependencyObject depObj in EnumerateVisualDescendents(dependencyObject))
            {
                LocalValueEnumerator localValues = depObj.GetLocalValueEnumerator();

                while (localValues.MoveNext())
                {
                    BindingExpressionBase bindingExpressionBase = BindingOperations.GetBindingExpressionBase(depObj, localValues.Current.Property);
                    if (bindingExpressionBase != null)
                        bindingExpressionBase.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Mirror of UpdateBindingSources: each binding re-reads its source into the target.
        /// </summary>
        public static void UpdateBindingTargets(this DependencyObject dependencyObject)
        {
            foreach (DependencyObject depObj in EnumerateVisualDescendents(dependencyObject))
            {
                LocalValueEnumerator localValues = depObj.GetLocalValueEnumerator();

                while (localValues.MoveNext())
                {
                    BindingExpressionBase bindingExpressionBase = BindingOperations.GetBindingExpressionBase(depObj, localValues.Current.Property);
                    if (bindingExpressionBase != null)
                        bindingExpressionBase.UpdateTarget();
                }
            }
        }
    }
}
