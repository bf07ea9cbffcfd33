/*
 * Update view model that adds only a named logger and passes the strategy unchanged to the base
 * constructor.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models.Update;


namespace Brirelor.UI.ViewModels
{
    public class ForceUpdateViewModel : BaseUpdateViewModel
    {
        private readonly ILogger _logger;

        public ForceUpdateViewModel(Strategy strategy) : base(strategy)
        {
            _logger = LogWrapper.GetLogger("ForceUpdateViewModel");
        }
    }
}
