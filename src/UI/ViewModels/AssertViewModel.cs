/*
 * Holds an assertion message and stack trace for display, and raises change notifications when
 * either is replaced after construction.
 */
namespace Brirelor.UI.ViewModels
{
    public class AssertViewModel : BindableBase
    {
        private string _message;
        private string _stackTrace;

        public AssertViewModel(string  message, string stackTrace)
        {
            // The constructor sets the fields directly, so construction raises no PropertyChanged;
            // a view bound afterwards reads these values on its first get.
            _message = message;
            _stackTrace = stackTrace;
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        public string StackTrace
        {
            get
            {
                return _stackTrace;
            }
            set
            {
                if (_stackTrace != value)
                {
                    _stackTrace = value;
                    RaisePropertyChanged("StackTrace");
                }
            }
        }
    }
}
