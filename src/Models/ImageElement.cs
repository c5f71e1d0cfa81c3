/*
 * Draws a bitmap stretched to the element's scaled rectangle, or a gray outline when there is no
 * image. It offers no text edit regions.
 */
using System.Xml.Serialization;

namespace DoorbellLabelPrinter.Models
{
    public class ImageElement : BaseElement
    {
        /// <summary>
        /// The bitmap is not written to XML, so a layout loaded from XML starts with it null and
        /// draws the gray frame.
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Image SourceImage { get; set; }

        public override void Draw(System.Drawing.Graphics g, float ox, float oy, float scale, bool isPrinting = false)
        {
            float px = (ox + X) * scale;
            float py = (oy + Y) * scale;
            float pw = Width * scale;
            float ph = Height * scale;

            if (SourceImage != null)
                g.DrawImage(SourceImage, new System.Drawing.RectangleF(px, py, pw, ph));
            else
                g.DrawRectangle(System.Drawing.Pens.Gray, px, py, pw, ph);

            DrawSelectionBox(g, px, py, pw, ph, isPrinting);
        }

        /// <summary>
        /// Empty list, so images add nothing to a card's edit regions.
        /// </summary>
        public override System.Collections.Generic.List<EditRegion> GetEditRegions(float ox, float oy, float scale)
        {
            return new System.Collections.Generic.List<EditRegion>();
        }
    }
}
