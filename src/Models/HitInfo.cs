/*
 * Carries a hit-test result: the element, the hit mode and an index.
 */
using System;

namespace DoorbellLabelPrinter.Models
{
    public class HitInfo
    {
        public BaseElement Element { get; set; }
        public HitMode Mode { get; set; }
        public int Index { get; set; }
    }
}
