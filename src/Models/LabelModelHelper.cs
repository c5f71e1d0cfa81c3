using System.Drawing;
using System.Drawing.Drawing2D;

namespace DoorbellLabelPrinter.Models
{
    public static class LabelModelHelper
    {
        /// <summary>
        /// Dash patterns are in multiples of the pen width, so a thicker line keeps its pattern.
        /// </summary>
        public static void ApplyLineStyleToPen(Pen pen, CustomLineStyle style)
        {
            switch (style)
            {
                case CustomLineStyle.Solid: pen.DashStyle = DashStyle.Solid; break;
                case CustomLineStyle.Dot: pen.DashStyle = DashStyle.Dot; break;
                case CustomLineStyle.Dash: pen.DashStyle = DashStyle.Dash; break;
                case CustomLineStyle.DashDot: pen.DashStyle = DashStyle.DashDot; break;
                case CustomLineStyle.LongDash: pen.DashPattern = new float[] { 8, 3 }; break;
                case CustomLineStyle.SparseDot: pen.DashPattern = new float[] { 1, 4 }; break;
            }
        }
    }
}
