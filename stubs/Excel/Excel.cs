// Stand-in for Excel's interop types: Excel is a host program this machine lacks. It holds only the
// members xlser calls and reads a real .xlsx file through ClosedXML; indexes are 1-based, as in Excel.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Open(string path) => new Workbook(new XLWorkbook(path));
    }

    public class Workbook
    {
        readonly XLWorkbook book;

        public Workbook(XLWorkbook book) { this.book = book; }

        public Sheets Sheets => new Sheets(book);

        public void Close() => book.Dispose();
    }

    public class Sheets
    {
        readonly XLWorkbook book;

        public Sheets(XLWorkbook book) { this.book = book; }

        public object this[int index] => new Worksheet(book.Worksheet(index));
    }

    public class Worksheet
    {
        readonly IXLWorksheet sheet;

        public Worksheet(IXLWorksheet sheet) { this.sheet = sheet; }

        public Cells Cells => new Cells(sheet);
    }

    public class Cells
    {
        readonly IXLWorksheet sheet;

        public Cells(IXLWorksheet sheet) { this.sheet = sheet; }

        public object this[int row, int column] => new Range(sheet.Cell(row, column));
    }

    public class Range
    {
        readonly IXLCell cell;

        public Range(IXLCell cell) { this.cell = cell; }

        // What Excel shows in the cell; "" for an empty cell.
        public string Text => cell.GetFormattedString();
    }
}
