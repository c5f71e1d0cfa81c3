/*
 * Checks SmartWrapper.AutoFit, which breaks text into lines and places a rectangle for each inside
 * a rectangular or triangular area, with a 5-pixel pad. The checks cover where lines break, how
 * the block is placed, and when the result counts as overflowing. Every fit and every width check
 * uses one shared Graphics and one 30-pixel font, so measured widths match the ones AutoFit worked
 * with.
 */
using System.Drawing;
using System.Linq;
using DoorbellLabelPrinter.Models;
using Xunit;

namespace DoorbellLabelPrinter.Tests
{
    /// <summary>
    /// SmartWrapper fits card names, free texts and table cells into their areas.
    /// </summary>
    public class SmartWrapperTests
    {
        static readonly Graphics G = Graphics.FromImage(new Bitmap(10, 10));
        static readonly Font F = new Font("Arial", 30f, FontStyle.Regular, GraphicsUnit.Pixel);

        static WrapResult Fit(string text, RegionShape shape, float w, float h, StringAlignment align = StringAlignment.Center) =>
            SmartWrapper.AutoFit(G, text, F, shape, w, h, 5f, align);

        /// <summary>
        /// Measures with the result's own Format, which carries NoWrap, so a line is measured as it
        /// would be drawn.
        /// </summary>
        static float Width(WrapResult r, string s) => G.MeasureString(s, F, PointF.Empty, r.Format).Width;

        [Fact]
        public void BreaksAtSpacesThenInsideAWordAndCentresTheBlock()
        {
            var probe = Fit("x", RegionShape.Rect, 1000f, 100f);
            // Leaves room for "Anna Maria" but not for the whole name, which forces "Schmidt" onto
            // a second line.
            float w = Width(probe, "Anna Maria") + 11f;
            var r = Fit("Anna Maria Schmidt", RegionShape.Rect, w, 200f, StringAlignment.Far);
            Assert.Equal(new[] { "Anna Maria", "Schmidt" }, r.Lines);
            Assert.False(r.IsOverflow);
            float lineH = r.Rects[0].Height;
            // The block is centred vertically: with a line height of 34, the first line starts at
            // (200 - 68) / 2 = 66.
            Assert.Equal((200f - 2 * lineH) / 2, r.Rects[0].Y, 2);
            Assert.Equal(r.Rects[0].Bottom, r.Rects[1].Y, 2);
            Assert.Equal((StringAlignment.Far, StringAlignment.Center), (r.Format.Alignment, r.Format.LineAlignment));
            Assert.True(r.Format.FormatFlags.HasFlag(StringFormatFlags.NoWrap));

            // A name with no spaces is broken between characters.
            string name = "张伟王芳李娜刘洋陈静杨磊";
            // Only about four characters fit per line, so twelve characters need at least three
            // lines.
            r = Fit(name, RegionShape.Rect, Width(probe, "张伟王芳") + 10f, 1000f);
            Assert.True(r.Lines.Count >= 3);
            Assert.Equal(name, string.Concat(r.Lines));
            Assert.All(r.Lines, l => Assert.True(Width(r, l) <= r.Rects[0].Width));
        }

        [Fact]
        public void OverflowsOnlyWhenTheLinesPassTheArea()
        {
            var two = Fit("Anna Maria Schmidt", RegionShape.Rect, 250f, 200f);
            float lineH = two.Rects[0].Height;
            Assert.Equal(2, two.Lines.Count);
            Assert.False(Fit("Anna Maria Schmidt", RegionShape.Rect, 250f, 2 * lineH + 10f).IsOverflow);
            // The limit is exactly two line heights plus 10 pixels, which is the 5-pixel pad at
            // the top and at the bottom.
            Assert.True(Fit("Anna Maria Schmidt", RegionShape.Rect, 250f, 2 * lineH + 9f).IsOverflow);
            var empty = Fit("", RegionShape.Rect, 250f, 5f);
            Assert.Empty(empty.Lines);
            Assert.False(empty.IsOverflow);
            Assert.True(Fit("Anna", RegionShape.TriangleBL, 600f, 40f).IsOverflow);
        }

        [Fact]
        public void TriangleLinesStartAtTheWideEdgeAndStayInTheirHalf()
        {
            const float w = 600f, h = 200f, pad = 5f;
            string text = "Anna Maria Schmidt Meyer Hoffmann Weber";

            var bl = Fit(text, RegionShape.TriangleBL, w, h, StringAlignment.Near);
            Assert.False(bl.IsOverflow);
            Assert.True(bl.Lines.Count >= 2);
            Assert.Equal(h - pad, bl.Rects.Last().Bottom, 2);
            for (int i = 0; i < bl.Rects.Count; i++)
            {
                var rect = bl.Rects[i];
                Assert.Equal(pad, rect.X);
                // The diagonal runs at x = w*y/h, so a line whose top is at y = 100 must end at or
                // before x = 295.
                Assert.True(rect.Right <= w * rect.Top / h - pad + 0.01f);
                Assert.True(Width(bl, bl.Lines[i]) <= rect.Width);
                if (i > 0) Assert.True(rect.Width > bl.Rects[i - 1].Width);
            }

            var tr = Fit(text, RegionShape.TriangleTR, w, h, StringAlignment.Far);
            Assert.False(tr.IsOverflow);
            Assert.Equal(pad, tr.Rects[0].Top, 2);
            for (int i = 0; i < tr.Rects.Count; i++)
            {
                var rect = tr.Rects[i];
                Assert.Equal(w - pad, rect.Right, 2);
                // A line whose bottom is at y = 50 must start at or after x = 155, to the right of
                // the diagonal.
                Assert.True(rect.Left >= w * rect.Bottom / h + pad - 0.01f);
                if (i > 0) Assert.True(rect.Width < tr.Rects[i - 1].Width);
            }
        }
    }
}
