// Stand-in for the document part (namespace Syncfusion.Pdf) of the PDF library the main program
// writes its reports with; that library is not served here. Only the types and members the program
// calls, written from its callers. Pages and page templates record what is drawn on them; Save lays
// everything out on A4 pages with PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs arguments);

    /// <summary>
    /// Raised by PdfDocument.Save after each page is written.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
    }

    public class PdfMargins
    {
        public float Left { get; set; } = 40;

        public float Right { get; set; } = 40;

        public float Top { get; set; } = 40;

        public float Bottom { get; set; } = 40;
    }

    /// <summary>
    /// Page size in points (A4 portrait) and the margins around the drawing area of each page.
    /// </summary>
    public class PdfPageSettings
    {
        public float Width { get; set; } = 595;

        public float Height { get; set; } = 842;

        public PdfMargins Margins { get; } = new PdfMargins();
    }

    /// <summary>
    /// Templates drawn on every page: Top at the top, Bottom at the bottom, each at its own bounds
    /// on the sheet. The drawing area of the pages stays clear of them.
    /// </summary>
    public class PdfDocumentTemplate
    {
        public PdfPageTemplateElement Top { get; set; }

        public PdfPageTemplateElement Bottom { get; set; }
    }

    /// <summary>
    /// A piece drawn on every page at its bounds; its graphics start at the top left of the bounds.
    /// </summary>
    public class PdfPageTemplateElement
    {
        public PdfPageTemplateElement(RectangleF bounds)
        {
            Bounds = bounds;
        }

        public RectangleF Bounds { get; }

        public float Width => Bounds.Width;

        public float Height => Bounds.Height;

        public PdfGraphics Graphics { get; } = new PdfGraphics();
    }

    public class PdfPage
    {
        internal PdfPage(PdfDocument document)
        {
            Document = document;
        }

        internal PdfDocument Document { get; }

        /// <summary>
        /// Graphics of the drawing area: (0, 0) is the top left corner inside the margins and below
        /// the top template.
        /// </summary>
        public PdfGraphics Graphics { get; } = new PdfGraphics();

        public SizeF Size => new SizeF(Document.PageSettings.Width, Document.PageSettings.Height);

        /// <summary>
        /// Size of the drawing area.
        /// </summary>
        public SizeF GetClientSize() => ClientArea.Size;

        /// <summary>
        /// The drawing area on the sheet.
        /// </summary>
        internal RectangleF ClientArea
        {
            get
            {
                PdfPageSettings settings = Document.PageSettings;
                float top = settings.Margins.Top;
                float bottom = settings.Height - settings.Margins.Bottom;
                if (Document.Template.Top != null)
                {
                    top = Math.Max(top, Document.Template.Top.Bounds.Bottom);
                }
                if (Document.Template.Bottom != null)
                {
                    bottom = Math.Min(bottom, Document.Template.Bottom.Bounds.Top);
                }
                return new RectangleF(settings.Margins.Left, top, settings.Width - settings.Margins.Left - settings.Margins.Right, bottom - top);
            }
        }

        /// <summary>
        /// The page after this one, added when this is the last.
        /// </summary>
        internal PdfPage NextPage()
        {
            int index = Document.Pages.IndexOf(this);
            return index + 1 < Document.Pages.Count ? Document.Pages[index + 1] : Document.Pages.Add();
        }
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument Document;

        private readonly List<PdfPage> Pages = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            Document = document;
        }

        public PdfPage Add()
        {
            PdfPage page = new PdfPage(Document);
            Pages.Add(page);
            return page;
        }

        public int Count => Pages.Count;

        public PdfPage this[int index] => Pages[index];

        internal int IndexOf(PdfPage page) => Pages.IndexOf(page);

        internal void Clear() => Pages.Clear();
    }

    public class PdfDocument
    {
        public PdfDocument()
        {
            Pages = new PdfPageCollection(this);
        }

        public PdfPageCollection Pages { get; }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();

        public PdfDocumentTemplate Template { get; } = new PdfDocumentTemplate();

        public event ProgressEventHandler SaveProgress;

        /// <summary>
        /// Writes the PDF to the stream, which stays open.
        /// </summary>
        public void Save(Stream stream)
        {
            using (PdfSharp.Pdf.PdfDocument output = new PdfSharp.Pdf.PdfDocument())
            {
                for (int i = 0; i < Pages.Count; i++)
                {
                    PdfSharp.Pdf.PdfPage sheet = output.AddPage();
                    sheet.Width = XUnit.FromPoint(PageSettings.Width);
                    sheet.Height = XUnit.FromPoint(PageSettings.Height);
                    using (XGraphics gfx = XGraphics.FromPdfPage(sheet))
                    {
                        RenderContext context = new RenderContext(gfx, i + 1, Pages.Count);
                        foreach (PdfPageTemplateElement template in new[] { Template.Top, Template.Bottom })
                        {
                            if (template != null)
                            {
                                template.Graphics.Render(context, template.Bounds.Location);
                            }
                        }
                        Pages[i].Graphics.Render(context, Pages[i].ClientArea.Location);
                    }
                    SaveProgress?.Invoke(this, new ProgressEventArgs());
                }
                output.Save(stream, false);
            }
        }

        /// <summary>
        /// Releases the pages; the document is not used after this.
        /// </summary>
        public void Close(bool completely)
        {
            if (completely)
            {
                Pages.Clear();
            }
        }
    }
}
