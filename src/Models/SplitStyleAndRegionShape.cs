/*
 * Two enums: five split styles and five region shapes, a rectangle or triangles.
 */
namespace DoorbellLabelPrinter.Models
{
    public enum SplitStyle { Vertical, Horizontal_TL_BR, Horizontal_TR_BL, Diagonal_TL_BR, Diagonal_BL_TR }
    public enum RegionShape { Rect, TriangleBL, TriangleTR, TriangleTL, TriangleBR }
}
