/*
 * Records where a noise cancellation switch came from: the initial state, the window or the
 * widget.
 */
namespace Brirelor.Models
{
    public enum NCSwitchSource
    {
        Initial,
        Window,
        Widget
    }
}
