/*
 * Carries an account manager state change to event handlers, optionally with its reason and error
 * code; the values are set only through the constructors.
 */
namespace Brirelor.Models
{
    public class AccountManagerStateChangedEventArgs : ActionResultArgs
    {
        public AccountManagerState State { get; private set; }

        public StateChangeReason Reason { get; private set; }

        public AccountManagerErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Reason and ErrorCode keep the default values of their enum types.
        /// </summary>
        public AccountManagerStateChangedEventArgs(AccountManagerState state)
        {
            State = state;
        }

        public AccountManagerStateChangedEventArgs(AccountManagerState state, StateChangeReason reason, AccountManagerErrorCode errorCode)
        {
            State = state;
            Reason = reason;
            ErrorCode = errorCode;
        }
    }
}
