/*
 * Draws a wrapped, auto-fitted text block inside the element's rectangle and exposes that
 * rectangle as the editable region for its Text.
 */
using System;

namespace DoorbellLabelPrinter.Models
{
    public class TextElement : BaseElement
    {
        public string Text { get; set; } = "Text";

        public override void Draw(System.Drawing.Graphics g, float ox, float oy, float scale, bool isPrinting = false)
        {
            float px = (ox + X) * scale;
            float py = (oy + Y) * scale;
            float pw = Width * scale;
            float ph = Height * scale;


            // Font height in pixels is FontSizeMm times scale with a floor of 0.1, so 4 at scale 3
            // gives 12.
            float mmToPxFontSize = Math.Max(0.1f, FontSizeMm * scale);
            float padding = 0.5f * scale;

            // Reset on each draw so the flag reflects only this layout; LabelCard reads it right
            // after calling Draw.
            HasOverflow = false;
            using (var useFont = new System.Drawing.Font(Managers.FontManager.GetFamily(FontName), mmToPxFontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel))
            using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
            {
                // Fits Text into the scaled rectangle using this element's Alignment. Line
                // rectangles are offsets from the element's top-left, and the returned format is
                // disposed after the lines are drawn.
                var wrap = SmartWrapper.AutoFit(g, Text, useFont, RegionShape.Rect, pw, ph, padding, Alignment);
                if (wrap.IsOverflow) HasOverflow = true;
                for (int i = 0; i < wrap.Lines.Count; i++)
                {
                    g.DrawString(wrap.Lines[i], useFont, brush, new System.Drawing.RectangleF(
                        px + wrap.Rects[i].X, py + wrap.Rects[i].Y, wrap.Rects[i].Width, wrap.Rects[i].Height), wrap.Format);
                }
                wrap.Format.Dispose();
            }

            DrawSelectionBox(g, px, py, pw, ph, isPrinting);
        }

        /// <summary>
        /// ElementRef links the region back to this element, so editing changes this element's
        /// Text.
        /// </summary>
        public override System.Collections.Generic.List<EditRegion> GetEditRegions(float ox, float oy, float scale)
        {
            return new System.Collections.Generic.List<EditRegion> {
                new EditRegion {
                    TargetField = "Text",
                    ElementRef = this,
                    Bounds = new System.Drawing.RectangleF((ox + X) * scale, (oy + Y) * scale, Width * scale, Height * scale)
                }
            };
        }
    }
}
