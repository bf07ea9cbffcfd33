namespace Shared.Interops
{
    /// <summary>
    /// Direction of the audio stream of an endpoint (mmdeviceapi.h).
    /// </summary>
    public enum EDataFlow
    {
        eRender = 0,
        eCapture = 1,
        eAll = 2,
    }
}
