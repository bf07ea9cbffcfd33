namespace Brirelor.TestBrirelor.ViewModels
{
    using Brirelor.UI.ViewModels;

    /// <summary>
    /// Defines the <see cref="DeviceViewModel" />
    /// </summary>
    public abstract class DeviceViewModel : BindableBase
    {
        /// <summary>
        /// The Destroy
        /// </summary>
        public abstract void Destroy();
    }
}
