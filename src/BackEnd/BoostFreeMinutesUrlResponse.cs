/*
 * Carries a single url string, named in lowercase like the other back-end response fields.
 */
namespace Brirelor.BackEnd
{
    public class BoostFreeMinutesUrlResponse
    {
        public string url { get; set; }
    }
}
