/*
 * A table element on a label: Rows by Cols cells of text, held row-major in Cells, with row and
 * column sizes kept as fractions of the element in RowRatios and ColRatios. Draw, GetHitInfo and
 * GetEditRegions all turn positions into screen pixels as (origin + position) * scale and walk the
 * same ratio sums. Divider positions therefore agree between painting, mouse hits and edit boxes.
 * Each of them calls CheckRatios first, which resets the ratios to even sizes when their counts no
 * longer match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DoorbellLabelPrinter.Managers;

namespace DoorbellLabelPrinter.Models
{
    public class TableElement : BaseElement
    {
        public int Rows { get; set; } = 2;
        public int Cols { get; set; } = 2;
        public TableStyle Style { get; set; } = TableStyle.AllBorders;
        public float BorderThickness { get; set; } = 1.0f;
        /// <summary>
        /// These are fractions of Height and Width, one per row or column, expected to sum to about
        /// 1.
        /// </summary>
        public List<float> RowRatios { get; set; } = new List<float>();
        public List<float> ColRatios { get; set; } = new List<float>();
        [System.Xml.Serialization.XmlIgnore]
        public List<string> Cells { get; set; } = new List<string> { "" , "", "", "" };
        /// <summary>
        /// Cells are saved and loaded through this array: XmlSerializer sets an array whole, while
        /// it would add loaded items to the four defaults of the list.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Cells")]
        public string[] CellsXml { get => Cells.ToArray(); set => Cells = new List<string>(value); }

        /// <summary>
        /// Any count mismatch, such as the empty lists of a new table, resets the whole list to
        /// equal shares; Rows = 3 gives three entries of 1/3.
        /// </summary>
        public void CheckRatios()
        {
            if (RowRatios.Count != Rows) { RowRatios.Clear(); for (int i = 0; i < Rows; i++) RowRatios.Add(1.0f / Rows); }
            if (ColRatios.Count != Cols) { ColRatios.Clear(); for (int i = 0; i < Cols; i++) ColRatios.Add(1.0f / Cols); }
        }

        /// <summary>
        /// Text stays with its row and column: growing a 2x2 table [a,b,c,d] to 2x3 gives
        /// [a,b,"",c,d,""], and cells outside the new size are dropped. Custom row and column sizes
        /// are lost, because the ratios are cleared and rebuilt evenly.
        /// </summary>
        public void ResizeTable(int newRows, int newCols)
        {
            List<string> newCells = new List<string>();
            for (int r = 0; r < newRows; r++)
                for (int c = 0; c < newCols; c++)
                    if (r < Rows && c < Cols && (r * Cols + c) < Cells.Count) newCells.Add(Cells[r * Cols + c]); 
                    else newCells.Add("");

            Cells = newCells;
            Rows = newRows;
            Cols = newCols;
            RowRatios.Clear(); ColRatios.Clear(); 
            CheckRatios();
        }

        public void AddRow() { ResizeTable(Rows + 1, Cols); }
        /// <summary>
        /// Removal stops at one row or one column.
        /// </summary>
        public void RemoveRow() { if (Rows > 1) ResizeTable(Rows - 1, Cols); }
        public void AddCol() { ResizeTable(Rows, Cols + 1); }
        public void RemoveCol() { if (Cols > 1) ResizeTable(Rows, Cols - 1); }

        public override HitInfo GetHitInfo(float mx, float my, float ox, float oy, float scale)
        {
            float sx = (ox + X) * scale, sy = (oy + Y) * scale;
            float sw = Width * scale, sh = Height * scale;

            if (mx >= sx && mx <= sx + sw && my >= sy && my <= sy + sh)
            {
                // The 8-pixel bottom-right corner wins over dividers, then column dividers are
                // tested, then row dividers. Each divider reacts within 5 pixels and reports index
                // c, meaning the divider after column c. Only inner dividers are tested, so the
                // outer edges count as Body.
                if (mx >= sx + sw - 8 && my >= sy + sh - 8) return new HitInfo { Element = this, Mode = HitMode.ResizeBottomRight };
                CheckRatios();
                float curX = sx;
                for (int c = 0; c < Cols - 1; c++) { curX += sw * ColRatios[c]; if (Math.Abs(mx - curX) <= 5) return new HitInfo { Element = this, Mode = HitMode.ResizeCol, Index = c }; }
                float curY = sy;
                for (int r = 0; r < Rows - 1; r++) { curY += sh * RowRatios[r]; if (Math.Abs(my - curY) <= 5) return new HitInfo { Element = this, Mode = HitMode.ResizeRow, Index = r }; }
                return new HitInfo { Element = this, Mode = HitMode.Body };
            }
            // null means the point lies outside the table.
            return null; 
        }

        public override void Draw(Graphics g, float ox, float oy, float scale, bool isPrinting = false)
        {
            // HasOverflow is reset here and set again by any cell whose text does not fit, so it
            // reflects the last draw only.
            CheckRatios(); HasOverflow = false;
            float sx = (ox + X) * scale, sy = (oy + Y) * scale;
            float sw = Width * scale, sh = Height * scale;
            // The font size in pixels follows the zoom; the 0.1 floor keeps a size of zero or
            // less, which Font rejects, from reaching the constructor.
            float fSizePx = Math.Max(0.1f, FontSizeMm * scale); 
            // Cells get 0.5 mm of text padding on screen.
            float cPad = 0.5f * scale;

            // Inner lines use a thinner pen, 60% of the border width but never below 1;
            // BorderThickness itself is not multiplied by scale.
            using (Pen bPen = new Pen(Color.Black, BorderThickness)) 
            using (Pen lPen = new Pen(Color.Black, Math.Max(1.0f, BorderThickness * 0.6f))) 
            using (Font tFont = new Font(FontManager.GetFamily(FontName), fSizePx, FontStyle.Regular, GraphicsUnit.Pixel))
            using (Brush tBrush = new SolidBrush(Color.Black)) 
            using (Brush wBrush = new SolidBrush(Color.White))
            using (Brush zBrush = new SolidBrush(Color.FromArgb(235, 235, 235)))
            using (Brush hBrush = new SolidBrush(Color.FromArgb(40, 40, 40)))
            {
                float curY = sy;
                for (int r = 0; r < Rows; r++)
                {
                    float rh = sh * RowRatios[r];
                    // Backgrounds are painted first so lines and text land on top: every second
                    // row is light grey in ZebraStripes, and the first row is dark in
                    // BoldHeaderGrid.
                    if (Style == TableStyle.ZebraStripes && r % 2 == 1) g.FillRectangle(zBrush, sx, curY, sw, rh);
                    else if (Style == TableStyle.BoldHeaderGrid && r == 0) g.FillRectangle(hBrush, sx, curY, sw, rh);
                    curY += rh;
                }

                if (Style == TableStyle.AllBorders)
                {
                    g.DrawRectangle(bPen, sx, sy, sw, sh);
                    float currX = sx; for (int c = 0; c < Cols - 1; c++) { currX += sw * ColRatios[c]; g.DrawLine(bPen, currX, sy, currX, sy + sh); }
                    float currY2 = sy; for (int r = 0; r < Rows - 1; r++) { currY2 += sh * RowRatios[r]; g.DrawLine(bPen, sx, currY2, sx + sw, currY2); }
                }
                else if (Style == TableStyle.HorizontalLinesOnly || Style == TableStyle.ZebraStripes)
                {
                    g.DrawLine(bPen, sx, sy, sx + sw, sy); g.DrawLine(bPen, sx, sy + sh, sx + sw, sy + sh);
                    float currY2 = sy; for (int r = 0; r < Rows - 1; r++) { currY2 += sh * RowRatios[r]; g.DrawLine(lPen, sx, currY2, sx + sw, currY2); }
                }
                else if (Style == TableStyle.HeaderUnderlineOnly)
                {
                    // Only the line under the first row is drawn, with no outer border.
                    float currY2 = sy + sh * RowRatios[0]; g.DrawLine(bPen, sx, currY2, sx + sw, currY2);
                }
                else if (Style == TableStyle.BoldHeaderGrid)
                {
                    g.DrawRectangle(bPen, sx, sy, sw, sh);
                    // The line under the header row uses the border pen, and the rest use the
                    // thinner one.
                    float currY2 = sy; for (int r = 0; r < Rows - 1; r++) { currY2 += sh * RowRatios[r]; g.DrawLine(r == 0 ? bPen : lPen, sx, currY2, sx + sw, currY2); }
                    float currX = sx; for (int c = 0; c < Cols - 1; c++) { currX += sw * ColRatios[c]; g.DrawLine(lPen, currX, sy, currX, sy + sh); }
                }

                curY = sy;
                for (int r = 0; r < Rows; r++)
                {
                    float rh = sh * RowRatios[r];
                    float curX = sx;
                    for (int c = 0; c < Cols; c++)
                    {
                        float cw = sw * ColRatios[c];
                        int idx = r * Cols + c;
                        if (idx < Cells.Count && !string.IsNullOrEmpty(Cells[idx]))
                        {
                            // Header text in BoldHeaderGrid is white so it shows on the dark fill.
                            Brush currentTextBrush = (Style == TableStyle.BoldHeaderGrid && r == 0) ? wBrush : tBrush;
                            // AutoFit returns line rectangles relative to the cell, hence the
                            // offset by curX and curY when drawing.
                            WrapResult wr = SmartWrapper.AutoFit(g, Cells[idx], tFont, RegionShape.Rect, cw, rh, cPad, Alignment);
                            if (wr.IsOverflow) HasOverflow = true;
                            
                            for(int i=0; i<wr.Lines.Count; i++)
                            {
                                g.DrawString(wr.Lines[i], tFont, currentTextBrush, new RectangleF(curX + wr.Rects[i].X, curY + wr.Rects[i].Y, wr.Rects[i].Width, wr.Rects[i].Height), wr.Format);
                            }
                            // The StringFormat from each AutoFit result is disposed once that cell
                            // is drawn.
                            wr.Format.Dispose();
                        }
                        curX += cw;
                    }
                    curY += rh;
                }
            }
            // This runs last, so whatever it draws lies over the table.
            DrawSelectionBox(g, sx, sy, sw, sh, isPrinting);
        }
        
        public override List<EditRegion> GetEditRegions(float ox, float oy, float scale)
        {
            CheckRatios(); List<EditRegion> regions = new List<EditRegion>();
            float sx = (ox + X) * scale, sy = (oy + Y) * scale, curY = sy;
            for (int r = 0; r < Rows; r++)
            {
                float rh = Height * scale * RowRatios[r], curX = sx;
                for (int c = 0; c < Cols; c++)
                {
                    float cw = Width * scale * ColRatios[c];
                    // Field names use the same row-major index as Cells; for example, row 1,
                    // column 0 of a 2-column table is Cell_2.
                    regions.Add(new EditRegion { TargetField = $"Cell_{r * Cols + c}", ElementRef = this, Bounds = new RectangleF(curX, curY, cw, rh) });
                    curX += cw;
                }
                curY += rh;
            }
            return regions;
        }
    }
}
