/*
 * Base for view models whose property setters call RaisePropertyChanged so that bound views reread
 * the value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// Base of the bindable objects: raises <see cref="PropertyChanged"/>.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without an argument, the compiler passes the calling member's name, so a setter
        /// may call it bare.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
