namespace Shared.Interops
{
    /// <summary>
    /// Physical form of an audio endpoint, the value of PKEY_AudioEndpoint_FormFactor
    /// (mmdeviceapi.h numbering).
    /// </summary>
    public enum EndpointFormFactor
    {
        RemoteNetworkDevice = 0,
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4,
        Headset = 5,
        Handset = 6,
        UnknownDigitalPassthrough = 7,
        SPDIF = 8,
        DigitalAudioDisplayDevice = 9,
        UnknownFormFactor = 10,
    }
}
