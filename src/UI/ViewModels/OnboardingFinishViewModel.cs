/*
 * Empty view model with no state; its constructor does nothing.
 */
namespace Brirelor.UI.ViewModels
{
    public class OnboardingFinishViewModel
    {
        public OnboardingFinishViewModel()
        { }
    }
}
