namespace Shared.Interops
{
    /// <summary>
    /// Direction of a processed stream: Outbound is the microphone (capture) stream, Inbound the
    /// speaker (render) stream.
    /// </summary>
    public enum EnStreamDirection
    {
        Inbound,
        Outbound,
    }
}
