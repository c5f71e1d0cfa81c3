/*
 * Holds one label's saved settings and renders it in one of three layouts chosen by CardType. Type
 * 0 draws Name1 across the whole card, 1 splits the card into two name areas by SplitStyle, and 2
 * draws the CustomElements list. DrawCard multiplies model sizes by scale to get pixels, lays text
 * out through SmartWrapper.AutoFit and gathers overflow into HasOverflow, which it shows as a red
 * mark only on screen. GetEditRegions returns the pixel rectangles that map clicks to Name1, Name2
 * or element text, following the same split that DrawCard draws.
 */
using System;
using DoorbellLabelPrinter.Models;
using DoorbellLabelPrinter.Managers;
namespace DoorbellLabelPrinter.Models
{
    [Serializable]
    public class LabelCard
    {
        /// <summary>
        /// 0 is a single name, 1 two names, 2 custom elements; any other value draws only the frame
        /// and selection tint and yields no edit regions.
        /// </summary>
        public int CardType { get; set; } = 0;
        public float Width { get; set; } = 62f;
        public float Height { get; set; } = 13.88f;

        public string FontName { get; set; } = "Arial";
        public float FontSizeMm { get; set; } = 4.0f;
        /// <summary>
        /// LineStyle and LineThickness shape only the divider drawn for CardType 1, and the
        /// thickness is used as the pen width without scaling.
        /// </summary>
        public SplitStyle SplitStyle { get; set; } = SplitStyle.Vertical;
        public CustomLineStyle LineStyle { get; set; } = CustomLineStyle.Dash;
        public float LineThickness { get; set; } = 1f;

        public string Name1 { get; set; } = "Text";
        public string Name2 { get; set; } = "Text";

        [System.Xml.Serialization.XmlIgnore]
        public bool IsSelected { get; set; } = false;
        [System.Xml.Serialization.XmlIgnore]
        public bool HasOverflow { get; set; } = false;

        /// <summary>
        /// Drawn and turned into edit regions only for CardType 2; each element's X and Y are
        /// offsets from the card origin passed to DrawCard.
        /// </summary>
        public System.Collections.Generic.List<BaseElement> CustomElements { get; set; } = new System.Collections.Generic.List<BaseElement>();

        /// <summary>
        /// x and y are the card origin in model units, scaled here the same way elements scale
        /// theirs; for example x=10 at scale 3 puts the frame's left edge at 30 pixels.
        /// </summary>
        public void DrawCard(System.Drawing.Graphics g, float x, float y, float scale, bool isPrinting = false)
        {
            float cx = x * scale;
            float cy = y * scale;
            float cw = Width * scale;
            float ch = Height * scale;

            HasOverflow = false; // 描画サイクル毎にリセット

            // 外側の破線枠
            using (var dashPen = new System.Drawing.Pen(System.Drawing.Color.DarkGray, 1.0f))
            {
                dashPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                // Custom dash pattern: each dash is two pen widths long and each gap one.
                dashPen.DashPattern = new float[] { 2, 1 };
                g.DrawRectangle(dashPen, cx, cy, cw, ch);
            }

            // 選択時の背景
            if (IsSelected && !isPrinting)
            {
                // The translucent fill is drawn before any text, so the names stay on top of it.
                using (var selectedBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(50, 0, 120, 215)))
                {
                    g.FillRectangle(selectedBrush, cx, cy, cw, ch);
                }
            }

            // Font height in pixels, never below 1: FontSizeMm 4 at scale 3 gives 12, while scale
            // 0.1 would give 0.4 and is raised to 1.
            float mm2pxSize = Math.Max(1.0f, FontSizeMm * scale);
            // Padding grows with scale so the text inset stays the same on screen and on paper.
            float padding = 0.5f * scale;

