using System;

namespace Brirelor.WebView
{
    /// <summary>
    /// Marks methods exposed to the page as window.brirelorApp functions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WebViewFunctionAttribute : Attribute
    {
    }
}
