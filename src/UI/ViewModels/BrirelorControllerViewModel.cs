namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// The data of the background voice removal indicator (PncIndicator).
    /// </summary>
    public class BrirelorControllerViewModel : BindableBase
    {
        public PNCViewModel PNCViewModel { get; } = new PNCViewModel();
    }
}
