/*
 * A MenuItem that acts like a radio button among its parent's items: a click clears a checked
 * sibling with the same GroupName, then checks itself before the normal click handling. Two
 * helpers supply a round dot, one as a fixed parsed path and one built from a Path's size.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIReDefine
{
    public class RadioMenuItem : MenuItem
    {
        public string GroupName { get; set; }
        protected override void OnClick()
        {
            var parent = this.Parent as ItemsControl;
            if (parent != null)
            {
                // Only the first checked match is cleared; it may be this item, which is then
                // checked again below. A null GroupName matches other items whose group is null.
                var item = parent.Items.OfType<RadioMenuItem>().FirstOrDefault(i => i.GroupName == GroupName && i.IsChecked);
                if (item != null)
                {
                    item.IsChecked = false;
                }
                // Without an ItemsControl parent the item is not checked, only clicked.
                this.IsChecked = true;
            }
            base.OnClick();
        }

        /// <summary>
        /// Parsed once and shared by every instance.
        /// </summary>
        private static readonly Geometry RadioDot = Geometry.Parse("M9,5.5L8.7,7.1 7.8,8.3 6.6,9.2L5,9.5L3.4,9.2 2.2,8.3 1.3,7.1L1,5.5L1.3,3.9 2.2,2.7 3.4,1.8L5,1.5L6.6,1.8 7.8,2.7 8.7,3.9L9,5.5z");

        private Geometry RadioDot1(System.Windows.Shapes.Path p)
        {
            var cx = p.Width / 2d;
            var cy = p.Height / 2d;
            // Radius is half the smaller side minus 1, e.g. a 10x8 path gives centre (5,4) and
            // radius 3.
            var rx = Math.Min(cx, cy) - 1d;
            var ry = rx;
            var ellipse = new EllipseGeometry(new System.Windows.Point(cx, cy), rx, ry);
            return ellipse.GetFlattenedPathGeometry();
        }

        private Geometry RadioDot2(System.Windows.Shapes.Path p)
        {
            return RadioDot;
        }
    }
}
