// Stand-in for the table layout settings (namespace Syncfusion.Pdf.Tables) of the PDF library the
// main program writes its reports with; that library is not served here. Only what the program calls.
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Tables
{
    /// <summary>
    /// How a table is laid out across pages.
    /// </summary>
    public class PdfLightTableLayoutFormat : PdfLayoutFormat
    {
    }
}
