/*
 * Holds a grid's column and row counts and their product, the cards per sheet.
 */
namespace DoorbellLabelPrinter.Engine
{
    public class LayoutResult
    {
        public int Columns { get; set; }
        public int Rows { get; set; }
        public int MaxPerSheet => Columns * Rows;
    }
}
