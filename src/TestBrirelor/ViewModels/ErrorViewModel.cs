/*
 * Device view model that only records whether the device is in use, fixed at construction; Destroy
 * has nothing to release.
 */
namespace Brirelor.TestBrirelor.ViewModels
{
    /// <summary>
    /// Defines the <see cref="ErrorViewModel" />
    /// </summary>
    internal class ErrorViewModel : DeviceViewModel
    {
        public bool IsInUse
        {
            get;
            private set;
        }
        public ErrorViewModel(bool isInUse=false) 
        {
            IsInUse = isInUse;
        }

        public override void Destroy()
        {
        }
    }
}
