namespace DoorbellLabelPrinter.Models
{
    /// <summary>
    /// A double-click area in pixels and the field it edits; the card's own name regions leave
    /// ElementRef null.
    /// </summary>
    public class EditRegion
    {
        public string TargetField { get; set; }
        public BaseElement ElementRef { get; set; }
        public System.Drawing.RectangleF Bounds { get; set; }
    }
}
