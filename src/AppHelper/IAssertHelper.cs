/*
 * Declares an assertion hook that receives a condition and a message.
 */
namespace Brirelor.AppHelper
{
    public interface IAssertHelper
    {
        void Assert(bool condition, string message);
    }
}
