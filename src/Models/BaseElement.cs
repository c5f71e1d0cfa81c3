/*
 * Defines what every positioned label element shares: a rectangle plus font and alignment
 * settings. Drawing and edit-region lookup are left to each subclass. Screen positions come from
 * (origin + X) * scale, so the same element data serves both preview and print, and GetHitInfo and
 * DrawSelectionBox use that same mapping.
 */
namespace DoorbellLabelPrinter.Models
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read lists typed as BaseElement that hold these
    /// subclasses, such as LabelCard.CustomElements.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(TextElement))]
    [System.Xml.Serialization.XmlInclude(typeof(TableElement))]
    [System.Xml.Serialization.XmlInclude(typeof(ImageElement))]
    public abstract class BaseElement
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public string FontName { get; set; } = "Arial";
        public float FontSizeMm { get; set; } = 4f;
        public System.Drawing.StringAlignment Alignment { get; set; } = System.Drawing.StringAlignment.Center;
        /// <summary>
        /// Selection and overflow are runtime view state, so they are left out of the saved XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsSelected { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool HasOverflow { get; set; } = false;

        public abstract void Draw(System.Drawing.Graphics g, float originX, float originY, float scale, bool isPrinting = false);
        public abstract System.Collections.Generic.List<EditRegion> GetEditRegions(float ox, float oy, float scale);

        /// <summary>
        /// Maps the element to pixels and tests the mouse against it, returning null when outside.
        /// An 8-pixel square inside the bottom-right corner gives a resize hit. Example: X=10, Y=5,
        /// Width=20, Height=8, origin 0 and scale 4 give a body of 40..120 by 20..52 and a resize
        /// zone of 112..120 by 44..52.
        /// </summary>
        public virtual HitInfo GetHitInfo(float mx, float my, float ox, float oy, float scale)
        {
            float cx = (ox + X) * scale, cy = (oy + Y) * scale;
            float cw = Width * scale, ch = Height * scale;
            if (mx >= cx && mx <= cx + cw && my >= cy && my <= cy + ch)
            {
                if (mx >= cx + cw - 8 && my >= cy + ch - 8) return new HitInfo { Element = this, Mode = HitMode.ResizeBottomRight };
                return new HitInfo { Element = this, Mode = HitMode.Body };
            }
            return null;
        }

        protected void DrawSelectionBox(System.Drawing.Graphics g, float px, float py, float pw, float ph, bool isPrinting)
        {
            if (IsSelected && !isPrinting)
            {
                using (var pen = new System.Drawing.Pen(System.Drawing.Color.Black, 1f) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    g.DrawRectangle(pen, px, py, pw, ph);
                g.FillRectangle(System.Drawing.Brushes.White, px + pw - 4, py + ph - 4, 8, 8);
                g.DrawRectangle(System.Drawing.Pens.Black, px + pw - 4, py + ph - 4, 8, 8);
            }
        }
    }
}
