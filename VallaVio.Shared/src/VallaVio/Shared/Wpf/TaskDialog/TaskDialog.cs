/*
 * Holds the content and buttons of a modal task dialog and shows it through a TaskDialogViewModel,
 * which owns the window. ShowDialog prepares the buttons, creates the view model, blocks in the
 * window's ShowDialog and then returns Result. The view model calls OnWindowClosed to clear the
 * viewModel field, after which the instance can be shown again. Text properties raise
 * PropertyChanged for binding, while Icon pushes a freshly loaded image into an open view model.
 * ShowMessageBox and ShowRenameBox build and show a configured instance in one call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VallaVio.Shared.Wpf.TaskDialog
{
    public class TaskDialog: PropertyChanger
    {
        private string title;
        private string instruction;
        private string text;
        private string checkboxText;
        private bool isCheckboxChecked;
        private TaskDialogIcon icon;
        private bool showEditBox;

        /// <summary>
        /// Non-null only while a dialog from this instance is open; it blocks a second ShowDialog
        /// and lets Icon update the live image.
        /// </summary>
        private TaskDialogViewModel viewModel;

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Instruction
        {
            get
            {
                return instruction;
            }

            set
            {
                instruction = value;
                OnPropertyChanged(nameof(Instruction));
            }
        }

        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool ShowEditBox
        {
            get
            {
                return showEditBox;
            }

            set
            {
                showEditBox = value;
                OnPropertyChanged(nameof(ShowEditBox));
            }
        }

        /// <summary>
        /// Plain auto-property without change notification; ShowRenameBox reads it back after the
        /// dialog closes.
        /// </summary>
        public string EditText { get; set; }

        public bool ShowCommands
        {
            get
            {
                return showCommands;
            }

            set
            {
                showCommands = value;
                OnPropertyChanged(nameof(ShowCommands));
            }
        }

        public List<TaskDialogButton> Buttons
        {
            get
            {
                return buttons;
            }
        }

        public string CheckboxText
        {
            get
            {
                return checkboxText;
            }

            set
            {
                checkboxText = value;
                OnPropertyChanged(nameof(CheckboxText));
            }
        }

        public bool IsCheckboxChecked
        {
            get
            {
                return isCheckboxChecked;
            }

            set
            {
                isCheckboxChecked = value;
                OnPropertyChanged(nameof(IsCheckboxChecked));
            }
        }

        public TaskDialogIcon Icon
        {
            get
            {
                return icon;
            }

            set
            {
                icon = value;

                // No PropertyChanged is raised for Icon; an open dialog is updated by replacing
                // the view model's image.
                if (viewModel != null) viewModel.Image = LoadIcon();
            }
        }

        public event Action<TaskDialog, Uri> HyperlinkClicked;
        public event Func<TaskDialogIcon, Uri> IconResourceResolving;

        private bool showCommands = true;
        private List<TaskDialogButton> buttons = new List<TaskDialogButton>();

        /// <summary>
        /// Starts as Cancel, so ShowDialog reports Cancel unless something sets Result before the
        /// window closes.
        /// </summary>
        internal TaskDialogResult Result { get; set; } = TaskDialogResult.Cancel;

        private BitmapImage LoadIcon()
        {
            // None means no image, so the view model gets null.
            if (icon == TaskDialogIcon.None) return null;

            Uri imgUri;
            // An attached resolver supplies the URI (with several handlers, the last one's return
            // value); otherwise a pack URI into the executing assembly is built with the enum
            // value's name in the file name.
            if (IconResourceResolving != null) imgUri = IconResourceResolving(icon);
            else imgUri = new Uri(string.Format("pack://application:,,,/{0};component/Shared/Wpf/TaskDialog/DialogIcon{1}.png", Assembly.GetExecutingAssembly().GetName().Name, icon));

            BitmapImage iconImage = new BitmapImage();
            // BitmapImage properties must be set between BeginInit and EndInit; loading starts at
            // EndInit.
            iconImage.BeginInit();
            iconImage.UriSource = imgUri;
            iconImage.EndInit();
            return iconImage;
        }

        public TaskDialogResult ShowDialog(Window owner)
        {
            if (viewModel != null) throw new InvalidOperationException("Another task dialog is already shown");

            // With no buttons, a single OK button is added and command-link mode is turned off.
            if (buttons.Count == 0)
            {
                buttons.Add(new TaskDialogButton() { Text = "OK", Result = TaskDialogResult.OK });
                showCommands = false;
            }

            // The button with the lowest Result value becomes the default and the one with the
            // highest becomes cancel; with one button it is both, and on ties the first in the
            // list wins because the comparisons are strict.
            TaskDialogButton min = null, max = null;
            foreach (TaskDialogButton tdb in buttons)
            {
                if (min == null || min.Result > tdb.Result) min = tdb;
                if (max == null || max.Result < tdb.Result) max = tdb;
            }

            if (min != null) min.IsDefault = true;
            if (max != null) max.IsCancel = true;

            viewModel = new TaskDialogViewModel(this, owner, min);
            viewModel.Image = LoadIcon();

            // Blocks until the modal window closes; Result is read afterwards.
            viewModel.Window.ShowDialog();
            return Result;
        }

        internal void OnWindowClosed(TaskDialogViewModel tdvm)
        {
            // Only the view model created by the current ShowDialog may clear the link.
            if (tdvm != viewModel) throw new InvalidOperationException("Model-ViewModel link inpaired.");
            viewModel = null;
        }

        internal bool ParseHyperlinks
        {
            get
            {
                // Hyperlinks are parsed only when someone handles HyperlinkClicked.
                return HyperlinkClicked != null;
            }
        }

        internal void FireHyperlink(Uri uri)
        {
            if (HyperlinkClicked == null) return;
            HyperlinkClicked(this, uri);
        }

        public static TaskDialogResult ShowMessageBox(Window owner, string title, string instruction, string text, TaskDialogIcon icon = TaskDialogIcon.None, TaskDialogResult buttons = TaskDialogResult.OK)
        {
            // Icon is assigned while no view model exists, so the image is loaded later by
            // ShowDialog.
            TaskDialog td = new TaskDialog()
            {
                Title = title,
                Instruction = instruction,
                Text = text,
                Icon = icon,
                showCommands = false
            };

            // d walks the eight lowest bits 1, 2, 4, ... 128, and for each bit set in buttons a
            // button labelled with the enum's name for that value is added; for example, bits 1
            // and 4 yield two buttons in that order, the bit-1 button as default and the bit-4
            // button as cancel.
            int d = 1;
            for (int i = 0; i < 8; i++)
            {
                TaskDialogResult currBtn = (TaskDialogResult)d;

                if ((buttons & currBtn) != 0)
                    td.buttons.Add(new TaskDialogButton() { Text = currBtn.ToString(), Result = currBtn });

                d = d << 1;
            }

            return td.ShowDialog(owner);
        }

        public static bool ShowRenameBox(Window owner, string title, string instruction, string text, ref string editText, TaskDialogIcon icon = TaskDialogIcon.None)
        {
            TaskDialog td = new TaskDialog()
            {
                Title = title,
                Instruction = instruction,
                Text = text,
                Icon = icon,
                showCommands = false,
                showEditBox = true,
                EditText = editText,

                buttons =
                {
                    new TaskDialogButton() { Text = "OK", Result = TaskDialogResult.OK },
                    new TaskDialogButton() { Text = "Cancel", Result = TaskDialogResult.Cancel }
                }
            };

            // editText keeps its incoming value unless the dialog returns OK.
            if (td.ShowDialog(owner) != TaskDialogResult.OK)
                return false;

            editText = td.EditText;
            return true;
        }
    }
}
