using System;
using System.Collections.Generic;
using System.Drawing;

namespace DoorbellLabelPrinter.Models
{
    public class WrapResult
    {
        public List<string> Lines { get; } = new List<string>();
        /// <summary>
        /// One per line, relative to the area's top-left corner.
        /// </summary>
        public List<RectangleF> Rects { get; } = new List<RectangleF>();
        public StringFormat Format { get; set; }
        public bool IsOverflow { get; set; }
    }

    /// <summary>
    /// Breaks a text into lines that fit a rectangle or one triangular half of it, in pixels.
    /// </summary>
    public static class SmartWrapper
    {
        public static WrapResult AutoFit(Graphics g, string text, Font font, RegionShape shape, float w, float h, float pad, StringAlignment align)
        {
            // Each line is measured to fit its rect, so DrawString need not wrap or clip it; Mono
            // drops clipped text when it prints.
            var result = new WrapResult { Format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip) { Alignment = align, LineAlignment = StringAlignment.Center } };
            if (string.IsNullOrEmpty(text)) return result;
            // Measured rather than taken from Font.GetHeight, which fails under Mono for a font
            // loaded from the Fonts folder.
            float lineH = g.MeasureString("Ag", font, PointF.Empty, result.Format).Height;
            int maxLines = (int)((h - 2 * pad) / lineH + 0.001f);

            // A rectangle is as wide on every line, so one wrap gives the line count. A triangle
            // narrows with each line added from its wide edge, so each count is tried in turn.
            int k = 1;
            Func<int, float> widthOf = i => Band(shape, w, h, pad, lineH, k, i).Width;
            List<string> lines = Wrap(g, text, font, result.Format, widthOf);
            if (shape == RegionShape.Rect) k = lines.Count;
            else while (!Fits(g, lines, k, font, result.Format, widthOf) && k < maxLines) { k++; lines = Wrap(g, text, font, result.Format, widthOf); }
            result.IsOverflow = k > maxLines || !Fits(g, lines, k, font, result.Format, widthOf);
            if (result.IsOverflow)
            {
                // Text that doesn't fit is still shown whole, wrapped to the area's widest line.
                float widest = Band(shape, w, h, pad, lineH, 1, 0).Width;
                lines = Wrap(g, text, font, result.Format, i => widest);
                k = lines.Count;
            }

            result.Lines.AddRange(lines);
            for (int i = 0; i < lines.Count; i++) result.Rects.Add(Band(shape, w, h, pad, lineH, k, i));
            return result;
        }

        /// <summary>
        /// Line i of k: a rectangle centres the block vertically; a triangle stacks it from its
        /// wide edge and gives each line the width the triangle has across the line's band.
        /// </summary>
        private static RectangleF Band(RegionShape shape, float w, float h, float pad, float lineH, int k, int i)
        {
            if (shape == RegionShape.Rect) return new RectangleF(pad, (h - k * lineH) / 2 + i * lineH, w - 2 * pad, lineH);
            bool wideAtBottom = shape == RegionShape.TriangleBL || shape == RegionShape.TriangleBR;
            float top = wideAtBottom ? h - pad - (k - i) * lineH : pad + i * lineH;
            // A band past the triangle's tip keeps 1 px at its side: DrawString takes a width of 0
            // as no limit.
            float width = Math.Max(1f, w * (wideAtBottom ? top / h : 1 - (top + lineH) / h) - 2 * pad);
            bool leftSide = shape == RegionShape.TriangleBL || shape == RegionShape.TriangleTL;
            return new RectangleF(leftSide ? pad : w - pad - width, top, width, lineH);
        }

        private static bool Fits(Graphics g, List<string> lines, int k, Font font, StringFormat format, Func<int, float> widthOf)
        {
            if (lines.Count > k) return false;
            for (int i = 0; i < lines.Count; i++) if (Measure(g, lines[i], font, format) > widthOf(i)) return false;
            return true;
        }

        /// <summary>
        /// Breaks at spaces; a word wider than its line is broken between characters, at least one
        /// per line.
        /// </summary>
        private static List<string> Wrap(Graphics g, string text, Font font, StringFormat format, Func<int, float> widthOf)
        {
            var lines = new List<string>();
            string line = "";
            foreach (string word in text.Split(' '))
            {
                string joined = line.Length == 0 ? word : line + " " + word;
                if (Measure(g, joined, font, format) <= widthOf(lines.Count)) { line = joined; continue; }
                if (line.Length > 0) lines.Add(line);
                line = word;
                while (line.Length > 1 && Measure(g, line, font, format) > widthOf(lines.Count))
                {
                    int n = 1;
                    while (Measure(g, line.Substring(0, n + 1), font, format) <= widthOf(lines.Count)) n++;
                    lines.Add(line.Substring(0, n)); line = line.Substring(n);
                }
            }
            if (line.Length > 0) lines.Add(line);
            return lines;
        }

        private static float Measure(Graphics g, string s, Font font, StringFormat format) => g.MeasureString(s, font, PointF.Empty, format).Width;
    }
}
