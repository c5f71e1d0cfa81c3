/*
 * Enum of six table styles, from all borders to none.
 */
namespace DoorbellLabelPrinter.Models
{
    public enum TableStyle
    {
        AllBorders, HorizontalLinesOnly, HeaderUnderlineOnly, ZebraStripes, BoldHeaderGrid, NoBorders
    }
}
