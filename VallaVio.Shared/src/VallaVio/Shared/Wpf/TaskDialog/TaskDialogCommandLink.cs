/*
 * Button control for command-link style dialog entries, exposing Text, Details and Icon as
 * dependency properties for its template. HasDetails is a read-only dependency property kept in
 * step with Details by a change callback, so a template can react to whether there is detail text.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace VallaVio.Shared.Wpf.TaskDialog
{
    internal class TaskDialogCommandLink: ButtonBase
    {
        public string Text
        {
            get
            {
                return GetValue(TextProperty) as string;
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }
        public string Details
        {
            get
            {
                return GetValue(DetailsProperty) as string;
            }

            set
            {
                SetValue(DetailsProperty, value);
            }
        }
        /// <summary>
        /// Runs on every Details change; HasDetails becomes true only for text containing a
        /// non-whitespace character, so null, "" or "  " all give false.
        /// </summary>
        private static void Details_PropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TaskDialogCommandLink tdcl = dependencyObject as TaskDialogCommandLink;
            if (tdcl == null) return;

            tdcl.SetValue(HasDetailsPropertyKey, !string.IsNullOrWhiteSpace(e.NewValue as string));
        }

        public BitmapSource Icon
        {
            get
            {
                return GetValue(IconProperty) as BitmapSource;
            }

            set
            {
                SetValue(IconProperty, value);
            }
        }

        public bool HasDetails
        {
            get
            {
                return (bool)GetValue(HasDetailsProperty);
            }

            // The setter writes through the private key, so only this class can change the value.
            set
            {
                SetValue(HasDetailsPropertyKey, value);
            }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TaskDialogCommandLink));
        public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(string), typeof(TaskDialogCommandLink), new PropertyMetadata(Details_PropertyChanged));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(BitmapSource), typeof(TaskDialogCommandLink));

        /// <summary>
        /// Must stay above HasDetailsProperty: static fields initialize in text order, and the
        /// public property is read from this key.
        /// </summary>
        private static readonly DependencyPropertyKey HasDetailsPropertyKey = DependencyProperty.RegisterReadOnly("HasDetails", typeof(bool), typeof(TaskDialogCommandLink), new PropertyMetadata());
        public static readonly DependencyProperty HasDetailsProperty = HasDetailsPropertyKey.DependencyProperty;
    }
}
