/*
 * Event arguments carrying one bool that is fixed at construction and read through NCSwitch.
 */
using System;

namespace Brirelor.Models
{
    public class NCSwitchChangedArgs : EventArgs
    {
        private bool _ncSwitch;

        public NCSwitchChangedArgs(bool ncSwitch)
        {
            _ncSwitch = ncSwitch;
        }

        public bool NCSwitch => _ncSwitch;
    }
}
