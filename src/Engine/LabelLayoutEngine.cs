/*
 * Places label cards on an A4 page, in millimetres, inside fixed margins, giving each card's
 * top-left corner from the page edge. For uniform cards, CalculateMaxCapacity counts how many fit,
 * and CalculateLayout spreads a grid sized from the first card over the printable area. Mode 3
 * instead runs PackMixedMode, a first-fit packer for cards of differing sizes.
 * CanFitNewCardInMixedMode uses the same packer to test whether one more card still fits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DoorbellLabelPrinter.Models;

namespace DoorbellLabelPrinter.Engine
{
    public static class LabelLayoutEngine
    {
        public const float A4WidthMm = 210f;
        public const float A4HeightMm = 297f;
        public const float MarginTopMm = 10f;
        public const float MarginBottomMm = 10f;
        public const float MarginLeftMm = 8f;
        public const float MarginRightMm = 8f;
        public const float StandardGapMm = 3.0f;

        /// <summary>
        /// The printable area is 194 x 277 mm, and n cards with n - 1 gaps fit when n*w + (n-1)*gap
        /// &lt;= length, hence the gap added to both sides. Example: 60x30 cards, not tight, give
        /// cols = floor(197/63) = 3 and rows = floor(280/33) = 8; tight gives rows = floor(277/30)
        /// = 9. The horizontal gap stays even in tight mode.
        /// </summary>
        public static LayoutResult CalculateMaxCapacity(float cardW, float cardH, bool isTight)
        {
            float printWidth = A4WidthMm - MarginLeftMm - MarginRightMm;
            float printHeight = A4HeightMm - MarginTopMm - MarginBottomMm;
            float hGap = StandardGapMm;
            float vGap = isTight ? 0f : StandardGapMm;

            int cols = (int)Math.Floor((printWidth + hGap) / (cardW + hGap));
            int rows = (int)Math.Floor((printHeight + vGap) / (cardH + vGap));

            // Clamping keeps Columns and Rows, and so MaxPerSheet, from going below zero.
            return new LayoutResult { Columns = Math.Max(0, cols), Rows = Math.Max(0, rows) };
        }
        
        public static bool CanFitNewCardInMixedMode(List<LabelCard> existingCards, float newCardWidth, float newCardHeight)
        {
            // The candidate is appended to a copy, so the caller's list is untouched; the whole
            // set is repacked from scratch, so earlier cards land where they would in the real
            // layout.
            var testCards = new List<LabelCard>(existingCards);
            testCards.Add(new LabelCard { Width = newCardWidth, Height = newCardHeight });
            
            PointF[] layout = PackMixedMode(testCards, StandardGapMm);
            // Only the last card, the new one, is checked; PackMixedMode puts a card it cannot
            // place at (-1000, -1000).
            if (layout.Length > 0 && layout[layout.Length - 1].X < 0) return false; 
            return true;
        }

        public static PointF[] CalculateLayout(List<LabelCard> cards, bool isTight, int mode)
        {
            if (cards == null || cards.Count == 0) return new PointF[0];
            PointF[] points = new PointF[cards.Count];

            // Mode 3 ignores isTight and always uses the standard gap.
            if (mode == 3) return PackMixedMode(cards, StandardGapMm); 

            float printWidth = A4WidthMm - MarginLeftMm - MarginRightMm;
            float printHeight = A4HeightMm - MarginTopMm - MarginBottomMm;
            // Every other mode builds its grid from the first card's size; the other cards' sizes
            // are not read.
            float cardW = cards[0].Width;
            float cardH = cards[0].Height;
            float defaultVGap = isTight ? 0f : StandardGapMm;

            int cols = (int)Math.Floor((printWidth + StandardGapMm) / (cardW + StandardGapMm));
            int rows = (int)Math.Floor((printHeight + defaultVGap) / (cardH + defaultVGap));
            // Forcing at least one column and row gives cards larger than the page positions too,
            // and keeps the modulo below from dividing by zero.
            if (cols < 1) cols = 1; if (rows < 1) rows = 1;

            // Spare space is spread evenly between cards so the grid reaches both edges of the
            // printable area. Example: three 60 mm columns give hGap = (194 - 180) / 2 = 7 mm, and
            // eight 30 mm rows give vGap = 37 / 7, about 5.29 mm. Because cols was counted with
            // the standard gap, hGap is never below it when there are several columns.
            float hGap = cols > 1 ? (printWidth - cols * cardW) / (cols - 1) : 0;
            float vGap = rows > 1 ? (printHeight - rows * cardH) / (rows - 1) : 0;

            // Tight mode stacks rows with no vertical gap. Otherwise both gaps are raised to at
            // least the standard gap, which also replaces the 0 given to a single row or column.
            if (isTight) {
                vGap = 0f; 
            } else {
                if (hGap < StandardGapMm) hGap = StandardGapMm; 
                if (vGap < StandardGapMm) vGap = StandardGapMm;
            }

            for (int i = 0; i < cards.Count; i++)
            {
                // Cards fill a row left to right, then move down one row.
                int c = i % cols; int r = i / cols;
                points[i] = new PointF(MarginLeftMm + c * (cardW + hGap), MarginTopMm + r * (cardH + vGap));
            }
            return points;
        }

        /// <summary>
        /// Candidate corners are every pairing of a recorded x with a recorded y, starting from the
        /// top-left margin corner. Each placed card adds its right edge plus gap and its bottom
        /// edge plus gap. Cards are taken in list order, and each takes the first free candidate,
        /// scanning the topmost y first and then the leftmost x.
        /// </summary>
        private static PointF[] PackMixedMode(List<LabelCard> cards, float gap)
        {
            PointF[] points = new PointF[cards.Count];
            List<RectangleF> occupied = new List<RectangleF>();
            List<float> xPositions = new List<float> { MarginLeftMm };
            List<float> yPositions = new List<float> { MarginTopMm };

            for (int i = 0; i < cards.Count; i++)
            {
                LabelCard card = cards[i];
                bool placed = false;
                xPositions.Sort(); yPositions.Sort();
                
                foreach (float y in yPositions)
                {
                    foreach (float x in xPositions)
                    {
                        // The 0.01 mm tolerance keeps float rounding from rejecting a card that
                        // exactly fits the page.
                        if (x + card.Width > (A4WidthMm - MarginRightMm) + 0.01f) continue; 
                        if (y + card.Height > (A4HeightMm - MarginBottomMm) + 0.01f) continue; 

                        RectangleF rect = new RectangleF(x, y, card.Width, card.Height);
                        bool collision = false;
                        foreach (var occ in occupied)
                        {
                            // Occupied rectangles are grown by gap, so a card exactly gap away is
                            // accepted and a closer one collides; for example, a card spanning x 8
                            // to 68 blocks any new card whose left edge is below 71.
                            if (rect.Left < occ.Right + gap - 0.01f && rect.Right > occ.Left - gap + 0.01f && 
                                rect.Top < occ.Bottom + gap - 0.01f && rect.Bottom > occ.Top - gap + 0.01f)
                            {
                                collision = true; break;
                            }
                        }

                        if (!collision)
                        {
                            points[i] = new PointF(x, y);
                            occupied.Add(rect);
                            
                            float rightEdge = x + card.Width + gap;
                            float bottomEdge = y + card.Height + gap;
                            if (!xPositions.Contains(rightEdge)) xPositions.Add(rightEdge);
                            if (!yPositions.Contains(bottomEdge)) yPositions.Add(bottomEdge);
                            
                            placed = true; break;
                        }
                    }
                    if (placed) break;
                }
                // A card that fits nowhere is put at (-1000, -1000), off the page; it takes no
                // space, so later, smaller cards can still be placed.
                if (!placed) points[i] = new PointF(-1000, -1000);
            }
            return points;
        }
    }
}
