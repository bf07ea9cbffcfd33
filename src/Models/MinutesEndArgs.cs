/*
 * Event arguments holding a list of int offsets; Offsets returns the same list reference the
 * constructor received.
 */
using System;
using System.Collections.Generic;

namespace Brirelor.Models
{
    public class MinutesEndArgs:EventArgs
    {
        private List<int> _offsets;

        public List<int> Offsets => _offsets;

        public MinutesEndArgs(List<int> offsets)
        {
            _offsets = offsets;
        }
    }
}
