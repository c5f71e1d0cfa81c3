/*
 * Two enums: line dash styles and the element parts a hit test finds.
 */
namespace DoorbellLabelPrinter.Models
{
    public enum CustomLineStyle { Solid, Dot, Dash, DashDot, LongDash, SparseDot }
    public enum HitMode { None, Body, ResizeBottomRight, ResizeCol, ResizeRow }
}
