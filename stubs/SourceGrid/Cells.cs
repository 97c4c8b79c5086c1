// Stand-in for SourceGrid's cells and controllers, written for this project. A cell holds a value,
// an editor, a view and its own controllers; once placed in a grid, changing its value tells the
// cell's controllers and then the grid's.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Editors;

namespace SourceGrid.Cells
{
    public class Cell
    {
        private object value;
        private Grid grid;
        private RowInfo row;
        private int column;
        internal readonly List<ControllerBase> Controllers = new List<ControllerBase>();

        public Cell(object value, Type valueType) : this(value, new TextEditor(valueType)) { }

        public Cell(object value, EditorBase editor)
        {
            this.value = value;
            Editor = editor;
        }

        public object Value
        {
            get { return value; }
            set
            {
                if (Equals(value, this.value)) return;
                this.value = value;
                grid?.CellValueChanged(this);
            }
        }

        public string DisplayText => value?.ToString() ?? "";
        public EditorBase Editor { get; }
        public Views.Cell View { get; set; } = Views.Cell.Plain;
        internal Position Position => new Position(row.Index, column);

        public void AddController(ControllerBase controller) => Controllers.Add(controller);

        internal void Attach(Grid grid, RowInfo row, int column)
        {
            this.grid = grid;
            this.row = row;
            this.column = column;
        }

        /// <summary>Leaves the grid unless it has since been placed elsewhere.</summary>
        internal void Detach(RowInfo row, int column)
        {
            if (this.row != row || this.column != column) return;
            grid = null;
            this.row = null;
        }
    }

    public class ColumnHeader : Cell
    {
        public ColumnHeader(object value) : base(value, (EditorBase)null) => View = Views.ColumnHeader.Plain;

        public bool AutomaticSortEnabled { get; set; } = true;
    }
}

namespace SourceGrid.Cells.Controllers
{
    public class ControllerBase
    {
        public virtual void OnClick(CellContext sender, EventArgs e) { }

        public virtual void OnMouseUp(CellContext sender, MouseEventArgs e) { }

        public virtual void OnValueChanged(CellContext sender, EventArgs e) { }
    }
}
