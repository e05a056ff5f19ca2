// Stand-in for the graphics part (namespace Syncfusion.Pdf.Graphics) of the PDF library the main
// program writes its reports with; that library is not served here. Only the types and members the
// program calls, written from its callers. PdfGraphics records what is drawn and PDFsharp renders it
// when the document is saved.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using Syncfusion.Pdf;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfTextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum PdfFontFamily
    {
        Courier,
        TimesRoman
    }

    public enum PdfCjkFontFamily
    {
        HanyangSystemsShinMyeongJoMedium
    }

    public enum PdfFontStyle
    {
        Regular,
        Bold
    }

    public enum PdfLayoutType
    {
        /// <summary>
        /// What does not fit on the page goes on to the next one.
        /// </summary>
        Paginate
    }

    public enum PdfLayoutBreakType
    {
        /// <summary>
        /// The element ends where the page ends.
        /// </summary>
        FitPage
    }

    public struct PdfColor
    {
        public PdfColor(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        internal XColor ToXColor() => XColor.FromArgb(Red, Green, Blue);
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush ToXBrush();
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfColor color)
        {
            Color = color;
        }

        public PdfColor Color { get; }

        internal override XBrush ToXBrush() => new XSolidBrush(Color.ToXColor());
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black => new PdfSolidBrush(new PdfColor(0, 0, 0));

        public static PdfBrush White => new PdfSolidBrush(new PdfColor(255, 255, 255));
    }

    public class PdfPen
    {
        private readonly bool Transparent;

        public PdfPen(PdfBrush brush, float width)
        {
            Color = brush is PdfSolidBrush solid ? solid.Color : new PdfColor(0, 0, 0);
            Width = width;
        }

        private PdfPen()
        {
            Transparent = true;
        }

        internal static PdfPen TransparentPen { get; } = new PdfPen();

        public PdfColor Color { get; }

        public float Width { get; }

        internal XPen ToXPen() => Transparent ? null : new XPen(Color.ToXColor(), Width);
    }

    public static class PdfPens
    {
        public static PdfPen Transparent => PdfPen.TransparentPen;
    }

    public abstract class PdfFont
    {
        internal PdfFont(float size)
        {
            Size = size;
        }

        public float Size { get; }

        internal abstract XFont ToXFont();

        /// <summary>
        /// Height of one line of text.
        /// </summary>
        internal float LineHeight => (float)ToXFont().GetHeight();
    }

    /// <summary>
    /// The serif and monospace fonts; FontFiles finds a matching font on the machine.
    /// </summary>
    public class PdfStandardFont : PdfFont
    {
        private XFont Font;

        public PdfStandardFont(PdfFontFamily fontFamily, float size) : this(fontFamily, size, PdfFontStyle.Regular)
        {
        }

        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style) : base(size)
        {
            FontFamily = fontFamily;
            Style = style;
        }

        public PdfStandardFont(PdfStandardFont prototype, float size) : this(prototype.FontFamily, size, prototype.Style)
        {
        }

        public PdfFontFamily FontFamily { get; }

        public PdfFontStyle Style { get; }

        internal override XFont ToXFont()
        {
            if (Font == null)
            {
                FontFiles.Register();
                string family = FontFamily == PdfFontFamily.Courier ? FontFiles.Courier : FontFiles.Times;
                Font = new XFont(family, Size, Style == PdfFontStyle.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            }
            return Font;
        }
    }

    /// <summary>
    /// A font for Chinese, Japanese and Korean text.
    /// </summary>
    public class PdfCjkStandardFont : PdfFont
    {
        private XFont Font;

        public PdfCjkStandardFont(PdfCjkFontFamily fontFamily, float size) : base(size)
        {
        }

        internal override XFont ToXFont()
        {
            if (Font == null)
            {
                FontFiles.Register();
                Font = new XFont(FontFiles.Cjk, Size, XFontStyleEx.Regular);
            }
            return Font;
        }
    }

    public class PdfStringFormat
    {
        public PdfStringFormat()
        {
        }

        public PdfStringFormat(PdfTextAlignment alignment)
        {
            Alignment = alignment;
        }

        public PdfTextAlignment Alignment { get; set; }
    }

    public abstract class PdfImage
    {
        private readonly XImage Picture;

        internal PdfImage(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            Picture = XImage.FromStream(copy);
        }

        internal PdfImage(Image image) : this(ToPng(image))
        {
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public float Width => Picture.PixelWidth;

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public float Height => Picture.PixelHeight;

        internal XImage ToXImage() => Picture;

        public static PdfImage FromStream(Stream stream) => new PdfBitmap(stream);

        public static PdfImage FromImage(Image image) => new PdfBitmap(image);

        private static Stream ToPng(Image image)
        {
            MemoryStream png = new MemoryStream();
            image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            png.Position = 0;
            return png;
        }
    }

    /// <summary>
    /// A BMP, PNG or JPEG picture.
    /// </summary>
    public class PdfBitmap : PdfImage
    {
        public PdfBitmap(Stream stream) : base(stream)
        {
        }

        public PdfBitmap(Image image) : base(image)
        {
        }
    }

    /// <summary>
    /// Where a paginated element ended: its last page and its bounds there.
    /// </summary>
    public class PdfLayoutResult
    {
        internal PdfLayoutResult(PdfPage page, RectangleF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        public PdfPage Page { get; }

        public RectangleF Bounds { get; }
    }

    public class PdfLayoutFormat
    {
        public PdfLayoutBreakType Break { get; set; }

        public PdfLayoutType Layout { get; set; }
    }

    /// <summary>
    /// A text whose value is known only when a page is written.
    /// </summary>
    public abstract class PdfAutomaticField
    {
        internal PdfAutomaticField(PdfFont font, PdfBrush brush)
        {
            Font = font;
            Brush = brush;
        }

        public RectangleF Bounds { get; set; }

        public PdfFont Font { get; }

        public PdfBrush Brush { get; }

        internal abstract string GetValue(RenderContext context);
    }

    public class PdfPageNumberField : PdfAutomaticField
    {
        public PdfPageNumberField(PdfFont font, PdfBrush brush) : base(font, brush)
        {
        }

        internal override string GetValue(RenderContext context) => context.PageNumber.ToString();
    }

    public class PdfPageCountField : PdfAutomaticField
    {
        public PdfPageCountField(PdfFont font, PdfBrush brush) : base(font, brush)
        {
        }

        internal override string GetValue(RenderContext context) => context.PageCount.ToString();
    }

    /// <summary>
    /// A text with {0}, {1} ... filled in by the fields on each page.
    /// </summary>
    public class PdfCompositeField : PdfAutomaticField
    {
        private readonly string Text;

        private readonly PdfAutomaticField[] Fields;

        public PdfCompositeField(PdfFont font, PdfBrush brush, string text, params PdfAutomaticField[] list) : base(font, brush)
        {
            Text = text;
            Fields = list;
        }

        internal override string GetValue(RenderContext context)
        {
            return string.Format(Text, Array.ConvertAll(Fields, field => (object)field.GetValue(context)));
        }

        public void Draw(PdfGraphics graphics, PointF location)
        {
            graphics.Record((context, origin) => context.DrawLine(GetValue(context), Font, Brush, origin.X + location.X, origin.Y + location.Y, 0, PdfTextAlignment.Left));
        }
    }

    /// <summary>
    /// What a page is being written with: the PDFsharp graphics and the page number.
    /// </summary>
    internal class RenderContext
    {
        internal RenderContext(XGraphics graphics, int pageNumber, int pageCount)
        {
            Graphics = graphics;
            PageNumber = pageNumber;
            PageCount = pageCount;
        }

        internal XGraphics Graphics { get; }

        internal int PageNumber { get; }

        internal int PageCount { get; }

        /// <summary>
        /// One line of text with its top at y; with a width it is aligned inside it.
        /// </summary>
        internal void DrawLine(string text, PdfFont font, PdfBrush brush, float x, float y, float width, PdfTextAlignment alignment)
        {
            XStringFormat format = alignment == PdfTextAlignment.Center ? XStringFormats.TopCenter : alignment == PdfTextAlignment.Right ? XStringFormats.TopRight : XStringFormats.TopLeft;
            Graphics.DrawString(text, font.ToXFont(), brush.ToXBrush(), new XRect(x, y, width, font.LineHeight), format);
        }
    }

    /// <summary>
    /// Records what is drawn on a page or template, in points from its top left corner.
    /// </summary>
    public class PdfGraphics
    {
        private static readonly XGraphics MeasureContext = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

        private readonly List<Action<RenderContext, PointF>> Operations = new List<Action<RenderContext, PointF>>();

        internal void Record(Action<RenderContext, PointF> operation)
        {
            Operations.Add(operation);
        }

        internal void Render(RenderContext context, PointF origin)
        {
            foreach (Action<RenderContext, PointF> operation in Operations)
            {
                operation(context, origin);
            }
        }

        /// <summary>
        /// Draws the text from the point on, one line per line break.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            List<string> lines = new List<string>(SplitLines(s));
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                float y = point.Y + i * font.LineHeight;
                Record((context, origin) => context.DrawLine(line, font, brush, origin.X + point.X, origin.Y + y, 0, PdfTextAlignment.Left));
            }
        }

        /// <summary>
        /// Draws the text inside the rectangle, wrapped at its width, left aligned.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle)
        {
            DrawString(s, font, brush, layoutRectangle, null);
        }

        /// <summary>
        /// Draws the text inside the rectangle, wrapped at its width and aligned as the format says.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle, PdfStringFormat format)
        {
            DrawText(s, font, brush, layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, format?.Alignment ?? PdfTextAlignment.Left);
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            Record((context, origin) => context.Graphics.DrawImage(image.ToXImage(), origin.X + x, origin.Y + y, width, height));
        }

        internal void DrawText(string s, PdfFont font, PdfBrush brush, float x, float y, float width, PdfTextAlignment alignment)
        {
            List<string> lines = WrapLines(s, font, width);
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                float top = y + i * font.LineHeight;
                Record((context, origin) => context.DrawLine(line, font, brush, origin.X + x, origin.Y + top, width, alignment));
            }
        }

        internal void FillRectangle(PdfBrush brush, RectangleF rectangle)
        {
            Record((context, origin) => context.Graphics.DrawRectangle(brush.ToXBrush(), origin.X + rectangle.X, origin.Y + rectangle.Y, rectangle.Width, rectangle.Height));
        }

        internal void DrawLine(PdfPen pen, float x1, float y1, float x2, float y2)
        {
            XPen xpen = pen.ToXPen();
            if (xpen != null)
            {
                Record((context, origin) => context.Graphics.DrawLine(xpen, origin.X + x1, origin.Y + y1, origin.X + x2, origin.Y + y2));
            }
        }

        /// <summary>
        /// The lines of the text at the given width: each line break starts a line and words that
        /// pass the width go on to the next one.
        /// </summary>
        internal static List<string> WrapLines(string s, PdfFont font, float width)
        {
            List<string> lines = new List<string>();
            XFont xfont = font.ToXFont();
            foreach (string paragraph in SplitLines(s))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line == "" ? word : line + " " + word;
                    if (line != "" && width > 0 && MeasureContext.MeasureString(candidate, xfont).Width > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        private static string[] SplitLines(string s)
        {
            return (s ?? "").Replace("\r\n", "\n").Split('\n');
        }
    }
}
