/*
 * Checks the rules under the jobs without a form: how many cards fit an A4 sheet and where the
 * grid and mixed packing place them, how a table keeps its cells when resized, how line styles map
 * to pen patterns, how a language file is read and which family an unknown font name gets. Sizes
 * and positions are in millimetres; the results place cards from 8 mm at the left and 10 mm at the
 * top, with 8 mm kept at the right and 10 mm at the bottom.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DoorbellLabelPrinter.Engine;
using DoorbellLabelPrinter.Managers;
using DoorbellLabelPrinter.Models;
using Xunit;

namespace DoorbellLabelPrinter.Tests
{
    /// <summary>
    /// The rules the jobs rest on: sheet layout, fitting text, tables, language files and fonts.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CapacityCountsWholeCardsWithGapsOnTheA4PrintArea()
        {
            // Twenty tight rows take 20 × 13.5 = 270 mm of the 277 mm height; a 21st would need
            // 283.5.
            Assert.Equal((3, 16), Capacity(62f, 13.5f, false));
            Assert.Equal((3, 20), Capacity(62f, 13.5f, true));
            // 86 by 84.5 mm gives 2 by 3, the six cards of mode 2.
            Assert.Equal((2, 3), Capacity(86f, 84.5f, false));
            // A 200 mm card is wider than the 194 mm between the side margins, so the sheet holds
            // none.
            Assert.Equal(0, LabelLayoutEngine.CalculateMaxCapacity(200f, 20f, false).MaxPerSheet);
        }

        static (int, int) Capacity(float w, float h, bool tight)
        {
            var r = LabelLayoutEngine.CalculateMaxCapacity(w, h, tight);
            return (r.Columns, r.Rows);
        }

        [Fact]
        public void GridSpreadsSpareSpaceBetweenCardsAndClosesRowsWhenTight()
        {
            var cards = Enumerable.Range(0, 49).Select(_ => new LabelCard { Width = 62f, Height = 13.5f }).ToList();
            var pos = LabelLayoutEngine.CalculateLayout(cards, false, 0);
            // Three 62 mm columns from 8 mm leave 8 mm spare up to 202 mm, spread as two 4 mm
            // gaps: 8, 74, 140.
            Assert.Equal(new[] { 8f, 74f, 140f }, pos.Take(3).Select(p => p.X));
            // Sixteen rows use 216 mm of the 277 mm height; the 61 mm left is split over 15 gaps.
            Assert.Equal(10f + 61f / 15f + 13.5f, pos[3].Y, 3);
            // A card past the sheet's capacity goes on below it.
            Assert.True(pos[48].Y + 13.5f > LabelLayoutEngine.A4HeightMm - LabelLayoutEngine.MarginBottomMm);
            // Tight layout drops the gaps, so row 2 starts at 10 + 13.5.
            Assert.Equal(10f + 13.5f, LabelLayoutEngine.CalculateLayout(cards, true, 0)[3].Y, 3);
        }

        [Fact]
        public void MixedPackingFillsTopThenLeftAndPutsACardThatDoesNotFitAtMinus1000()
        {
            var cards = new List<LabelCard> { new LabelCard { Width = 86f, Height = 84.5f }, new LabelCard { Width = 48f, Height = 13.5f }, new LabelCard { Width = 86f, Height = 84.5f } };
            var pos = LabelLayoutEngine.CalculateLayout(cards, false, 3);
            // Mixed packing uses 3 mm gaps: the small card goes right of the first at 8 + 86 + 3 =
            // 97, and the third card under it at 10 + 13.5 + 3 = 26.5.
            Assert.Equal(new[] { new PointF(8f, 10f), new PointF(97f, 10f), new PointF(97f, 26.5f) }, pos);

            var full = Enumerable.Range(0, 6).Select(_ => new LabelCard { Width = 86f, Height = 84.5f }).ToList();
            // Six large cards fill the sheet, yet a 20 by 10 mm card still fits in the space left.
            Assert.False(LabelLayoutEngine.CanFitNewCardInMixedMode(full, 86f, 84.5f));
            Assert.True(LabelLayoutEngine.CanFitNewCardInMixedMode(full, 20f, 10f));
            full.Add(new LabelCard { Width = 86f, Height = 84.5f });
            Assert.Equal(new PointF(-1000, -1000), LabelLayoutEngine.CalculateLayout(full, false, 3)[6]);
        }

        [Fact]
        public void TableResizeKeepsCellsByRowAndColumn()
        {
            var table = new TableElement { Cells = new List<string> { "A", "B", "C", "D" } };
            table.ColRatios.AddRange(new[] { 0.7f, 0.3f });
            // A new column appends an empty cell to each row and resets the widths to equal
            // thirds.
            table.AddCol();
            Assert.Equal(new[] { "A", "B", "", "C", "D", "" }, table.Cells);
            Assert.Equal(new[] { 1f / 3, 1f / 3, 1f / 3 }, table.ColRatios);
            table.RemoveRow();
            // The second RemoveRow leaves the table at its single row.
            table.RemoveRow();
            Assert.Equal(new[] { "A", "B", "" }, table.Cells);
            Assert.Equal(1, table.Rows);
        }

        [Fact]
        public void EachLineStyleHasItsOwnPattern()
        {
            var patterns = System.Enum.GetValues(typeof(CustomLineStyle)).Cast<CustomLineStyle>().Select(style =>
            {
                using (var pen = new Pen(Color.Black, 2f))
                {
                    LabelModelHelper.ApplyLineStyleToPen(pen, style);
                    // A solid pen is named solid; other styles are told apart by their dash
                    // pattern at pen width 2.
                    return pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Solid ? "solid" : string.Join(",", pen.DashPattern);
                }
            });
            Assert.Equal(6, patterns.Distinct().Count());
        }

        [Fact]
        public void LanguageFileSplitsAtTheFirstEqualsSkipsCommentsAndFallsBackOnEmptyValues()
        {
            string file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Languages", "Test.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The lines hold a # comment, a value containing =, an empty value, a repeated key and
            // an escaped newline.
            File.WriteAllText(file, "# Hint=comment\nHint=a=b\nEmpty=\nTwice=first\nTwice=second\nLines=one\\ntwo\n");
            try
            {
                I18nManager.LoadLanguage("Test");
                // Splitting at the first = keeps a=b, an empty value returns its key, the first of
                // two entries wins and \n becomes a newline.
                Assert.Equal(("a=b", "Empty", "first", "one\ntwo"), (I18nManager.T("Hint"), I18nManager.T("Empty"), I18nManager.T("Twice"), I18nManager.T("Lines")));
                // A commented line defines nothing, so its key comes back unchanged.
                Assert.Equal("# Hint", I18nManager.T("# Hint"));
            }
            finally { File.Delete(file); I18nManager.LoadLanguage("English"); }
        }

        [Fact]
        public void UnknownFontFallsBackToSansSerif()
        {
            // An unknown or empty family name resolves to the generic sans-serif family.
            Assert.Equal(FontFamily.GenericSansSerif.Name, FontManager.GetFamily("No Such Font 821").Name);
            Assert.Equal(FontFamily.GenericSansSerif.Name, FontManager.GetFamily("").Name);
        }
    }
}
