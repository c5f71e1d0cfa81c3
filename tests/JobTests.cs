/*
 * Drives the designer end to end: every test opens the main form through Ui.Open, acts on its
 * controls or on the canvas, and checks the cards and elements the canvas holds. Card positions
 * come from LabelLayoutEngine.CalculateLayout in millimetres, and Ui.At maps a sheet position to a
 * canvas point, so presses land where a user would click. Ui.Modal runs an action and returns the
 * texts of the message boxes it raised, which the tests compare. Some tests write to disk: the
 * save file, the Languages folder, lang.ini and the Fonts folder, and the language test resets
 * English in finally.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DoorbellLabelPrinter.Models;
using Xunit;

namespace DoorbellLabelPrinter.Tests
{
    /// <summary>
    /// One test for each job of the program, run through Form1 as a user runs it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartOpensTheDesignerWith48Cards()
        {
            using (var form = Ui.Open())
            {
                Assert.Equal("821 Label Design Tool", form.Text);
                // Menu texts keep the ampersand that marks the Alt-key letter, so they are
                // compared with it.
                Assert.Equal(new[] { "File (&F)", "Language (&L)" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                var canvas = Ui.Canvas(form);
                // 48 matches the 3 columns by 16 rows that CalculateMaxCapacity gives for a 62 by
                // 13.5 mm card.
                Assert.Equal(48, canvas.DataSource.Count);
                Assert.All(canvas.DataSource, c => Assert.Equal("Text", c.Name1));
                Assert.Contains(Ui.All(form), c => c.Text == "Total Elements on A4: 48");
            }
        }

        [Fact]
        public void DesignModesFillTheirOwnCardsAndKeepThem()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                // The mode-0 list object is kept so that, after modes 1 to 3 have built their own
                // lists, Assert.Same can show that coming back restores this very list with its
                // edited first card.
                var single = canvas.DataSource;
                single[0].Name1 = "Kept";
                Ui.Mode(form, 1);
                Assert.Equal(48, canvas.DataSource.Count);
                // Mode 1 cards are 48 by 13.5 mm and drawn with a dashed line.
                Assert.All(canvas.DataSource, c => { Assert.Equal(1, c.CardType); Assert.Equal(new SizeF(48f, 13.5f), new SizeF(c.Width, c.Height)); Assert.Equal(CustomLineStyle.Dash, c.LineStyle); });
                Ui.Mode(form, 2);
                // Six is the 2 by 3 that CalculateMaxCapacity gives for an 86 by 84.5 mm card.
                Assert.Equal(6, canvas.DataSource.Count);
                Assert.All(canvas.DataSource, c => { Assert.Equal(2, c.CardType); Assert.Equal(new SizeF(86f, 84.5f), new SizeF(c.Width, c.Height)); });
                Ui.Mode(form, 3);
                // Mixed mode starts empty; its cards come from the add buttons tested further
                // down.
                Assert.Empty(canvas.DataSource);
                Ui.Mode(form, 0);
                Assert.Same(single, canvas.DataSource);
                Assert.Equal("Kept", canvas.DataSource[0].Name1);
                // Mode 0 cards keep their 62 by 13.5 mm size after the other modes have been
                // visited.
                Assert.Equal(new SizeF(62f, 13.5f), new SizeF(single[0].Width, single[0].Height));
            }
        }

        [Fact]
        public void SeamlessCutClosesRowsAndIsForcedOffInMixedMode()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                // Controls are found by caption; checking this box sets canvas.IsTight, which the
                // layout call below reads.
                var tight = Ui.Find<CheckBox>(form, "Seamless Cut (Vertical Merge Only)");
                tight.Checked = true;
                var pos = Engine.LabelLayoutEngine.CalculateLayout(canvas.DataSource, canvas.IsTight, 0);
                // With three cards per row pos[3] opens the second row, and in tight layout it
                // sits exactly one card height, 13.5 mm, under the first.
                Assert.Equal(pos[0].Y + 13.5f, pos[3].Y, 3);
                Ui.Mode(form, 3);
                // Entering mixed mode unchecks and disables the option and clears IsTight, so
                // mixed packing runs without it.
                Assert.False(tight.Checked);
                Assert.False(tight.Enabled);
                Assert.False(canvas.IsTight);
            }
        }

        [Fact]
        public void EditNamesReplacesTheNameOfTheClickedHalf()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                var pos = Engine.LabelLayoutEngine.CalculateLayout(canvas.DataSource, false, 0);
                // 30, 6 mm inside the first 62 by 13.5 mm card is its middle; Ui.Edit
                // double-clicks there and types the new name.
                Ui.Edit(canvas, Ui.At(canvas, pos[0].X + 30, pos[0].Y + 6), "Anna Maria Schmidt");
                Assert.Equal("Anna Maria Schmidt", canvas.DataSource[0].Name1);

                Ui.Mode(form, 1);
                var card = canvas.DataSource[0];
                card.SplitStyle = SplitStyle.Diagonal_TL_BR;
                // The layout is computed again for mode 1, whose narrower cards sit at other
                // positions.
                pos = Engine.LabelLayoutEngine.CalculateLayout(canvas.DataSource, false, 1);
                // At x 40 mm the top-left to bottom-right diagonal of a 48 by 13.5 mm card lies at
                // 11.25 mm, so (40, 3) is above it and edits Name2; at x 8 it lies at 2.25 mm, so
                // (8, 10) is below it and edits Name1.
                Ui.Edit(canvas, Ui.At(canvas, pos[0].X + 40, pos[0].Y + 3), "Bo");
                Ui.Edit(canvas, Ui.At(canvas, pos[0].X + 8, pos[0].Y + 10), "Li");
                Assert.Equal(("Li", "Bo"), (card.Name1, card.Name2));

                // A name that can't fit shows the red "!" beside the card.
                Ui.Mode(form, 0);
                // 8, 10 mm is the first card's origin on the sheet, so this clicks the middle of
                // card 0 again.
                Ui.Edit(canvas, Ui.At(canvas, 8 + 30, 10 + 6), new string('W', 100));
                // Refresh forces the repaint after which HasOverflow is asserted for a hundred W
                // characters.
                canvas.Refresh();
                Assert.True(canvas.DataSource[0].HasOverflow);
            }
        }
    
        [Fact]
        public void GlobalDefaultsApplyToEveryCardOfTheMode()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                Ui.Mode(form, 1);
                // Panels are reached through the Parent of their heading label; here combos[1] is
                // the split, combos[2] the line style, numbers[0] the font size and numbers[1] the
                // line thickness.
                var globals = Ui.Find<Label>(form, "Global Default Settings").Parent;
                var combos = Ui.All(globals).OfType<ComboBox>().ToList();
                var numbers = Ui.All(globals).OfType<NumericUpDown>().ToList();
                // Only the size changes: the split and line style stay as the cards were made.
                numbers[0].Value = 5.0m;
                Assert.All(canvas.DataSource, c => Assert.Equal((5f, "Arial", SplitStyle.Vertical, CustomLineStyle.Dash), (c.FontSizeMm, c.FontName, c.SplitStyle, c.LineStyle)));
                // Enum values serve as combo indexes, so the items are listed in enum order.
                combos[1].SelectedIndex = (int)SplitStyle.Diagonal_BL_TR;
                combos[2].SelectedIndex = (int)CustomLineStyle.SparseDot;
                numbers[1].Value = 2.5m;
                // Each global box writes into every card of the current mode.
                Assert.All(canvas.DataSource, c => Assert.Equal((SplitStyle.Diagonal_BL_TR, CustomLineStyle.SparseDot, 2.5f), (c.SplitStyle, c.LineStyle, c.LineThickness)));
            }
        }

        [Fact]
        public void CardPropertiesChangeOnlyTheSelectedCard()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                Ui.Mode(form, 1);
                // 28, 15 mm is inside the first mode-1 card, which spans 8 to 56 mm across and 10
                // to 23.5 mm down.
                Ui.Press(canvas, Ui.At(canvas, 8 + 20, 10 + 5));
                var card = canvas.SelectedCard;
                Assert.Same(canvas.DataSource[0], card);
                var panel = Ui.Find<Label>(form, "Selected Card Properties").Parent;
                // The card panel is shown once a card is selected.
                Assert.True(panel.Visible);
                var combos = Ui.All(panel).OfType<ComboBox>().ToList();
                // The first number box of this panel is the card's font size.
                Ui.All(panel).OfType<NumericUpDown>().First().Value = 6.0m;
                combos[1].SelectedIndex = (int)SplitStyle.Horizontal_TL_BR;
                combos[2].SelectedIndex = (int)CustomLineStyle.LongDash;
                Assert.Equal((6f, SplitStyle.Horizontal_TL_BR, CustomLineStyle.LongDash), (card.FontSizeMm, card.SplitStyle, card.LineStyle));
                // Cards 1 onward keep the mode-1 values of 4 mm text, Vertical split and Dash
                // line, so the edits reached the selected card alone.
                Assert.All(canvas.DataSource.Skip(1), c => Assert.Equal((4f, SplitStyle.Vertical, CustomLineStyle.Dash), (c.FontSizeMm, c.SplitStyle, c.LineStyle)));
            }
        }

        [Fact]
        public void MixedLayoutAddsRearrangesAndDeletesCards()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                // Outside Mixed mode a selected card is not deleted.
                Ui.Mode(form, 2);
                // 48, 50 mm falls on the first 86 by 84.5 mm card of mode 2 and selects it.
                Ui.Press(canvas, Ui.At(canvas, 8 + 40, 10 + 40));
                // Outside mixed mode the button raises one message box and removes nothing.
                Assert.Equal(new[] { "Cannot delete labels in auto-fill mode. Only supported in Mixed mode." }, Ui.Modal(form, () => Ui.Click(form, "Delete Element")));
                Assert.Equal(6, canvas.DataSource.Count);
                Ui.Mode(form, 3);
                Ui.Click(form, "+LB1x5");
                Ui.Click(form, "+LB2x5");
                for (int i = 0; i < 6; i++) Ui.Click(form, "+LB2");
                // Each add button adds one card: one from each of the two x5 buttons, then six
                // from +LB2, eight in all.
                Assert.Equal(8, canvas.DataSource.Count);
                // Six large and two small cards leave no room for another large card.
                Assert.Equal(new[] { "A4 space is full! Cannot add more cards." }, Ui.Modal(form, () => Ui.Click(form, "+LB2")));
                Assert.Equal(8, canvas.DataSource.Count);

                // The button is matched by its full caption, emoji included.
                Ui.Click(form, "🔄 Auto Rearrange Space");
                // Rearranging puts the six type-2 cards first, then the type-0 card from +LB1x5
                // and the type-1 card from +LB2x5.
                Assert.Equal(new[] { 2, 2, 2, 2, 2, 2, 0, 1 }, canvas.DataSource.Select(c => c.CardType));

                var pos = Engine.LabelLayoutEngine.CalculateLayout(canvas.DataSource, false, 3);
                // pos[7] is the last card after rearranging, the type-1 card; 5, 5 mm inside it
                // selects it.
                Ui.Press(canvas, Ui.At(canvas, pos[7].X + 5, pos[7].Y + 5));
                Ui.Click(form, "❌ Delete Selected Label");
                Assert.Equal(new[] { 2, 2, 2, 2, 2, 2, 0 }, canvas.DataSource.Select(c => c.CardType));
                // The count label follows the deletion.
                Assert.Contains(Ui.All(form), c => c.Text == "Total Elements on A4: 7");
            }
        }
    
        [Fact]
        public void FreeElementsAreAddedToTheSelectedLB2Card()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                Ui.Mode(form, 2);
                var pos = Engine.LabelLayoutEngine.CalculateLayout(canvas.DataSource, false, 2);
                // 40, 60 mm lies inside the first large card of mode 2 and makes it the target for
                // new elements.
                Ui.Press(canvas, Ui.At(canvas, pos[0].X + 40, pos[0].Y + 60));
                var card = canvas.SelectedCard;
                for (int i = 0; i < 5; i++) Ui.Click(form, "Add Text");
                Assert.Equal(new[] { "Max 5 text elements allowed per template!" }, Ui.Modal(form, () => Ui.Click(form, "Add Text")));
                // The limit of five counts text elements alone: a table is still added after the
                // refusal.
                Ui.Click(form, "Add Table");
                Assert.Equal(5, card.CustomElements.OfType<TextElement>().Count());
                Assert.Single(card.CustomElements.OfType<TableElement>());

                // With overlap off a new element takes the first free slot down the card.
                Ui.Find<CheckBox>(form, "Allow Overlap").Checked = false;
                // Pressing on the second card makes it the target of the next Add Table.
                Ui.Press(canvas, Ui.At(canvas, pos[1].X + 40, pos[1].Y + 80));
                var other = canvas.SelectedCard;
                Ui.Click(form, "Add Table");
                Ui.Click(form, "Add Table");
                Assert.Equal(new[] { 5f, 41f }, other.CustomElements.Select(e => e.Y));
                // A third table finds no free slot under the one at Y 41 and is refused without
                // being added.
                Assert.Equal(new[] { "Not enough space or overlap detected!" }, Ui.Modal(form, () => Ui.Click(form, "Add Table")));
                Assert.Equal(2, other.CustomElements.Count);

                // 10, 50 mm hits the table at Y 41, so the press selects that element and not just
                // the card.
                Ui.Press(canvas, Ui.At(canvas, pos[1].X + 10, pos[1].Y + 50));
                Assert.Same(other.CustomElements[1], canvas.SelectedElement);
                Ui.Click(form, "Delete Element");
                // Deleting the selected element removes that table alone, leaving the one at Y 5.
                Assert.Equal(new[] { 5f }, other.CustomElements.Select(e => e.Y));
            }
        }

        [Fact]
        public void ElementsMoveResizeAndGoBackFromAnOverlappingDrop()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                Ui.Mode(form, 2);
                var pos = Engine.LabelLayoutEngine.CalculateLayout(canvas.DataSource, false, 2);
                PointF o = pos[0];
                Ui.Press(canvas, Ui.At(canvas, o.X + 40, o.Y + 60));
                Ui.Click(form, "Add Text");
                var text = (TextElement)canvas.SelectedCard.CustomElements[0];

                // Body drag moves it in millimetres and keeps it inside the card.
                Ui.Drag(canvas, Ui.At(canvas, o.X + 20, o.Y + 10), Ui.At(canvas, o.X + 30, o.Y + 30));
                // The drag adds 10 mm to X and 20 mm to Y, so the text started at 5, 5 and ends at
                // 15, 25.
                Assert.Equal(15f, text.X, 0);
                Assert.Equal(25f, text.Y, 0);
                Ui.Drag(canvas, Ui.At(canvas, o.X + 30, o.Y + 30), Ui.At(canvas, o.X + 200, o.Y + 30));
                // A 170 mm move right is clamped so the 40 mm wide text ends at the 86 mm card
                // edge: X = 86 − 40 = 46.
                Assert.Equal(86f - 40f, text.X, 2);

                // The bottom-right handle resizes, never below 3 mm.
                Ui.Drag(canvas, Ui.At(canvas, o.X + text.X + 39.8f, o.Y + text.Y + 9.8f), Ui.At(canvas, o.X + text.X - 20, o.Y + text.Y - 20));
                // The grab point 0.2 mm inside the corner of the 40 by 10 mm box is on the handle;
                // dragging 20 mm up and left past the top-left corner is held at 3 by 3.
                Assert.Equal((3f, 3f), (text.Width, text.Height));

                // A table's column divider moves width between its neighbours.
                Ui.Click(form, "Add Table");
                var table = (TableElement)canvas.SelectedCard.CustomElements[1];
                // The press selects the table so its column divider can then be dragged.
                Ui.Press(canvas, Ui.At(canvas, o.X + table.X + 10, o.Y + table.Y + 5));
                Ui.Drag(canvas, Ui.At(canvas, o.X + table.X + 30, o.Y + table.Y + 5), Ui.At(canvas, o.X + table.X + 36, o.Y + table.Y + 5));
                // Moving the divider from 30 to 36 mm into the table raises the first ratio to
                // 0.6; the second loses the same share, so the ratios still sum to 1.
                Assert.Equal(0.6f, table.ColRatios[0], 1);
                Assert.Equal(1f, table.ColRatios.Sum(), 3);

                // Double-click edits a cell.
                Ui.Edit(canvas, Ui.At(canvas, o.X + table.X + 10, o.Y + table.Y + 22), "Room 12");
                // Cells are stored row by row, so the cell in row 2, column 1 is index 2 of the 2
                // by 2 table.
                Assert.Equal(new[] { "", "", "Room 12", "" }, table.Cells);

                // With overlap off, a drop onto another element goes back.
                Ui.Find<CheckBox>(form, "Allow Overlap").Checked = false;
                // The table's place is recorded to show that the refused drop restores it.
                float x = table.X, y = table.Y;
                var from = Ui.At(canvas, o.X + table.X + 10, o.Y + table.Y + 5);
                // A one-pixel move left and down counts as an overlapping drop, raising one
                // message box.
                Assert.Equal(new[] { "位置重叠，已退回原位！" }, Ui.Modal(form, () => Ui.Drag(canvas, from, new Point(from.X - 1, from.Y + 1))));
                Assert.Equal((x, y), (table.X, table.Y));
            }
        }

        [Fact]
        public void ElementPropertiesShowAndPlaceTheSelectedElement()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                Ui.Mode(form, 2);
                Ui.Press(canvas, Ui.At(canvas, 8 + 40, 10 + 60));
                Ui.Click(form, "Add Text");
                // The press at 18, 20 mm selects the new text element, which sits at 5, 5 inside
                // the card.
                Ui.Press(canvas, Ui.At(canvas, 8 + 10, 10 + 10));
                var text = canvas.SelectedElement;
                var panel = Ui.Find<Label>(form, "Element Properties").Parent;
                // Number boxes in this panel: [0] X, [1] Y, [2] font size, [3] table border
                // thickness.
                var numbers = Ui.All(panel).OfType<NumericUpDown>().ToList();

                // Center places the 40 mm text on the 86 mm card at X 23, and the X box shows it;
                // a later font change keeps it there.
                Ui.Click(form, "Center");
                Assert.Equal((23f, 23m), (text.X, numbers[0].Value));
                numbers[2].Value = 6.0m;
                Assert.Equal((23f, 6f), (text.X, text.FontSizeMm));
                Ui.Click(form, "Right");
                // Right places the 40 mm text at 86 − 40 = 46 mm.
                Assert.Equal(46m, numbers[0].Value);
                numbers[1].Value = 30m;
                Assert.Equal(30f, text.Y);
                // The second combo of the panel is the text alignment; index 0 gives
                // StringAlignment.Near.
                Ui.All(panel).OfType<ComboBox>().ElementAt(1).SelectedIndex = 0;
                Assert.Equal(StringAlignment.Near, text.Alignment);

                Ui.Click(form, "Add Table");
                // 8, 8 mm on the card hits the table, since the text has moved away to X 46, Y 30.
                Ui.Press(canvas, Ui.At(canvas, 8 + 8, 10 + 8));
                var table = (TableElement)canvas.SelectedElement;
                Ui.Click(form, "+Row");
                Ui.Click(form, "+Col");
                // +Row and +Col each grow the 2 by 2 table by one.
                Assert.Equal((3, 3), (table.Rows, table.Cols));
                // The third combo is the table style, indexed by TableStyle value.
                Ui.All(panel).OfType<ComboBox>().ElementAt(2).SelectedIndex = (int)TableStyle.ZebraStripes;
                numbers[3].Value = 2m;
                Assert.Equal((TableStyle.ZebraStripes, 2f), (table.Style, table.BorderThickness));
            }
        }
    
        [Fact]
        public void ViewZoomsWithCtrlWheelOverTheClickedCanvasPansAndResets()
        {
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                var zoom = Ui.Find<Label>(form, "100%");
                // start is the canvas point of the sheet origin at 100% zoom, where the reset must
                // bring it back.
                var start = Ui.At(canvas, 0, 0);
                // The pointer is put on the canvas centre and clicked there so the canvas takes
                // the wheel steps.
                var p = canvas.PointToScreen(new Point(canvas.Width / 2, canvas.Height / 2));
                Ui.X($"mousemove {p.X} {p.Y} click 1");
                // Each step waits for the program, so the wheel is read while the key is held.
                foreach (var step in new[] { "keydown ctrl", "click 4", "click 4", "keyup ctrl" }) Ui.X(step);
                // X11 buttons 4 and 5 are wheel up and down; two steps up from 100% give 120%, 10%
                // a step.
                Assert.Equal("120%", zoom.Text);
                foreach (var step in new[] { "keydown ctrl", "click 5", "click 5", "click 5", "click 5", "click 5", "click 5", "click 5", "keyup ctrl" }) Ui.X(step);
                // Seven steps down from 120% reach 50%, which both the label and ZoomFactor show.
                Assert.Equal(("50%", 0.5f), (zoom.Text, canvas.ZoomFactor));

                Ui.Click(form, "100% Fit Center");
                foreach (var step in new[] { "keydown shift", "mousedown 1", $"mousemove {p.X + 40} {p.Y + 30}", "mouseup 1", "keyup shift" }) Ui.X(step);
                // Shift with a left-button drag pans: moving the pointer by 40, 30 pixels moves
                // the sheet origin by the same pixels.
                Assert.Equal(new Point(start.X + 40, start.Y + 30), Ui.At(canvas, 0, 0));
                Ui.Click(form, "100% Fit Center");
                // The reset restores both 100% zoom and the origin recorded at start.
                Assert.Equal(("100%", start), (zoom.Text, Ui.At(canvas, 0, 0)));
            }
        }
    
        [Fact]
        public void SaveAndLoadBringBackEveryModesCards()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "job-test.lbl");
            // The file is deleted first so that an earlier file can't make the load pass.
            System.IO.File.Delete(path);
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                canvas.DataSource[0].Name1 = "Anna";
                Ui.Mode(form, 2);
                Ui.Press(canvas, Ui.At(canvas, 8 + 40, 10 + 60));
                Ui.Click(form, "Add Table");
                ((TableElement)canvas.SelectedCard.CustomElements[0]).Cells[3] = "D";
                Ui.Mode(form, 3);
                Ui.Click(form, "+LB2x5");
                // The first File item saves and the second loads; Ui.File(path) gives the path to
                // the file dialog.
                var save = ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems[0];
                // Last takes the final message box text, the save confirmation.
                Assert.Equal("Saved successfully!", Ui.Modal(form, save.PerformClick, Ui.File(path)).Last());
            }
            // Card names are written as XML elements.
            Assert.Contains("<Name1>Anna</Name1>", System.IO.File.ReadAllText(path));

            // A new form starts with fresh lists, so the checks below can pass only through the
            // loaded file.
            using (var form = Ui.Open())
            {
                var canvas = Ui.Canvas(form);
                var load = ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems[1];
                Assert.Equal("Loaded successfully!", Ui.Modal(form, load.PerformClick, Ui.File(path)).Last());
                Assert.Equal("Anna", canvas.DataSource[0].Name1);
                Assert.Equal(48, canvas.DataSource.Count);
                Ui.Mode(form, 2);
                // Each mode's list is loaded back, including the mode-2 table with its written
                // cell.
                var table = (TableElement)canvas.DataSource[0].CustomElements.Single();
                Assert.Equal(new[] { "", "", "", "D" }, table.Cells);
                Ui.Mode(form, 3);
                Assert.Equal(1, canvas.DataSource.Single().CardType);
            }
        }
    
        [Fact]
        public void PrintSendsOneA4PageToThePrinter()
        {
            // The printer is the cups-pdf stand-in (stubs/pdf-printer), which writes into ~/PDF.
            string dir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "PDF");
            // Files written from one second before the print onward count as output of this run.
            var started = System.DateTime.Now.AddSeconds(-1);
            using (var form = Ui.Open())
            {
                Ui.Canvas(form).DataSource[0].Name1 = "Printed Name";
                // Ui.Ok answers the dialog that Print raises.
                Ui.Modal(form, () => Ui.Click(form, "Print A4 Page"), Ui.Ok);
            }
            string pdf = null;
            // Polls the PDF folder every 500 ms for up to 60 s, since the PDF is written by the
            // printer outside the test.
            for (var end = started.AddSeconds(60); pdf == null && System.DateTime.Now < end; System.Threading.Thread.Sleep(500))
                pdf = System.IO.Directory.Exists(dir) ? System.IO.Directory.GetFiles(dir, "*.pdf").FirstOrDefault(f => System.IO.File.GetLastWriteTime(f) >= started) : null;
            Assert.NotNull(pdf);
            System.Threading.Thread.Sleep(1000);
            string info = Run("pdfinfo", pdf);
            // pdfinfo must report a single page.
            Assert.Matches(@"Pages:\s+1\n", info);
            // 595 by 841 or 842 points is A4, 210 by 297 mm at 72 points an inch, with any
            // fraction after 595 allowed.
            Assert.Matches(@"Page size:\s+595(\.\d+)? x 84[12]", info);
            // pdftotext with - writes the text to standard output, where the card name must
            // appear.
            Assert.Contains("Printed Name", Run("pdftotext", pdf + " -"));
        }

        /// <summary>
        /// Runs a command and returns its standard output, read to the end before the process is
        /// disposed.
        /// </summary>
        static string Run(string file, string args)
        {
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
                return p.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void LanguageChosenIsUsedAtTheNextStartWithEnglishForMissingCaptions()
        {
            // The seeded language files are removed so the next start must write them again.
            string languages = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Languages");
            foreach (var seeded in new[] { "English.txt", "简体中文.txt" }) System.IO.File.Delete(System.IO.Path.Combine(languages, seeded));
            try
            {
                // The two languages are written again at start.
                using (var form = Ui.Open())
                {
                    var items = ((ToolStripMenuItem)form.MainMenuStrip.Items[1]).DropDownItems.Cast<ToolStripMenuItem>().ToList();
                    // English stays the checked language after the files are written again.
                    Assert.Contains(items, i => i.Text == "English" && i.Checked);
                    Assert.Contains(items, i => i.Text == "简体中文" && !i.Checked);
                }
                // What choosing the item does before the program restarts.
                Managers.I18nManager.LoadLanguage("简体中文");
                // LoadLanguage stores the chosen name in lang.ini beside the program; a leading
                // byte order mark is trimmed before comparing.
                Assert.Equal("简体中文", System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "lang.ini")).Trim('\uFEFF'));
                using (var form = Ui.Open())
                {
                    // The next start reads lang.ini and shows the Chinese menu captions.
                    Assert.Equal(new[] { "文件 (&F)", "语言 (&L)" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                    // The title falls back to its English text, a caption the Chinese file leaves
                    // out.
                    Assert.Equal("821 Label Design Tool", form.Text);
                    // template.txt lists caption keys with empty values, the title among them.
                    Assert.Contains("821 Label Design Tool=", System.IO.File.ReadAllLines(System.IO.Path.Combine(languages, "template.txt")));
                }
            }
            finally { Managers.I18nManager.LoadLanguage("English"); }
        }

        [Fact]
        public void FontFromTheFontsFolderIsListedAndDrawsTheCards()
        {
            string fonts = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Fonts");
            System.IO.Directory.CreateDirectory(fonts);
            // A TrueType file copied into the Fonts folder beside the program is picked up at the
            // next start.
            System.IO.File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSerif.ttf", System.IO.Path.Combine(fonts, "DejaVuSerif.ttf"), true);
            using (var form = Ui.Open())
            {
                var fontCombos = Ui.All(form).OfType<ComboBox>().Where(c => c.Items.Contains("Arial")).ToList();
                // Font combos are found by their Arial item; there are three, and each lists the
                // added family.
                Assert.Equal(3, fontCombos.Count);
                Assert.All(fontCombos, c => Assert.Contains("DejaVu Serif", c.Items.Cast<string>()));
                // The first font combo is the global one, so every card of the mode takes the new
                // name.
                fontCombos[0].SelectedItem = "DejaVu Serif";
                var canvas = Ui.Canvas(form);
                Assert.All(canvas.DataSource, c => Assert.Equal("DejaVu Serif", c.FontName));
                // Refresh paints the cards with the loaded font; the test fails if drawing throws.
                canvas.Refresh();
            }
        }
    }
}
