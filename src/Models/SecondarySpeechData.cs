/*
 * Mutable struct of three int counts; Clear sets each back to zero, matching a default instance.
 */
namespace Brirelor.Models
{
    public struct SecondarySpeechData
    {
        public int Undefined { get; set; }
        public int Detected { get; set; }
        public int NotDetected { get; set; }

        public void Clear()
        {
            Undefined = 0;
            Detected = 0;
            NotDetected = 0;
        }
    }
}
