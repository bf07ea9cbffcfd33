namespace Brirelor.BackEnd
{
    /// <summary>
    /// Where the headset system lists file is and the checksum of its current version.
    /// </summary>
    public class HeadsetVCListInfo
    {
        public string url { get; set; }
        public ListFileInfo info { get; set; }

        public class ListFileInfo
        {
            public string sha256_checksum { get; set; }
        }
    }
}