            // Font, brush and pen are shared by every text area and divider in this pass and
            // disposed when the block ends.
            using (var useFont = new System.Drawing.Font(Managers.FontManager.GetFamily(FontName), mm2pxSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel))
            using (var textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
            using (var linePen = new System.Drawing.Pen(System.Drawing.Color.Black, this.LineThickness))
            {
                // The divider's dash style must be set from LineStyle before any layout draws with
                // this pen.
                DoorbellLabelPrinter.Models.LabelModelHelper.ApplyLineStyleToPen(linePen, this.LineStyle);

                if (CardType == 0)
                {
                    DrawWrappedArea(g, Name1, useFont, textBrush, cx, cy, cw, ch, RegionShape.Rect, padding, System.Drawing.StringAlignment.Center);
                }
                else if (CardType == 1)
                {
                    RenderDualNameLayout(g, cx, cy, cw, ch, useFont, textBrush, linePen, padding);
                }

                if (CardType == 2)
                {
                    foreach (var elem in CustomElements)
                    {
                        // Elements receive the unscaled card origin and apply scale themselves;
                        // one element reporting overflow marks the whole card.
                        elem.Draw(g, x, y, scale, isPrinting);
                        if (elem.HasOverflow) HasOverflow = true;
                    }
                }
            }

            // オーバーフロー警告アイコンの描画
            if (HasOverflow && !isPrinting)
            {
                // The mark sits just right of the card's top-right corner and is skipped when
                // printing, so it never appears on the printed label.
                using (var arialBold = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold))
                using (var errBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red))
                {
                    g.DrawString("!", arialBold, errBrush, cx + cw + 2, cy - 12);
                }
            }
        }

        /// <summary>
        /// Fits text into one area with AutoFit, whose line rectangles are offsets from the area's
        /// top-left, then draws each line with the returned format. Lines and Rects are read by the
        /// same index. The StringFormat from AutoFit is disposed here once drawing is done.
        /// </summary>
        private void DrawWrappedArea(System.Drawing.Graphics g, string text, System.Drawing.Font font, System.Drawing.Brush brush,
            float x, float y, float w, float h, RegionShape shape, float pad, System.Drawing.StringAlignment align)
        {
            var wrap = SmartWrapper.AutoFit(g, text, font, shape, w, h, pad, align);
            if (wrap.IsOverflow) HasOverflow = true; // カード全体のエラーフラグにマージ

            for (int i = 0; i < wrap.Lines.Count; i++)
            {
                g.DrawString(wrap.Lines[i], font, brush, new System.Drawing.RectangleF(
                    x + wrap.Rects[i].X, y + wrap.Rects[i].Y, wrap.Rects[i].Width, wrap.Rects[i].Height), wrap.Format);
            }
            wrap.Format.Dispose();
        }

        /// <summary>
        /// Draws the divider and then both name areas. Horizontal styles give each name half the
        /// height, with an arrow added and opposite alignments. Diagonal styles give both names the
        /// full card with a triangular shape, so AutoFit keeps each name on its side of the line. A
        /// SplitStyle not listed here draws nothing.
        /// </summary>
        private void RenderDualNameLayout(System.Drawing.Graphics g, float x, float y, float w, float h, System.Drawing.Font font, System.Drawing.Brush brush, System.Drawing.Pen pen, float pad)
        {
            switch (this.SplitStyle)
            {
                case SplitStyle.Vertical:
                    // For example w=186 pixels puts the line at 93 and gives each name an area 93
                    // pixels wide.
                    g.DrawLine(pen, x + w / 2, y, x + w / 2, y + h);
                    DrawWrappedArea(g, Name1, font, brush, x, y, w / 2, h, RegionShape.Rect, pad, System.Drawing.StringAlignment.Center);
                    DrawWrappedArea(g, Name2, font, brush, x + w / 2, y, w / 2, h, RegionShape.Rect, pad, System.Drawing.StringAlignment.Center);
                    break;

                case SplitStyle.Horizontal_TL_BR: // ← 上 | 下 →
                    g.DrawLine(pen, x, y + h / 2, x + w, y + h / 2);
                    DrawWrappedArea(g, "← " + Name1, font, brush, x, y, w, h / 2, RegionShape.Rect, pad, System.Drawing.StringAlignment.Near);
                    DrawWrappedArea(g, Name2 + " →", font, brush, x, y + h / 2, w, h / 2, RegionShape.Rect, pad, System.Drawing.StringAlignment.Far);
                    break;

                case SplitStyle.Horizontal_TR_BL: // Name1 → | ← Name2
                    g.DrawLine(pen, x, y + h / 2, x + w, y + h / 2);
                    DrawWrappedArea(g, Name1 + " →", font, brush, x, y, w, h / 2, RegionShape.Rect, pad, System.Drawing.StringAlignment.Far);
                    DrawWrappedArea(g, "← " + Name2, font, brush, x, y + h / 2, w, h / 2, RegionShape.Rect, pad, System.Drawing.StringAlignment.Near);
                    break;

                case SplitStyle.Diagonal_TL_BR:// ◢ 左下・右上分割
                    g.DrawLine(pen, x, y, x + w, y + h);
                    DrawWrappedArea(g, Name1, font, brush, x, y, w, h, RegionShape.TriangleBL, pad, System.Drawing.StringAlignment.Near);
                    DrawWrappedArea(g, Name2, font, brush, x, y, w, h, RegionShape.TriangleTR, pad, System.Drawing.StringAlignment.Far);
                    break;

                case SplitStyle.Diagonal_BL_TR:
                    // The line runs bottom-left to top-right, leaving Name1 the upper-left
                    // triangle and Name2 the lower-right.
                    g.DrawLine(pen, x, y + h, x + w, y);
                    DrawWrappedArea(g, Name1, font, brush, x, y, w, h, RegionShape.TriangleTL, pad, System.Drawing.StringAlignment.Near);
                    DrawWrappedArea(g, Name2, font, brush, x, y, w, h, RegionShape.TriangleBR, pad, System.Drawing.StringAlignment.Far);
                    break;
            }
        }

        /// <summary>
        /// Builds click targets with the same origin * scale mapping as DrawCard. For diagonal
        /// splits each name gets the quarter rectangle on its side of the line rather than the
        /// triangle itself. Name regions carry no ElementRef; custom regions come from the
        /// elements.
        /// </summary>
        public System.Collections.Generic.List<EditRegion> GetEditRegions(float originX, float originY, float scale)
        {
            var regions = new System.Collections.Generic.List<EditRegion>();
            float cx = originX * scale;
            float cy = originY * scale;
            float cw = Width * scale;
            float ch = Height * scale;

            if (CardType == 0)
            {
                regions.Add(new EditRegion { TargetField = "Name1", Bounds = new System.Drawing.RectangleF(cx, cy, cw, ch) });
            }
            else if (CardType == 1)
            {
                if (this.SplitStyle == DoorbellLabelPrinter.Models.SplitStyle.Vertical)
                {
                    regions.Add(new EditRegion { TargetField = "Name1", Bounds = new System.Drawing.RectangleF(cx, cy, cw / 2, ch) });
                    regions.Add(new EditRegion { TargetField = "Name2", Bounds = new System.Drawing.RectangleF(cx + cw / 2, cy, cw / 2, ch) });
                }
                else if (this.SplitStyle == DoorbellLabelPrinter.Models.SplitStyle.Diagonal_TL_BR)
                {
                    regions.Add(new EditRegion { TargetField = "Name1", Bounds = new System.Drawing.RectangleF(cx, cy + ch / 2, cw / 2, ch / 2) });
                    regions.Add(new EditRegion { TargetField = "Name2", Bounds = new System.Drawing.RectangleF(cx + cw / 2, cy, cw / 2, ch / 2) });
                }
                else if (this.SplitStyle == DoorbellLabelPrinter.Models.SplitStyle.Diagonal_BL_TR)
                {
                    regions.Add(new EditRegion { TargetField = "Name1", Bounds = new System.Drawing.RectangleF(cx, cy, cw / 2, ch / 2) });
                    regions.Add(new EditRegion { TargetField = "Name2", Bounds = new System.Drawing.RectangleF(cx + cw / 2, cy + ch / 2, cw / 2, ch / 2) });
                }
                else
                {
                    // Both horizontal styles reach this branch: Name1 takes the top half and Name2
                    // the bottom half, matching the drawn divider.
                    regions.Add(new EditRegion { TargetField = "Name1", Bounds = new System.Drawing.RectangleF(cx, cy, cw, ch / 2) });
                    regions.Add(new EditRegion { TargetField = "Name2", Bounds = new System.Drawing.RectangleF(cx, cy + ch / 2, cw, ch / 2) });
                }
            }

            // Image elements return empty lists, so only text elements become editable here.
            if (CardType == 2)
            {
                foreach (var elem in CustomElements)
                    regions.AddRange(elem.GetEditRegions(originX, originY, scale));
            }

            return regions;
        }
    }
}
