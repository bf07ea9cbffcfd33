/*
 * Shows a UI overlay through a bindable Visibility value. Enable makes it visible and returns the
 * same instance, and Dispose hides it, so it can be used in a using statement that hides the
 * overlay when the block ends.
 */
using System;
using System.Windows;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Models
{
    public class SmokescreenModel : BindableBase, IDisposable
    {
        public SmokescreenModel()
        {
        }

        /// <summary>
        /// The overlay starts hidden and is never collapsed by this class.
        /// </summary>
        private Visibility _visibility = Visibility.Hidden;

        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                // Change notification is raised on every set, even when the value is the same.
                RaisePropertyChanged("Visibility");
            }
        }


        public SmokescreenModel Enable()
        {
            Visibility = Visibility.Visible;
            return this;
        }

        public void Dispose()
        {
            Visibility = Visibility.Hidden;
        }
    }
}
