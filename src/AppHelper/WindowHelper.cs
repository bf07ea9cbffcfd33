using System.Linq;
using System.Windows;

namespace Brirelor.AppHelper
{
    public static class WindowHelper
    {
        /// <summary>
        /// True when a window of the type with that name is open in the application.
        /// </summary>
        public static bool IsWindowOpen<T>(string windowName) where T : Window
        {
            return Application.Current != null
                && Application.Current.Windows.OfType<T>().Any(w => w.Name == windowName);
        }
    }
}
