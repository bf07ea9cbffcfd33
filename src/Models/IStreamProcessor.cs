using Shared.Interops;

namespace Brirelor.Models
{
    /// <summary>
    /// Records a stream direction to four files: the source, before and after noise cancellation,
    /// and the sink.
    /// </summary>
    public interface IStreamProcessor
    {
        void StartRecording(EnStreamDirection dir, string source, string beforeNc, string afterNc, string sink);

        void StopRecording(EnStreamDirection dir);
    }
}
