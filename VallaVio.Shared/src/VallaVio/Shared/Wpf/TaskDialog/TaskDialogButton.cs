/*
 * Describes one task dialog button and also serves as its ICommand: the view binds to its text,
 * details and flags, and executing it forwards the chosen result to the owning
 * TaskDialogViewModel.
 */
using System;
using System.Windows.Input;

namespace VallaVio.Shared.Wpf.TaskDialog
{
    public class TaskDialogButton: PropertyChanger, ICommand
    {
        private string text;
        private string details;
        private bool isDefault;
        private bool isCancel;
        private TaskDialogResult result;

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

        public string Details
        {
            get
            {
                return details;
            }

            set
            {
                details = value;
                OnPropertyChanged(nameof(Details));
            }
        }

        public bool IsDefault
        {
            get
            {
                return isDefault;
            }

            set
            {
                isDefault = value;
                OnPropertyChanged(nameof(IsDefault));
            }
        }

        public bool IsCancel
        {
            get
            {
                return isCancel;
            }

            set
            {
                isCancel = value;
                OnPropertyChanged(nameof(IsCancel));
            }
        }

        /// <summary>
        /// Changing Result raises no PropertyChanged.
        /// </summary>
        public TaskDialogResult Result
        {
            get
            {
                return result;
            }

            set
            {
                result = value;
            }
        }

        internal TaskDialogViewModel ViewModel { get; set; }
        /// <summary>
        /// A handler can compute the result at click time; with several handlers, the last one's
        /// return value is used.
        /// </summary>
        public event Func<TaskDialogButton, TaskDialogResult> Clicked;

        #region ICommand
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                // Only a real change notifies, so command sources re-query CanExecute once per
                // toggle.
                if (isEnabled == value) return;

                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));

                if (CanExecuteChanged != null) CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return IsEnabled;
        }

        public void Execute(object parameter)
        {
            TaskDialogResult tdr;
            if (Clicked != null) tdr = Clicked(this);
            else tdr = Result;

            // ViewModel must be non-null here, so the button has to be attached to a view model
            // before it can be executed.
            ViewModel.OnButtonClick(tdr);
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Buttons start enabled.
        /// </summary>
        private bool isEnabled = true;
        #endregion
    }
}
