/*
 * Base class giving subclasses an INotifyPropertyChanged event; OnPropertyChanged defaults the
 * name to the calling member, and the event fires only when handlers are attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VallaVio.Shared.Wpf
{
    public class PropertyChanger: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Forces specified property changed reaction.
        /// </summary>
        /// <param name="propertyName">Property name, compiler checked.</param>
        public void ForcePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Detaches every PropertyChanged handler at once.
        /// </summary>
        public void ResetDelegates()
        {
            PropertyChanged = null;
        }
    }
}
