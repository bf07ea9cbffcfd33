namespace Shared.Interops
{
    /// <summary>
    /// The COM result codes the program compares against. Any other code a call returns is kept
    /// as its numeric value (cast from int).
    /// </summary>
    public enum HRESULT : int
    {
        S_OK = 0,
        S_FALSE = 1,
        /// <summary>
        /// The audio endpoint device has been unplugged, or reconfigured, disabled or removed.
        /// </summary>
        AUDCLNT_E_DEVICE_INVALIDATED = unchecked((int)0x88890004),
    }
}
