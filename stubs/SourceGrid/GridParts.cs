// Stand-in for SourceGrid, written for this project: the row, column, controller and selection
// collections that a Grid exposes as Rows, Columns, Controller and Selection.
using System;
using System.Collections.Generic;
using System.Linq;
using SourceGrid.Cells.Controllers;

namespace SourceGrid
{
    public class ControllerList
    {
        internal readonly List<ControllerBase> Items = new List<ControllerBase>();

        internal ControllerList() { }

        public void AddController(ControllerBase controller) => Items.Add(controller);
    }

    public class RowList
    {
        private readonly Grid grid;
        internal readonly List<RowInfo> Items = new List<RowInfo>();

        internal RowList(Grid grid) => this.grid = grid;

        public int Count => Items.Count;
        public RowInfo this[int index] => Items[index];

        /// <summary>Inserts a row of empty cells; the rows from index on move down.</summary>
        public void Insert(int index)
        {
            grid.EndEdit(false);
            Items.Insert(index, new RowInfo(grid.ColumnsCount));
            Renumber();
            grid.Selection.Remap(r => r >= index ? r + 1 : r, c => c);
        }

        /// <summary>Removes a row and its cells; the rows below move up.</summary>
        public void Remove(int index)
        {
            grid.EndEdit(false);
            RowInfo row = Items[index];
            for (int c = 0; c < row.Slots.Length; c++) row.Slots[c]?.Detach(row, c);
            Items.RemoveAt(index);
            row.Index = -1;
            Renumber();
            grid.Selection.Remap(r => r == index ? -1 : r > index ? r - 1 : r, c => c);
        }

        private void Renumber()
        {
            for (int i = 0; i < Items.Count; i++) Items[i].Index = i;
            grid.UpdateExtent();
        }
    }

    public class ColumnList
    {
        private readonly Grid grid;
        private bool stretching;
        internal readonly List<ColumnInfo> Items = new List<ColumnInfo>();

        internal ColumnList(Grid grid) => this.grid = grid;

        public ColumnInfo this[int index] => Items[index];

        /// <summary>
        /// Widens (or narrows, not below MinimumWidth) the EnableStretch columns, or all columns
        /// when none has EnableStretch, so that together they fill the visible width.
        /// </summary>
        public void StretchToFit()
        {
            if (stretching) return;
            List<ColumnInfo> targets = Items.Where(c => c.Stretches).ToList();
            if (targets.Count == 0) targets = Items.ToList();
            int left = grid.ViewSize.Width - Items.Sum(c => c.Width);
            stretching = true;
            for (int i = 0; i < targets.Count; i++)
            {
                int width = targets[i].Width, share = left / (targets.Count - i);
                int wanted = share >= 0 ? width + share : Math.Max(Math.Min(width, grid.MinimumWidth), width + share);
                left -= wanted - width;
                targets[i].Width = wanted;
            }
            stretching = false;
        }
    }

    /// <summary>The selected row or column (per SelectionMode) and the focused cell.</summary>
    public class SelectionManager
    {
        private readonly Grid grid;
        private int row = -1, column = -1;

        internal SelectionManager(Grid grid) => this.grid = grid;

        internal Position FocusPosition { get; private set; } = Position.Empty;

        /// <summary>Focuses the row (keeping the focused column) and makes it the selection.</summary>
        public void FocusRow(int row)
        {
            grid.EndEdit(true);
            this.row = row;
            column = -1;
            FocusPosition = new Position(row, Math.Max(0, Math.Min(FocusPosition.Column, grid.ColumnsCount - 1)));
            grid.ScrollToRow(row);
            grid.Invalidate();
        }

        public SelectionRegion GetSelectionRegion()
        {
            if (column >= 0) return new SelectionRegion(Enumerable.Range(0, grid.RowsCount).ToArray());
            if (row >= 0) return new SelectionRegion(new[] { row });
            bool cell = grid.SelectionMode == GridSelectionMode.Cell && !FocusPosition.IsEmpty;
            return new SelectionRegion(cell ? new[] { FocusPosition.Row } : new int[0]);
        }

        internal bool IsSelected(int row, int column)
        {
            return row == this.row || column == this.column
                || (grid.SelectionMode == GridSelectionMode.Cell && FocusPosition.Equals(new Position(row, column)));
        }

        /// <summary>A click focuses the cell and selects its row or column; a fixed row is not selected.</summary>
        internal void Select(Position p)
        {
            GridSelectionMode mode = grid.SelectionMode;
            FocusPosition = p;
            if (mode == GridSelectionMode.Row && p.Row < grid.FixedRows) return;
            row = mode == GridSelectionMode.Row ? p.Row : -1;
            column = mode == GridSelectionMode.Column ? p.Column : -1;
        }

        /// <summary>Moves the selection after rows or columns changed; -1 drops it.</summary>
        internal void Remap(Func<int, int> newRow, Func<int, int> newColumn)
        {
            row = row < 0 ? -1 : newRow(row);
            column = column < 0 ? -1 : newColumn(column);
            Position f = FocusPosition;
            FocusPosition = f.IsEmpty || newRow(f.Row) < 0 || newColumn(f.Column) < 0
                ? Position.Empty : new Position(newRow(f.Row), newColumn(f.Column));
        }
    }

    public class SelectionRegion
    {
        private readonly int[] rows;

        internal SelectionRegion(int[] rows) => this.rows = rows;

        /// <summary>The selected rows, ascending.</summary>
        public int[] GetRowsIndex() => rows;
    }
}
