// Part of the stand-in for the PDF library the main program writes its reports with: finds the
// TrueType files PDFsharp embeds for the library's built-in fonts, in the Windows fonts folder or,
// elsewhere, in /usr/share/fonts.
using System;
using System.IO;
using PdfSharp.Fonts;

namespace Syncfusion.Pdf.Graphics
{
    internal class FontFiles : IFontResolver
    {
        internal const string Times = "Times";

        internal const string Courier = "Courier";

        internal const string Cjk = "Cjk";

        private static readonly object LockRegister = new object();

        /// <summary>
        /// File names to try for each family, regular, bold, italic and bold italic; the first
        /// found wins. The last names are the fonts of Linux distributions.
        /// </summary>
        private static readonly string[][] TimesFiles =
        {
            new[] { "times.ttf", "LiberationSerif-Regular.ttf", "DejaVuSerif.ttf" },
            new[] { "timesbd.ttf", "LiberationSerif-Bold.ttf", "DejaVuSerif-Bold.ttf" },
        };

        private static readonly string[][] CourierFiles =
        {
            new[] { "cour.ttf", "LiberationMono-Regular.ttf", "DejaVuSansMono.ttf" },
            new[] { "courbd.ttf", "LiberationMono-Bold.ttf", "DejaVuSansMono-Bold.ttf" },
        };

        private static readonly string[][] CjkFiles =
        {
            new[] { "simhei.ttf", "simsunb.ttf", "arialuni.ttf", "DejaVuSans.ttf" },
            new[] { "simhei.ttf", "simsunb.ttf", "arialuni.ttf", "DejaVuSans-Bold.ttf" },
        };

        internal static void Register()
        {
            lock (LockRegister)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new FontFiles();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string[][] files = familyName == Courier ? CourierFiles : familyName == Cjk ? CjkFiles : TimesFiles;
            foreach (string name in files[isBold ? 1 : 0])
            {
                string path = Find(name);
                if (path != null)
                {
                    return new FontResolverInfo(path, false, isItalic);
                }
            }
            return null;
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }

        private static string Find(string fileName)
        {
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (windows != "" && File.Exists(Path.Combine(windows, fileName)))
            {
                return Path.Combine(windows, fileName);
            }
            if (Directory.Exists("/usr/share/fonts"))
            {
                foreach (string path in Directory.EnumerateFiles("/usr/share/fonts", fileName, SearchOption.AllDirectories))
                {
                    return path;
                }
            }
            return null;
        }
    }
}
