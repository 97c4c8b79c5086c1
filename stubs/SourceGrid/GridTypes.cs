// Stand-in for SourceGrid, written for this project: the small value types and enums around the
// Grid control (cell positions, the context handed to controllers, row and column infos).
using System;

namespace SourceGrid
{
    public enum GridSelectionMode { Cell, Row, Column }

    public enum CellOptimizeMode { ForRows }

    [Flags]
    public enum AutoSizeMode { None = 0, EnableAutoSize = 1, EnableStretch = 2, MinimumSize = 4 }

    [Flags]
    public enum EditableMode { None = 0, DoubleClick = 1, SingleClick = 2, AnyKey = 4, Focus = 8 }

    public struct Position
    {
        internal static readonly Position Empty = new Position(-1, -1);

        public Position(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
        internal bool IsEmpty => Row < 0 || Column < 0;
    }

    public class CellContext
    {
        private readonly Cells.Cell cell;

        internal CellContext(Grid grid, Position position, Cells.Cell cell)
        {
            Grid = grid;
            Position = position;
            this.cell = cell;
        }

        public Grid Grid { get; }
        public Position Position { get; }
        public object Value => cell.Value;
        public string DisplayText => cell.DisplayText;
    }

    /// <summary>A row and its cells; Index is its current index, -1 once removed.</summary>
    public class RowInfo
    {
        internal Cells.Cell[] Slots;

        internal RowInfo(int columns) => Slots = new Cells.Cell[columns];

        public int Index { get; internal set; }
    }

    public class ColumnInfo
    {
        private readonly Grid grid;
        private int width = 80;

        internal ColumnInfo(Grid grid) => this.grid = grid;

        public int Width
        {
            get { return width; }
            set
            {
                value = Math.Max(0, value);
                if (value == width) return;
                width = value;
                grid.UpdateExtent();
            }
        }

        public AutoSizeMode AutoSizeMode { get; set; }
        internal bool AutoSizes => (AutoSizeMode & AutoSizeMode.EnableAutoSize) != 0;
        internal bool Stretches => (AutoSizeMode & AutoSizeMode.EnableStretch) != 0;
    }
}
