/*
 * Owner-drawn dark drop-down list. OnDrawItem paints each list item either as text or as a sample
 * line, with the line style chosen from the item's index. After every normal paint, WndProc paints
 * the button strip, the arrow and the border over the control in the configurable colours.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DoorbellLabelPrinter.Models;

namespace DoorbellLabelPrinter.Controls
{
    public class DarkComboBox : ComboBox
    {
        private const int WM_PAINT = 0x000F;
        
        public Color BorderColor { get; set; } = Color.FromArgb(80, 80, 80);
        public Color ButtonColor { get; set; } = Color.FromArgb(45, 45, 48);
        public Color ArrowColor { get; set; } = Color.FromArgb(200, 200, 200);
        public Color HighlightColor { get; set; } = Color.FromArgb(0, 122, 204);
        
        public bool IsLineStylePreview { get; set; } = false; // 用于区分画文字还是画线段预览

        /// <summary>
        /// BackColor takes ButtonColor's value only here, so setting ButtonColor later recolours
        /// the button strip in WndProc but not the item background. OwnerDrawFixed is what sends
        /// item painting through OnDrawItem, at 24 pixels per item.
        /// </summary>
        public DarkComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            FlatStyle = FlatStyle.Flat;
            this.BackColor = ButtonColor;
            this.ForeColor = Color.FromArgb(230, 230, 230);
            ItemHeight = 24;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // An index of -1 arrives when there is no item to draw, such as in an empty list, and
            // Items[-1] would throw.
            if (e.Index < 0) return;
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) using (Brush back = new SolidBrush(HighlightColor)) e.Graphics.FillRectangle(back, e.Bounds);
            else using (Brush back = new SolidBrush(BackColor)) e.Graphics.FillRectangle(back, e.Bounds);
            
            // In preview mode the item's index is cast to CustomLineStyle, so the items must be
            // added in the enum's value order for each sample to match its entry; the item text is
            // not drawn.
            if (IsLineStylePreview)
            {
                // 渲染下拉预览：在列表项画一条带虚线/花纹的实线
                CustomLineStyle style = (CustomLineStyle)e.Index;
                using (Pen p = new Pen(ForeColor, 2f))
                {
                    LabelModelHelper.ApplyLineStyleToPen(p, style);
                    // The line sits at the item's vertical centre and runs 10 pixels in from each
                    // side.
                    float y = e.Bounds.Y + e.Bounds.Height / 2f;
                    e.Graphics.DrawLine(p, e.Bounds.X + 10, y, e.Bounds.Right - 10, y);
                }
            }
            else
            {
                string text = Items[e.Index].ToString();
                using (Brush textBrush = new SolidBrush(ForeColor))
                using (StringFormat sf = new StringFormat { LineAlignment = StringAlignment.Center })
                {
                    e.Graphics.DrawString(text, Font, textBrush, new RectangleF(e.Bounds.X + 5, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height), sf);
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base paint runs first so the custom strokes land on top of it rather than being
            // painted over.
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && DropDownStyle == ComboBoxStyle.DropDownList)
            {
                using (Graphics g = Graphics.FromHwnd(Handle))
                {
                    // Example: for a 120x24 control and a 17-pixel scroll bar width, the strip
                    // covers x 103 to 119, and the arrow is a downward triangle with corners
                    // (106,10), (114,10) and (110,14).
                    int btnWidth = SystemInformation.VerticalScrollBarWidth;
                    using (Brush bg = new SolidBrush(ButtonColor)) g.FillRectangle(bg, new Rectangle(Width - btnWidth, 0, btnWidth, Height));
                    int cx = Width - 14; int cy = Height / 2 - 2;
                    using (Brush triBrush = new SolidBrush(ArrowColor)) g.FillPolygon(triBrush, new Point[] { new Point(cx, cy), new Point(cx + 8, cy), new Point(cx + 4, cy + 4) });
                    // Width - 1 and Height - 1 keep the one-pixel border's right and bottom edges
                    // inside the control.
                    using (Pen p = new Pen(BorderColor, 1)) g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
                }
            }
        }
    }
}
