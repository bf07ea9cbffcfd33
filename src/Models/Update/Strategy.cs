/*
 * Names the update strategies; Default is 0 and Force is 1.
 */
namespace Brirelor.Models.Update
{
    public enum Strategy
    {
        Default,

        Force
    }
}
