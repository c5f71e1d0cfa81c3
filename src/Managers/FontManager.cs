/*
 * Resolves font names to FontFamily objects, preferring fonts loaded from a Fonts folder beside
 * the program over installed ones. InitializeFonts must run before GetFamily can find those files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;

namespace DoorbellLabelPrinter.Managers
{
    public static class FontManager
    {
        /// <summary>
        /// Starts with fixed names; InitializeFonts appends each loaded private family not already
        /// listed.
        /// </summary>
        public static List<string> AvailableFonts = new List<string> { "Arial", "Calibri", "Verdana", "Montserrat", "Outfit", "Times New Roman" };
        private static PrivateFontCollection _customFonts = new PrivateFontCollection();
        private static Dictionary<string, FontFamily> _fontDict = new Dictionary<string, FontFamily>(StringComparer.OrdinalIgnoreCase);

        public static void InitializeFonts()
        {
            string fontsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts");
            if (!Directory.Exists(fontsDir)) Directory.CreateDirectory(fontsDir);
            foreach (var file in Directory.GetFiles(fontsDir))
            {
                if (file.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".otf", StringComparison.OrdinalIgnoreCase))
                {
                    // Files that fail to load are skipped silently.
                    try { _customFonts.AddFontFile(file); } catch { }
                }
            }
            foreach (FontFamily ff in _customFonts.Families)
            {
                // Dictionary lookups ignore case, but the AvailableFonts check below is
                // case-sensitive.
                _fontDict[ff.Name] = ff;
                if (!AvailableFonts.Contains(ff.Name)) AvailableFonts.Add(ff.Name);
            }
        }

        public static FontFamily GetFamily(string name)
        {
            if (string.IsNullOrEmpty(name)) return FontFamily.GenericSansSerif;
            if (_fontDict.TryGetValue(name, out FontFamily ff)) return ff;
            // An unknown name makes the FontFamily constructor throw, so the code falls back to
            // the generic sans-serif family, as it does for null or empty names.
            try { return new FontFamily(name); } catch { return FontFamily.GenericSansSerif; }
        }
    }
}
