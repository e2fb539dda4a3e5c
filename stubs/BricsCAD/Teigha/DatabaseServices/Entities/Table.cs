// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// A table: rows × columns of cells (value, alignment, text height), row heights and column widths, merged
    /// ranges. Position is the top-left corner; rows run down (−Y) and columns to the right. A new table has one
    /// row and one column.
    /// </summary>
    public partial class Table : BlockReference
    {
        internal sealed class CellData
        {
            internal string Value = "";
            internal bool HasValue;
            internal double NumericValue;
            internal bool IsNumeric;
            internal CellAlignment Alignment = CellAlignment.TopLeft;
            internal double TextHeight;
            internal ObjectId TextStyleId;
        }

        internal sealed class RowData
        {
            internal double Height;
            internal List<CellData> Cells = new List<CellData>();
        }

        internal sealed class MergeData
        {
            internal int TopRow, LeftColumn, BottomRow, RightColumn;
        }

        private List<RowData> rows = new List<RowData>();
        private List<double> columnWidths = new List<double>();
        private List<MergeData> merged = new List<MergeData>();
        private ObjectId tableStyle;
        private double defaultTextHeight = 0.18;

        public Table()
        {
            columnWidths.Add(1.0);
            var r = new RowData { Height = 0.5 };
            r.Cells.Add(new CellData());
            rows.Add(r);
        }

        internal int RowCount { get { return rows.Count; } }
        internal int ColumnCount { get { return columnWidths.Count; } }

        internal CellData CellAt(int row, int column)
        {
            if (row < 0 || row >= rows.Count || column < 0 || column >= columnWidths.Count)
                throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            return rows[row].Cells[column];
        }

        internal void Touch() { AssertWriteEnabled(); }

        public ObjectId TableStyle
        {
            get { return tableStyle; }
            set { AssertWriteEnabled(); tableStyle = value; }
        }

        /// <summary>All cells; index it as Cells[row, column].</summary>
        public CellRange Cells { get { return new CellRange(this, 0, 0, rows.Count - 1, columnWidths.Count - 1); } }

        public RowsCollection Rows { get { return new RowsCollection(this); } }

        public double Width
        {
            get { double w = 0; foreach (var c in columnWidths) w += c; return w; }
        }

        public double Height
        {
            get { double h = 0; foreach (var r in rows) h += r.Height; return h; }
        }

        private RowData NewRow(double height)
        {
            var r = new RowData { Height = height };
            for (int c = 0; c < columnWidths.Count; c++) r.Cells.Add(new CellData());
            return r;
        }

        /// <summary>Inserts rows before row (row = NumRows appends).</summary>
        public void InsertRows(int row, double height, int rows)
        {
            AssertWriteEnabled();
            if (row < 0 || row > this.rows.Count || rows < 1 || height < 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            for (int i = 0; i < rows; i++) this.rows.Insert(row, NewRow(height));
            foreach (var m in merged)
            {
                if (m.TopRow >= row) m.TopRow += rows;
                if (m.BottomRow >= row) m.BottomRow += rows;
            }
        }

        /// <summary>Inserts columns before col (col = NumColumns appends).</summary>
        public void InsertColumns(int col, double width, int columns)
        {
            AssertWriteEnabled();
            if (col < 0 || col > columnWidths.Count || columns < 1 || width < 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            for (int i = 0; i < columns; i++)
            {
                columnWidths.Insert(col, width);
                foreach (var r in rows) r.Cells.Insert(col, new CellData());
            }
            foreach (var m in merged)
            {
                if (m.LeftColumn >= col) m.LeftColumn += columns;
                if (m.RightColumn >= col) m.RightColumn += columns;
            }
        }

        /// <summary>Gives every row this height.</summary>
        public void SetRowHeight(double height)
        {
            AssertWriteEnabled();
            if (height <= 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            foreach (var r in rows) r.Height = height;
        }

        /// <summary>Gives every column this width.</summary>
        public void SetColumnWidth(double width)
        {
            AssertWriteEnabled();
            if (width <= 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            for (int i = 0; i < columnWidths.Count; i++) columnWidths[i] = width;
        }

        internal double DefaultTextHeight { get { return defaultTextHeight; } }

        private V3[] Corners()
        {
            V3 o = V3.Of(Position);
            V3 n = V3.Of(Normal);
            V3 dx = Ocs.Direction(n, Rotation);
            V3 dy = n.Unit.Cross(dx);
            double w = Width, h = Height;
            return new[] { o, o + dx * w, o + dx * w - dy * h, o - dy * h };
        }

        internal override void AddExtents(ref Box box, Aff xf)
        {
            foreach (var c in Corners()) box.Add(xf.Point(c));
        }

        internal override List<Seg> OutlineSegments()
        {
            var segs = new List<Seg>();
            LineSeg.AddLoop(segs, Corners());
            return segs;
        }

        public override string Name { get { return ""; } }
    }

    /// <summary>A rectangular range of table cells. Setting a property sets it on every cell of the range.</summary>
    public partial class CellRange : RXObject
    {
        internal readonly Table table;
        private readonly int topRow, leftColumn, bottomRow, rightColumn;

        internal CellRange(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            this.table = table;
            this.topRow = Math.Min(topRow, bottomRow);
            this.bottomRow = Math.Max(topRow, bottomRow);
            this.leftColumn = Math.Min(leftColumn, rightColumn);
            this.rightColumn = Math.Max(leftColumn, rightColumn);
        }

        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            if (table == null || topRow < 0 || leftColumn < 0 || bottomRow < 0 || rightColumn < 0)
                throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            return new CellRange(table, topRow, leftColumn, bottomRow, rightColumn);
        }

        /// <summary>The cell at (row, column) of the table.</summary>
        public Cell this[int row, int column]
        {
            get
            {
                table.CellAt(row, column);
                return new Cell(table, row, column);
            }
        }

        private IEnumerable<Table.CellData> Each()
        {
            for (int r = topRow; r <= bottomRow && r < table.RowCount; r++)
                for (int c = leftColumn; c <= rightColumn && c < table.ColumnCount; c++)
                    yield return table.CellAt(r, c);
        }

        private Table.CellData First { get { return table.CellAt(topRow, leftColumn); } }

        public object Value
        {
            get
            {
                var c = First;
                if (!c.HasValue) return null;
                if (c.IsNumeric) return c.NumericValue;
                return c.Value;
            }
            set
            {
                table.Touch();
                foreach (var c in Each())
                {
                    c.HasValue = value != null;
                    c.IsNumeric = value is double || value is int || value is float || value is long || value is short || value is decimal;
                    c.NumericValue = c.IsNumeric ? Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) : 0;
                    c.Value = value == null ? "" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        public CellAlignment? Alignment
        {
            get { return First.Alignment; }
            set
            {
                table.Touch();
                if (value.HasValue) foreach (var c in Each()) c.Alignment = value.Value;
            }
        }

        public double? TextHeight
        {
            // A cell with no text height of its own reports the table's fixed default here,
            // whatever TableStyle is set to; in BricsCAD that height comes from the table's style.
            get { var h = First.TextHeight; return h > 0 ? h : table.DefaultTextHeight; }
            set
            {
                table.Touch();
                if (value.HasValue)
                {
                    if (value.Value <= 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                    foreach (var c in Each()) c.TextHeight = value.Value;
                }
            }
        }
    }

    /// <summary>One table cell.</summary>
    public partial class Cell : CellRange
    {
        internal Cell(Table table, int row, int column) : base(table, row, column, row, column) { }
    }

    /// <summary>A table row.</summary>
    public partial class Row : RXObject
    {
        private readonly Table table;
        private readonly int index;

        internal Row(Table table, int index) { this.table = table; this.index = index; }
    }

    /// <summary>The rows of a table.</summary>
    public partial class RowsCollection : IEnumerable
    {
        private readonly Table table;

        internal RowsCollection(Table table) { this.table = table; }

        public int Count { get { return table.RowCount; } }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < table.RowCount; i++) yield return new Row(table, i);
        }
    }
}
