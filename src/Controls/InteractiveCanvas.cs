/*
 * Shows a page of label cards on a view the user can pan and zoom. On that page the user selects
 * cards, moves and resizes the custom elements of the selected card, and edits text in place.
 * Every handler gets the same millimetre-to-pixel mapping from GetViewportTransform and recomputes
 * card positions with LabelLayoutEngine.CalculateLayout, so hit tests and painting agree while
 * DataSource, IsTight and TemplateMode stay unchanged. A press picks the target and records drag
 * state, moves apply pointer deltas, and release ends the gesture and may undo it. A double click
 * opens one overlaid TextBox, and its Leave event writes the text back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DoorbellLabelPrinter.Managers;
using DoorbellLabelPrinter.Models;

namespace DoorbellLabelPrinter.Controls
{
    public class InteractiveCanvas : Panel
    {
        /// <summary>
        /// A card's place on the page is looked up by its index in this list, so its order here
        /// decides which layout position belongs to which card.
        /// </summary>
        public List<LabelCard> DataSource { get; set; } = new List<LabelCard>();
        /// <summary>
        /// Passed to the layout engine. The value 3 also makes OnPaint caption every card with its
        /// coordinates.
        /// </summary>
        public int TemplateMode { get; set; } = 0;
        public bool IsTight { get; set; } = false;
        /// <summary>
        /// When false, OnMouseUp reverts an element drop that intersects another element on the
        /// same card.
        /// </summary>
        public bool AllowOverlap { get; set; } = true;
        /// <summary>
        /// Multiplies the fit-to-page scale, so 1 shows the whole page with a 20-pixel margin along
        /// its tighter dimension.
        /// </summary>
        public float ZoomFactor { get; set; } = 1.0f;

        /// <summary>
        /// Pan offset in pixels, added to the centred page origin. Shift+drag changes it and
        /// ResetPan zeroes it.
        /// </summary>
        private float _panX = 0; private float _panY = 0;
        private bool _isPanning = false;

        /// <summary>
        /// Set by mouse-down card hit tests. SelectedElement is only set inside a selected card of
        /// CardType 2.
        /// </summary>
        public LabelCard SelectedCard { get; private set; }
        public BaseElement SelectedElement { get; private set; }
        public event EventHandler SelectionChanged;
        public event EventHandler ViewportChanged;

        /// <summary>
        /// One editor is reused for every edit, and the fields below record what it is editing so
        /// CommitEdit can write back to the right place.
        /// </summary>
        private TextBox _editor;
        private LabelCard _editingCard;
        private string _editingField;

        /// <summary>
        /// Hit result kept from mouse-down. Mode picks a move, a corner resize or a table divider
        /// drag, and Index is the divider between ratio Index and Index+1.
        /// </summary>
        private HitInfo _dragInfo = null;
        private bool _isDraggingElement = false;
        /// <summary>
        /// Last pointer position, shared by panning and element dragging. Each move applies the
        /// difference from it and then updates it.
        /// </summary>
        private Point _mouseLastPos;
        /// <summary>
        /// Element position and size at mouse-down, in millimetres, restored when a drop is
        /// refused for overlap.
        /// </summary>
        private float _elStartMmX, _elStartMmY, _elStartMmW, _elStartMmH;

        public InteractiveCanvas()
        {
            // Double buffering keeps the full repaints from flickering, since every drag step
            // calls Invalidate.
            this.DoubleBuffered = true; this.BackColor = Color.FromArgb(70, 70, 70); this.AutoScroll = true;
            _editor = new TextBox { Visible = false, BorderStyle = BorderStyle.FixedSingle, Multiline = true, TextAlign = HorizontalAlignment.Center };
            _editor.Leave += CommitEdit;
            // Enter ends the edit by moving focus to the canvas, which raises Leave and so runs
            // CommitEdit. Suppressing the key keeps the multiline box from adding a line break.
            _editor.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; this.Focus(); } };
            this.Controls.Add(_editor);
        }

        /// <summary>
        /// Returns pixels per millimetre and the screen position of the page's top-left corner. The
        /// base scale fits the page inside the control minus 20 pixels per side, zoom multiplies
        /// it, and the page is centred before the pan offset is added. Example: with a pan of (30,
        /// 0), the page sits 30 pixels right of centre at any zoom.
        /// </summary>
        private (float Scale, float OffX, float OffY) GetViewportTransform()
        {
            float baseScale = Math.Min((this.Width - 40) / Engine.LabelLayoutEngine.A4WidthMm, (this.Height - 40) / Engine.LabelLayoutEngine.A4HeightMm);
            float finalScale = baseScale * ZoomFactor;
            float paperW = Engine.LabelLayoutEngine.A4WidthMm * finalScale; float paperH = Engine.LabelLayoutEngine.A4HeightMm * finalScale;
            float startX = (this.Width - paperW) / 2f + _panX;
            float startY = (this.Height - paperH) / 2f + _panY;
            return (finalScale, startX, startY);
        }

        /// <summary>
        /// Only the pan is cleared; ZoomFactor keeps its value.
        /// </summary>
        public void ResetPan() { _panX = 0; _panY = 0; this.Invalidate(); ViewportChanged?.Invoke(this, EventArgs.Empty); }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Only a plain Ctrl+wheel zooms; marking the event handled, where the args allow it,
            // keeps AutoScroll from scrolling as well. Zoom steps by 0.1 and stays within 0.5 to 5.
            if (ModifierKeys == Keys.Control)
            {
                if (e is HandledMouseEventArgs he) he.Handled = true;
                // Example: at 4.95, one notch up gives 5.0; at 0.55, one notch down gives 0.5.
                if (e.Delta > 0) ZoomFactor = Math.Min(5.0f, ZoomFactor + 0.1f);
                else ZoomFactor = Math.Max(0.5f, ZoomFactor - 0.1f);
                this.Invalidate(); ViewportChanged?.Invoke(this, EventArgs.Empty);
            }
            // The base handler runs in both cases.
            base.OnMouseWheel(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Clicking the canvas takes focus, so the wheel reaches it; while the editor is open
            // this takes focus from it, which commits the edit before selection changes.
            this.Focus();

            // A Shift+left press starts panning and skips all selection logic until release.
            if (ModifierKeys == Keys.Shift && e.Button == MouseButtons.Left)
            {
                _isPanning = true; _mouseLastPos = e.Location; this.Cursor = Cursors.NoMove2D; return;
            }

            var vt = GetViewportTransform();
            bool changed = false;
            // Positions are millimetres on the page. A negative X marks a card the layout did not
            // place, and every handler skips such a card.
            var layoutPositions = Engine.LabelLayoutEngine.CalculateLayout(DataSource, IsTight, TemplateMode);

            // Elements are hit-tested only on a card of CardType 2 that is already selected, so
            // the first click selects the card and a later click grabs its elements.
            if (SelectedCard != null && SelectedCard.CardType == 2)
            {
                int cardIdx = DataSource.IndexOf(SelectedCard);

                if (cardIdx >= 0 && cardIdx < layoutPositions.Length)
                {
                    PointF pos = layoutPositions[cardIdx];
                    if (pos.X >= 0)
                    {
                        float cardStartX = vt.OffX + pos.X * vt.Scale;
                        float cardStartY = vt.OffY + pos.Y * vt.Scale;

                        BaseElement hitElement = null;
                        HitInfo hitInfo = null;
                        // Walks from the end of the list, so where elements overlap the later one
                        // is grabbed. The card origin is passed as screen pixels divided by the
                        // scale, which folds the page offset into millimetre units.
                        for (int i = SelectedCard.CustomElements.Count - 1; i >= 0; i--)
                        {
                            var el = SelectedCard.CustomElements[i];
                            var info = el.GetHitInfo(e.X, e.Y, cardStartX / vt.Scale, cardStartY / vt.Scale, vt.Scale);
                            if (info != null) { hitElement = el; hitInfo = info; break; }
                        }

                        if (hitElement != null)
                        {
                            // Leaves exactly one element of the card selected. changed records
                            // whether SelectionChanged has to fire.
                            foreach (var e2 in SelectedCard.CustomElements) { if (e2 != hitElement && e2.IsSelected) { e2.IsSelected = false; changed = true; } }
                            if (!hitElement.IsSelected) { hitElement.IsSelected = true; changed = true; }

                            SelectedElement = hitElement; _dragInfo = hitInfo;
                            // The starting rectangle is kept so OnMouseUp can restore it if the
                            // drop overlaps.
                            _isDraggingElement = true; _mouseLastPos = e.Location; _elStartMmX = hitElement.X; _elStartMmY = hitElement.Y; _elStartMmW = hitElement.Width; _elStartMmH = hitElement.Height;
                            this.Invalidate(); if (changed) SelectionChanged?.Invoke(this, EventArgs.Empty);
                            // Returning here keeps the card selected, because the card loop below
                            // would recompute the selection.
                            return;
                        }
                        else
                        {
                            // A miss clears the element selection and falls through to card
                            // selection, which may pick the same card again.
                            if (SelectedElement != null) { SelectedElement.IsSelected = false; SelectedElement = null; changed = true; }
                        }
                    }
                }
            }

            _dragInfo = null;
            var oldCard = SelectedCard; SelectedCard = null;

            // Recomputes every card's IsSelected from the click point and relies on one layout
            // position per card. Where placed cards overlap at the point, each gets IsSelected but
            // SelectedCard ends as the last one in the list. A click on empty space leaves no card
            // selected.
            for (int i = 0; i < DataSource.Count; i++)
            {
                PointF pos = layoutPositions[i];
                if (pos.X < 0) continue;

                float screenX = vt.OffX + pos.X * vt.Scale;
                float screenY = vt.OffY + pos.Y * vt.Scale;

                RectangleF cardRect = new RectangleF(screenX, screenY, DataSource[i].Width * vt.Scale, DataSource[i].Height * vt.Scale);
                DataSource[i].IsSelected = cardRect.Contains(e.Location);
                if (DataSource[i].IsSelected) SelectedCard = DataSource[i];
            }

            // Repaints and notifies only if the selected card changed or an element was
            // deselected.
            if (oldCard != SelectedCard || changed) { this.Invalidate(); SelectionChanged?.Invoke(this, EventArgs.Empty); }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Panning adds the pixel delta since the last move and repaints, but raises no
            // ViewportChanged.
            if (_isPanning) { _panX += e.X - _mouseLastPos.X; _panY += e.Y - _mouseLastPos.Y; _mouseLastPos = e.Location; this.Invalidate(); return; }

            var vt = GetViewportTransform();

            if (_isDraggingElement && SelectedElement != null && _dragInfo != null)
            {
                // Converts pixel movement since the last event to millimetres. Example: 6 pixels
                // at scale 3 is 2 mm.
                float dxMm = (e.X - _mouseLastPos.X) / vt.Scale;
                float dyMm = (e.Y - _mouseLastPos.Y) / vt.Scale;

                if (_dragInfo.Mode == HitMode.Body)
                {
                    float newX = SelectedElement.X + dxMm;
                    float newY = SelectedElement.Y + dyMm;
                    if (SelectedCard != null)
                    {
                        // Keeps the element inside the card, with X between 0 and the card width
                        // minus the element width. Example: card 80, element 20 and newX 70 give
                        // 60. An element wider than the card is pinned at 0 because Max is applied
                        // last.
                        SelectedElement.X = Math.Max(0, Math.Min(SelectedCard.Width - SelectedElement.Width, newX));
                        SelectedElement.Y = Math.Max(0, Math.Min(SelectedCard.Height - SelectedElement.Height, newY));
                    }
                    else
                    {
                        SelectedElement.X = newX; SelectedElement.Y = newY;
                    }
                }
                else if (_dragInfo.Mode == HitMode.ResizeBottomRight)
                {
                    float newW = SelectedElement.Width + dxMm;
                    float newH = SelectedElement.Height + dyMm;
                    if (SelectedCard != null)
                    {
                        // Size stays at least 3 mm and no larger than the room left to the card's
                        // right and bottom edges from the element's current position.
                        SelectedElement.Width = Math.Max(3f, Math.Min(SelectedCard.Width - SelectedElement.X, newW));
                        SelectedElement.Height = Math.Max(3f, Math.Min(SelectedCard.Height - SelectedElement.Y, newH));
                    }
                    else
                    {
                        SelectedElement.Width = Math.Max(3f, newW); SelectedElement.Height = Math.Max(3f, newH);
                    }
                }
                else if (_dragInfo.Mode == HitMode.ResizeCol && SelectedElement is TableElement tbl)
                {
                    // A divider drag moves share between the two neighbouring ratios, so their sum
                    // stays the same. Example: a 100 mm table and a 2 mm drag give 0.02, turning
                    // 0.30/0.30 into 0.32/0.28. A step that would leave either ratio at 0.05 or
                    // below is ignored as a whole.
                    float deltaRatio = dxMm / tbl.Width;
                    int idx = _dragInfo.Index;
                    if (tbl.ColRatios[idx] + deltaRatio > 0.05f && tbl.ColRatios[idx + 1] - deltaRatio > 0.05f)
                    {
                        tbl.ColRatios[idx] += deltaRatio; tbl.ColRatios[idx + 1] -= deltaRatio;
                    }
                }
                else if (_dragInfo.Mode == HitMode.ResizeRow && SelectedElement is TableElement tbl2)
                {
                    // Same rule for rows, scaled by the table height.
                    float deltaRatio = dyMm / tbl2.Height;
                    int idx = _dragInfo.Index;
                    if (tbl2.RowRatios[idx] + deltaRatio > 0.05f && tbl2.RowRatios[idx + 1] - deltaRatio > 0.05f)
                    {
                        tbl2.RowRatios[idx] += deltaRatio; tbl2.RowRatios[idx + 1] -= deltaRatio;
                    }
                }

                // SelectionChanged fires on every drag step, even when the selection itself is
                // unchanged.
                _mouseLastPos = e.Location; this.Invalidate(); SelectionChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Holding Shift shows the pan cursor even before the button is pressed.
            if (ModifierKeys == Keys.Shift) { this.Cursor = Cursors.NoMove2D; return; }

            // Cursor feedback covers only selected elements of a selected CardType 2 card. Unlike
            // mouse-down, the list is checked from the start, so the first hit decides the cursor.
            if (SelectedCard != null && SelectedCard.CardType == 2)
            {
                int cardIdx = DataSource.IndexOf(SelectedCard);
                if (cardIdx >= 0)
                {
                    var layoutPositions = Engine.LabelLayoutEngine.CalculateLayout(DataSource, IsTight, TemplateMode);
                    PointF pos2 = layoutPositions[cardIdx];

                    if (pos2.X >= 0)
                    {
                        float cardStartX = vt.OffX + pos2.X * vt.Scale;
                        float cardStartY = vt.OffY + pos2.Y * vt.Scale;

                        foreach (var el in SelectedCard.CustomElements)
                        {
                            if (el.IsSelected)
                            {
                                var hit = el.GetHitInfo(e.X, e.Y, cardStartX / vt.Scale, cardStartY / vt.Scale, vt.Scale);
                                if (hit != null)
                                {
                                    if (hit.Mode == HitMode.ResizeBottomRight) { this.Cursor = Cursors.SizeNWSE; return; }
                                    else if (hit.Mode == HitMode.ResizeCol) { this.Cursor = Cursors.SizeWE; return; }
                                    else if (hit.Mode == HitMode.ResizeRow) { this.Cursor = Cursors.SizeNS; return; }
                                    else if (hit.Mode == HitMode.Body) { this.Cursor = Cursors.SizeAll; return; }
                                }
                            }
                        }
                    }
                }
            }
            // Reached on any miss, including a hit whose mode is None.
            this.Cursor = Cursors.Default;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Releasing any button ends panning.
            if (_isPanning) { _isPanning = false; this.Cursor = Cursors.Default; }

            // The overlap check runs only on drop. It compares the element's millimetre rectangle
            // with every other element on the card and restores the position and size, so a move
            // or a resize that overlaps goes back.
            if (!AllowOverlap && _isDraggingElement && SelectedElement != null && SelectedCard != null)
            {
                // Edges that only touch do not count, because RectangleF.IntersectsWith requires a
                // positive overlap.
                RectangleF selfRect = new RectangleF(SelectedElement.X, SelectedElement.Y, SelectedElement.Width, SelectedElement.Height);
                bool hasOverlap = false;
                foreach (var el in SelectedCard.CustomElements)
                {
                    if (el != SelectedElement)
                    {
                        RectangleF otherRect = new RectangleF(el.X, el.Y, el.Width, el.Height);
                        if (selfRect.IntersectsWith(otherRect)) { hasOverlap = true; break; }
                    }
                }

                if (hasOverlap)
                {
                    MessageBox.Show("位置重叠，已退回原位！");
                    SelectedElement.X = _elStartMmX; SelectedElement.Y = _elStartMmY;
                    SelectedElement.Width = _elStartMmW; SelectedElement.Height = _elStartMmH;
                    this.Invalidate(); SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            // Drag state is cleared on every release, so later moves only update the cursor.
            _isDraggingElement = false; _dragInfo = null;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // The card edited is the one picked by the mouse-down of this click.
            if (SelectedCard == null) return;
            var vt = GetViewportTransform();
            int cardIdx = DataSource.IndexOf(SelectedCard);

            var layoutPositions = Engine.LabelLayoutEngine.CalculateLayout(DataSource, IsTight, TemplateMode);
            PointF pos = layoutPositions[cardIdx];
            if (pos.X < 0) return;

            // The regions come back in pixels relative to the page origin, so only the page offset
            // is added below.
            var regions = SelectedCard.GetEditRegions(pos.X, pos.Y, vt.Scale);

            foreach (var region in regions)
            {
                var absRect = new RectangleF(region.Bounds.X + vt.OffX, region.Bounds.Y + vt.OffY, region.Bounds.Width, region.Bounds.Height);
                if (absRect.Contains(e.Location))
                {
                    // Only the first region that contains the point opens the editor. Tag holds
                    // the edited element and _editingField names its text. The editor is a child
                    // control, so its bounds are in the canvas's client pixels.
                    _editingCard = SelectedCard; _editingField = region.TargetField; _editor.Tag = region.ElementRef; _editor.Bounds = Rectangle.Round(absRect);
                    var oldFont = _editor.Font;

                    if (region.ElementRef is TextElement te)
                    {
                        _editor.Text = te.Text;
                        // Font height follows the element's millimetre size at the current scale,
                        // with a 1-pixel floor. Example: 5 mm at 3 pixels per millimetre gives
                        // 11.25 pixels.
                        _editor.Font = new Font(FontManager.GetFamily(te.FontName), Math.Max(1f, te.FontSizeMm * vt.Scale * 0.75f), FontStyle.Regular, GraphicsUnit.Pixel);
                        _editor.TextAlign = te.Alignment == StringAlignment.Near ? HorizontalAlignment.Left : (te.Alignment == StringAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Center);
                    }
                    else if (region.ElementRef is TableElement tbl)
                    {
                        // The cell index is the part of the field name after the first underscore,
                        // so A_4 edits Cells[4]. An index past the cell list opens an empty
                        // editor.
                        int cIdx = int.Parse(_editingField.Split('_')[1]);
                        _editor.Text = cIdx < tbl.Cells.Count ? tbl.Cells[cIdx] : "";
                        _editor.Font = new Font(FontManager.GetFamily(tbl.FontName), Math.Max(1f, tbl.FontSizeMm * vt.Scale * 0.75f), FontStyle.Regular, GraphicsUnit.Pixel);
                        _editor.TextAlign = tbl.Alignment == StringAlignment.Near ? HorizontalAlignment.Left : (tbl.Alignment == StringAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Center);
                    }
                    else
                    {
                        // Any field other than Name1 shows Name2.
                        _editor.Text = _editingField == "Name1" ? SelectedCard.Name1 : SelectedCard.Name2;
                        _editor.Font = new Font(FontManager.GetFamily(SelectedCard.FontName), Math.Max(1f, SelectedCard.FontSizeMm * vt.Scale * 0.75f), FontStyle.Regular, GraphicsUnit.Pixel);
                        _editor.TextAlign = HorizontalAlignment.Center;
                    }
                    // The font made for the previous edit is released once replaced; the font
                    // inherited from the canvas before the first edit stays.
                    if (oldFont != _editor.Font && oldFont != this.Font) oldFont.Dispose();

                    _editor.Visible = true; _editor.Focus(); _editor.SelectAll(); break;
                }
            }
        }

        /// <summary>
        /// Runs whenever the editor loses focus, whether by Enter, a click on the canvas or any
        /// other focus change. The element held in Tag decides where the text goes. A cell index
        /// out of range or a card field other than Name1 or Name2 drops the edit.
        /// </summary>
        private void CommitEdit(object sender, EventArgs e)
        {
            _editor.Visible = false;
            if (_editingCard != null)
            {
                if (_editor.Tag is TextElement te) { te.Text = _editor.Text; }
                else if (_editor.Tag is TableElement tbl) { int cIdx = int.Parse(_editingField.Split('_')[1]); if (cIdx < tbl.Cells.Count) tbl.Cells[cIdx] = _editor.Text; }
                else { if (_editingField == "Name1") _editingCard.Name1 = _editor.Text; else if (_editingField == "Name2") _editingCard.Name2 = _editor.Text; }

                this.Invalidate();
            }
        }

        /// <summary>
        /// Translates to the page origin and draws in pixels relative to the page. It draws a faint
        /// shadow offset by 3 pixels, then the white page and its border, then each placed card at
        /// its millimetre position times the scale.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.HighQuality; g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.PixelOffsetMode = PixelOffsetMode.HighQuality;

            var vt = GetViewportTransform();
            g.TranslateTransform(vt.OffX, vt.OffY);
            using (var shadow = new SolidBrush(Color.FromArgb(20, 0, 0, 0))) g.FillRectangle(shadow, 3, 3, Engine.LabelLayoutEngine.A4WidthMm * vt.Scale, Engine.LabelLayoutEngine.A4HeightMm * vt.Scale);
            g.FillRectangle(Brushes.White, 0, 0, Engine.LabelLayoutEngine.A4WidthMm * vt.Scale, Engine.LabelLayoutEngine.A4HeightMm * vt.Scale);
            using (var border = new Pen(Color.FromArgb(100, 100, 100), 1)) g.DrawRectangle(border, 0, 0, Engine.LabelLayoutEngine.A4WidthMm * vt.Scale, Engine.LabelLayoutEngine.A4HeightMm * vt.Scale);

            var layoutPositions = Engine.LabelLayoutEngine.CalculateLayout(DataSource, IsTight, TemplateMode);

            for (int i = 0; i < DataSource.Count; i++)
            {
                PointF pos = layoutPositions[i];
                if (pos.X < 0) continue;
                DataSource[i].DrawCard(g, pos.X, pos.Y, vt.Scale, false);

                // Prints the card's millimetre coordinates 2 mm above it, for every card in
                // TemplateMode 3 and otherwise only for selected cards.
                if (TemplateMode == 3 || DataSource[i].IsSelected)
                {
                    using (var caption = new Font("Arial", 6f)) g.DrawString($"[{pos.X:F1}, {pos.Y:F1}]", caption, Brushes.Gray, pos.X * vt.Scale, (pos.Y - 2f) * vt.Scale);
                }
            }
            // Resets the transform so later drawing on this Graphics is not offset.
            g.ResetTransform();
        }
    }
}
