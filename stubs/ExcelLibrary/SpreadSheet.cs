// Stand-in for ExcelLibrary's SpreadSheet API (not served as a package): the members that
// OblaTro.Util.ImportFromExcel calls, reading the workbook through ExcelDataReader.
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace ExcelLibrary.SpreadSheet
{
    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        /// <summary>
        /// Reads every sheet of an .xls or .xlsx stream; the stream is read to its end and closed.
        /// </summary>
        public static Workbook Load(Stream stream)
        {
            Workbook workbook = new Workbook();
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    Worksheet sheet = new Worksheet();
                    int rowIndex = 0;
                    while (reader.Read())
                    {
                        Row row = new Row();
                        for (int col = 0; col < reader.FieldCount; col++)
                        {
                            object value = reader.GetValue(col);
                            if (value != null)
                                row.Cells[col] = new Cell(value);
                        }
                        if (row.Cells.Count > 0)
                            sheet.Cells.Rows[rowIndex] = row;
                        rowIndex++;
                    }
                    workbook.Worksheets.Add(sheet);
                } while (reader.NextResult());
            }
            return workbook;
        }
    }

    public class Worksheet
    {
        public CellCollection Cells { get; } = new CellCollection();
    }

    /// <summary>
    /// The non-empty rows of a sheet by their index.
    /// </summary>
    public class CellCollection
    {
        internal SortedDictionary<int, Row> Rows = new SortedDictionary<int, Row>();

        public int FirstRowIndex { get { return Rows.Count > 0 ? First(Rows.Keys) : 0; } }
        public int LastRowIndex { get { return Rows.Count > 0 ? Last(Rows.Keys) : -1; } }

        public int LastColIndex
        {
            get
            {
                int last = -1;
                foreach (Row row in Rows.Values)
                    if (row.LastColIndex > last) last = row.LastColIndex;
                return last;
            }
        }

        /// <summary>
        /// An empty row when the sheet holds none at that index.
        /// </summary>
        public Row GetRow(int rowIndex)
        {
            Row row;
            return Rows.TryGetValue(rowIndex, out row) ? row : new Row();
        }

        internal static int First(IEnumerable<int> keys) { foreach (int k in keys) return k; return 0; }
        internal static int Last(IEnumerable<int> keys) { int last = -1; foreach (int k in keys) last = k; return last; }
    }

    public class Row
    {
        internal SortedDictionary<int, Cell> Cells = new SortedDictionary<int, Cell>();

        public int FirstColIndex { get { return Cells.Count > 0 ? CellCollection.First(Cells.Keys) : 0; } }
        public int LastColIndex { get { return Cells.Count > 0 ? CellCollection.Last(Cells.Keys) : -1; } }

        /// <summary>
        /// An empty cell (Value null) when the row holds none at that index.
        /// </summary>
        public Cell GetCell(int colIndex)
        {
            Cell cell;
            return Cells.TryGetValue(colIndex, out cell) ? cell : new Cell(null);
        }
    }

    public class Cell
    {
        public Cell(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
