using Brirelor.BackEnd;

namespace Brirelor.Models
{
    public static class PlanModeExtensions
    {
        /// <summary>
        /// The plan type of the account's mode, numbered as the plan modes of the page data; null
        /// when the server sent none.
        /// </summary>
        public static int? GetPlanType(this UserProfileInfo.PlanMode mode)
        {
            return mode?.plan_type;
        }
    }
}
