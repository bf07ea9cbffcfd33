using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <SUMMARY>
/// This extension of the Border class supports rounded corners when 
/// the child extends outside the Border's edges.
/// </SUMMARY>
namespace Brirelor.UI.Views.Controls
{    
    public class ClippingBorder : Border
    {
        // Summary:
        //     Implements basic border-rendering behavior.
        // Parameters:
        //   dc:
        //     The System.Windows.Media.DrawingContext object to draw.
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            // The clip is rebuilt on every render so it tracks the child's current RenderSize and
            // this border's CornerRadius.
            OnApplyChildClip();

            base.OnRender(dc);
        }

        // Summary:
        //     Gets or sets an object that represents a child of a System.Windows.Controls.Border.
        //
        // Returns:
        //     A single object that represents a child of a System.Windows.Controls.Border.
        //     The default is null.
        public override UIElement Child
        {
            get
            {
                return base.Child;
            }
            set
            {
                if (this.Child != value)
                {
                    // Restore old clip value on old child
                    if (this.Child != null)
                    {
                        // Hands the detached child back the Clip it had before it was attached, so
                        // it does not keep this border's geometry.
                        this.Child.SetValue(Border.ClipProperty, _oldClip);
                    }

                    // Save old clip value on new child
                    if (value != null)
                    {
                        // The child's own local Clip is saved here before OnApplyChildClip
                        // overwrites it.
                        _oldClip = value.ReadLocalValue(Border.ClipProperty);
                    }
                    else
                    {
                        _oldClip = null;
                    }

                    base.Child = value;
                }
            }
        }

        protected virtual void OnApplyChildClip()
        {
            UIElement child = Child;

            if (child != null)
            {
                // The clip follows the inner edge of the stroke: outer top-left radius minus half
                // the left thickness, floored at 0. For example, CornerRadius 10 with thickness 4
                // gives 8. The top-left radius is used for all four corners.
                _clipRect.RadiusX = _clipRect.RadiusY = Math.Max(0.0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                _clipRect.Rect = new Rect(child.RenderSize);
                child.Clip = _clipRect;
            }
        }

        private object   _oldClip;
        /// <summary>
        /// One geometry instance is reused and mutated in place on each render.
        /// </summary>
        private RectangleGeometry _clipRect = new RectangleGeometry();
    }
}
