// Stand-in for the table part (namespace Syncfusion.Pdf.Grid) of the PDF library the main program
// writes its reports with; that library is not served here. Only the types and members the program
// calls, written from its callers. A grid is laid out row by row when it is drawn; rows that pass
// the end of the page go on to the next page, below the header rows again.
using System;
using System.Collections.Generic;
using System.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Grid
{
    /// <summary>
    /// Space between a cell's border and its text.
    /// </summary>
    public class PdfPaddings
    {
        public PdfPaddings(float left, float right, float top, float bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public float Left { get; }

        public float Right { get; }

        public float Top { get; }

        public float Bottom { get; }
    }

    /// <summary>
    /// The lines around a cell; a side left null is not drawn.
    /// </summary>
    public class PdfBorders
    {
        public PdfPen Left { get; set; }

        public PdfPen Right { get; set; }

        public PdfPen Top { get; set; }

        public PdfPen Bottom { get; set; }

        public PdfPen All
        {
            set
            {
                Left = Right = Top = Bottom = value;
            }
        }
    }

    /// <summary>
    /// What a row and its cells share; a cell's own setting wins over its row's.
    /// </summary>
    public abstract class PdfGridStyleBase
    {
        public PdfBrush BackgroundBrush { get; set; }

        public PdfBrush TextBrush { get; set; }

        public PdfFont Font { get; set; }
    }

    public class PdfGridRowStyle : PdfGridStyleBase
    {
    }

    public class PdfGridCellStyle : PdfGridStyleBase
    {
        public PdfPaddings CellPadding { get; set; }

        public PdfBorders Borders { get; } = new PdfBorders();
    }

    public class PdfGridCell
    {
        public object Value { get; set; }

        public PdfGridCellStyle Style { get; } = new PdfGridCellStyle();

        public PdfStringFormat StringFormat { get; } = new PdfStringFormat();
    }

    public class PdfGridCellCollection
    {
        private readonly PdfGridRow Row;

        private readonly List<PdfGridCell> Cells = new List<PdfGridCell>();

        internal PdfGridCellCollection(PdfGridRow row)
        {
            Row = row;
        }

        /// <summary>
        /// The cell of the given column; a row has one cell for each column of its grid.
        /// </summary>
        public PdfGridCell this[int index]
        {
            get
            {
                while (Cells.Count < Row.Grid.Columns.Count)
                {
                    Cells.Add(new PdfGridCell());
                }
                return Cells[index];
            }
        }
    }

    public class PdfGridRow
    {
        internal PdfGridRow(PdfGrid grid)
        {
            Grid = grid;
            Cells = new PdfGridCellCollection(this);
        }

        internal PdfGrid Grid { get; }

        public PdfGridCellCollection Cells { get; }

        public PdfGridRowStyle Style { get; } = new PdfGridRowStyle();
    }

    public class PdfGridRowCollection
    {
        private readonly PdfGrid Grid;

        private readonly List<PdfGridRow> Rows = new List<PdfGridRow>();

        internal PdfGridRowCollection(PdfGrid grid)
        {
            Grid = grid;
        }

        public PdfGridRow Add()
        {
            PdfGridRow row = new PdfGridRow(Grid);
            Rows.Add(row);
            return row;
        }

        internal IReadOnlyList<PdfGridRow> All => Rows;
    }

    /// <summary>
    /// The header rows, drawn on top of the grid on every page it covers.
    /// </summary>
    public class PdfGridHeaderCollection
    {
        private readonly PdfGrid Grid;

        private readonly List<PdfGridRow> Rows = new List<PdfGridRow>();

        internal PdfGridHeaderCollection(PdfGrid grid)
        {
            Grid = grid;
        }

        public void Add(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Rows.Add(new PdfGridRow(Grid));
            }
        }

        public PdfGridRow this[int index] => Rows[index];

        internal IReadOnlyList<PdfGridRow> All => Rows;
    }

    public class PdfGridColumn
    {
        /// <summary>
        /// Width in points; 0 shares the rest of the page width with the other columns left at 0.
        /// </summary>
        public float Width { get; set; }
    }

    public class PdfGridColumnCollection
    {
        private readonly List<PdfGridColumn> Columns = new List<PdfGridColumn>();

        public void Add(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Columns.Add(new PdfGridColumn());
            }
        }

        public PdfGridColumn this[int index] => Columns[index];

        public int Count => Columns.Count;
    }

    public class PdfGrid
    {
        /// <summary>
        /// Font of the cells that set none, nor their row.
        /// </summary>
        private static readonly PdfFont DefaultFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 8);

        public PdfGrid()
        {
            Rows = new PdfGridRowCollection(this);
            Headers = new PdfGridHeaderCollection(this);
        }

        public PdfGridColumnCollection Columns { get; } = new PdfGridColumnCollection();

        public PdfGridHeaderCollection Headers { get; }

        public PdfGridRowCollection Rows { get; }

        public PdfLayoutResult Draw(PdfPage page, float x, float y, PdfLayoutFormat format)
        {
            return Draw(page, new PointF(x, y), format);
        }

        /// <summary>
        /// Draws the grid with its top left corner at the point of the page's drawing area. Rows
        /// that pass the end of the page go on to the next page (added when there is none), from its
        /// top, after the header rows. The result holds the last page and the grid's bounds there.
        /// When the header rows and the first row don't fit below the point, the grid starts on the next page.
        /// </summary>
        public PdfLayoutResult Draw(PdfPage page, PointF location, PdfLayoutFormat format)
        {
            float[] widths = ColumnWidths(page.ClientArea.Width - location.X);
            float top = location.Y;
            float y = top;
            bool rowOnPage = false;
            float first = Rows.All.Count > 0 ? RowHeight(Rows.All[0], widths) : 0;
            foreach (PdfGridRow header in Headers.All)
            {
                first += RowHeight(header, widths);
            }
            if (y > 0 && y + first > page.ClientArea.Height)
            {
                page = page.NextPage();
                top = y = 0;
            }
            foreach (PdfGridRow header in Headers.All)
            {
                y += DrawRow(page, header, location.X, y, widths);
            }
            foreach (PdfGridRow row in Rows.All)
            {
                float height = RowHeight(row, widths);
                if (rowOnPage && y + height > page.ClientArea.Height)
                {
                    page = page.NextPage();
                    top = y = 0;
                    rowOnPage = false;
                    foreach (PdfGridRow header in Headers.All)
                    {
                        y += DrawRow(page, header, location.X, y, widths);
                    }
                }
                y += DrawRow(page, row, location.X, y, widths);
                rowOnPage = true;
            }
            float width = 0;
            foreach (float w in widths)
            {
                width += w;
            }
            return new PdfLayoutResult(page, new RectangleF(location.X, top, width, y - top));
        }

        private float[] ColumnWidths(float available)
        {
            float[] widths = new float[Columns.Count];
            float fixedWidth = 0;
            int open = 0;
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = Columns[i].Width;
                fixedWidth += widths[i];
                if (widths[i] <= 0)
                {
                    open++;
                }
            }
            for (int i = 0; i < widths.Length; i++)
            {
                if (widths[i] <= 0)
                {
                    widths[i] = Math.Max(0, available - fixedWidth) / open;
                }
            }
            return widths;
        }

        private static PdfFont FontOf(PdfGridRow row, PdfGridCell cell) => cell.Style.Font ?? row.Style.Font ?? DefaultFont;

        private static PdfPaddings PaddingOf(PdfGridCell cell) => cell.Style.CellPadding ?? new PdfPaddings(0, 0, 0, 0);

        private float RowHeight(PdfGridRow row, float[] widths)
        {
            float height = 0;
            for (int i = 0; i < widths.Length; i++)
            {
                PdfGridCell cell = row.Cells[i];
                PdfFont font = FontOf(row, cell);
                PdfPaddings padding = PaddingOf(cell);
                int lines = PdfGraphics.WrapLines(cell.Value?.ToString(), font, widths[i] - padding.Left - padding.Right).Count;
                height = Math.Max(height, lines * font.LineHeight + padding.Top + padding.Bottom);
            }
            return height;
        }

        /// <summary>
        /// Draws one row at y and returns its height.
        /// </summary>
        private float DrawRow(PdfPage page, PdfGridRow row, float x, float y, float[] widths)
        {
            float height = RowHeight(row, widths);
            PdfGraphics graphics = page.Graphics;
            for (int i = 0; i < widths.Length; i++)
            {
                PdfGridCell cell = row.Cells[i];
                PdfPaddings padding = PaddingOf(cell);
                PdfBrush background = cell.Style.BackgroundBrush ?? row.Style.BackgroundBrush;
                if (background != null)
                {
                    graphics.FillRectangle(background, new RectangleF(x, y, widths[i], height));
                }
                graphics.DrawText(cell.Value?.ToString(), FontOf(row, cell), cell.Style.TextBrush ?? row.Style.TextBrush ?? PdfBrushes.Black,
                    x + padding.Left, y + padding.Top, widths[i] - padding.Left - padding.Right, cell.StringFormat.Alignment);
                PdfBorders borders = cell.Style.Borders;
                if (borders.Top != null)
                {
                    graphics.DrawLine(borders.Top, x, y, x + widths[i], y);
                }
                if (borders.Bottom != null)
                {
                    graphics.DrawLine(borders.Bottom, x, y + height, x + widths[i], y + height);
                }
                if (borders.Left != null)
                {
                    graphics.DrawLine(borders.Left, x, y, x, y + height);
                }
                if (borders.Right != null)
                {
                    graphics.DrawLine(borders.Right, x + widths[i], y, x + widths[i], y + height);
                }
                x += widths[i];
            }
            return height;
        }
    }
}
