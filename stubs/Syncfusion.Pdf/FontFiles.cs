// Part of the stand-in for the PDF library the main program writes its reports with: finds the
// TrueType files PDFsharp embeds for the library's built-in fonts, in the Windows fonts folder.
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
        /// File names to try for each family, regular and bold; the first found wins.
        /// </summary>
        private static readonly string[][] TimesFiles =
        {
            new[] { "times.ttf" },
            new[] { "timesbd.ttf" },
        };

        private static readonly string[][] CourierFiles =
        {
            new[] { "cour.ttf" },
            new[] { "courbd.ttf" },
        };

        private static readonly string[][] CjkFiles =
        {
            new[] { "simhei.ttf", "simsunb.ttf", "arialuni.ttf" },
            new[] { "simhei.ttf", "simsunb.ttf", "arialuni.ttf" },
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
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fileName);
            return File.Exists(path) ? path : null;
        }
    }
}
