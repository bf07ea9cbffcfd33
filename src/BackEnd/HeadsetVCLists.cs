using System.Collections.Generic;

namespace Brirelor.BackEnd
{
    /// <summary>
    /// Headset lists: the system lists file holds allow_list and block_list, the admin lists also
    /// manual_list.
    /// </summary>
    public class HeadsetVCLists
    {
        public List<ListEntry> allow_list { get; set; }
        public List<ListEntry> block_list { get; set; }
        public List<ListEntry> manual_list { get; set; }

        public class ListEntry
        {
            public string name { get; set; }
        }
    }
}
