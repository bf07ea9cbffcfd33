/*
 * Marks methods exposed under the page's internal object instead of window.brirelorApp.
 */
using System;

namespace Brirelor.WebView
{
    [AttributeUsage(AttributeTargets.Method)]
    public class WebViewInternalFunctionAttribute : Attribute
    {
    }
}
