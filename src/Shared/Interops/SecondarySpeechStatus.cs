namespace Shared.Interops
{
    /// <summary>
    /// What the engine heard besides the main speaker in one frame.
    /// </summary>
    public enum SecondarySpeechStatus
    {
        NOISE,
        SPEECH,
        NO_SPEECH,
    }
}
