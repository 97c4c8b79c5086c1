/*
 * Edits a name-keyed dictionary of PLC Variable objects in a SourceGrid table whose row 0 is a
 * header and whose six columns are Device, Start, Name, Type, BitAddr and Size. The constructor
 * keeps the caller's dictionary and sets up editors shared by all rows; the Load event fills the
 * grid through PrepareVariableListGrid, which also attaches a DeviceTypeController. That
 * controller marks the form modified on each cell change and narrows the Type choices after a
 * Device change, while New and Delete add and remove rows. Save converts the complete rows back
 * into Variables and refills the dictionary; Cancel closes without touching it. The modified flag
 * lives as a trailing "*" in the window title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevAge.Drawing;       //  for border
using DevAge.Drawing.VisualElements;    // for border
using SourceGrid.Cells;
using SourceGrid.Cells.Editors;
using SourceGrid;

namespace OBDAFEN.KeyencePlc
{
    /// <summary>
    /// Save sets DialogResult to OK and Cancel sets it to Cancel, so a caller can tell from that
    /// result whether Variables was rewritten.
    /// </summary>
    public class VariableEditor : Form
    {
        #region variables
        /// <summary>
        /// Choices of the Device column; DeviceTypeController limits every entry except D and W to
        /// the Bit type.
        /// </summary>
        readonly string[] DeviceTypes =
            {"D", "W", "B", "MR", "LR", "CR", "R", "ZR"};
        /// <summary>
        /// Each editor is one instance given to every row's cell in its column, so changing its
        /// StandardValues, as DeviceTypeController does for cmbAreaType, changes the list offered
        /// in every row at once.
        /// </summary>
        SourceGrid.Cells.Editors.ComboBox cmbDevice = new SourceGrid.Cells.Editors.ComboBox(typeof(string));
        SourceGrid.Cells.Editors.ComboBox cmbAreaType = new SourceGrid.Cells.Editors.ComboBox(typeof(string));
        SourceGrid.Cells.Editors.ComboBox cmbBitAddr = new SourceGrid.Cells.Editors.ComboBox(typeof(string));
        /// <summary>
        /// Editor for the Size cell of String rows only; its range is set from nMaxCH in the
        /// constructor and its keys are filtered by OnSizeKeyPressed.
        /// </summary>
        TextBoxNumeric txtSize = new TextBoxNumeric(typeof(int));

        private Dictionary<string, Variable> _Variables = new Dictionary<string, Variable>();
        /// <summary>
        /// Read only in the constructor, so changing it after construction does not change
        /// txtSize's maximum.
        /// </summary>
        public int nMaxCH = 32767;
        #endregion

        #region constructor
        public VariableEditor(Dictionary<string, Variable> vars)
        {
            InitializeComponent();
            // This must follow InitializeComponent, because Modified reads and rewrites the Text
            // set there.
            Modified = false;
            // The caller's dictionary is kept by reference, not copied. A complete Save clears and
            // refills that same object, and Variables returns it.
            _Variables = vars;
            txtSize.MinimumValue = 0;
            txtSize.MaximumValue = nMaxCH;
            txtSize.KeyPress += new KeyPressEventHandler(OnSizeKeyPressed);
            cmbDevice.StandardValues = DeviceTypes;
            // Editing starts on a click, double-click, any key or focus, and DropDownList keeps
            // the value to one of DeviceTypes.
            cmbDevice.EditableMode = EditableMode.DoubleClick | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.Focus;
            cmbDevice.Control.DropDownStyle = ComboBoxStyle.DropDownList;
        }
        #endregion

        #region methods

        /// <summary>
        /// Handles the form's Load event. Rows are appended below the header in the dictionary's
        /// enumeration order, one per Variable, and the Type decides how the Size cell is built.
        /// </summary>
        private void OnSetGridVariableList(object s, EventArgs e)
        {
            PrepareVariableListGrid();
            foreach (KeyValuePair<string, Variable> Var in _Variables)
            {
                // Row 0 is the header, so RowsCount is the next free index; with the header and
                // two rows it is 3 and the new row goes at 3.
                int rowIndex = grdVariableList.RowsCount;
                grdVariableList.Rows.Insert(rowIndex);
                Variable V = Var.Value;
                grdVariableList[rowIndex, 0] = new Cell(V.Device, cmbDevice);
                grdVariableList[rowIndex, 1] = new Cell(V.StartAddr, typeof(int));
                grdVariableList[rowIndex, 2] = new Cell(V.Name, typeof(string));
                grdVariableList[rowIndex, 3] = new Cell(V.Type, cmbAreaType);
                grdVariableList[rowIndex, 4] = new Cell(V.BitAddr, cmbBitAddr);
                grdVariableList[rowIndex, 5] = new Cell(V.Size, typeof(int));

                // For Bit rows the Size column shows "NA" and cannot be edited; its cell has an
                // editor of its own, as txtSize serves the String rows. For types other than Bit
                // and String, the Size is shown as 1 whatever the stored Size is.
                switch (V.Type)
                {
                    case Variable.DataType.Bit:
                        // Writes the header row's labels again, not the data row's cells; the
                        // texts match those PrepareVariableListGrid set.
                        grdVariableList[0, 4].Value = "BitAddr";
                        grdVariableList[rowIndex, 5] = new Cell("NA", typeof(string));
                        grdVariableList[rowIndex, 5].Editor.EnableEdit = false;
                        break;
                    case Variable.DataType.String:
                        grdVariableList[0, 5].Value = "Size";
                        grdVariableList[rowIndex, 5] = new Cell(V.Size, txtSize);
                        grdVariableList[rowIndex, 5].Editor.EnableEdit = true;
                        break;
                    default:
                        grdVariableList[0, 5].Value = "Size";
                        grdVariableList[rowIndex, 5] = new Cell(V.Size, typeof(uint));
                        grdVariableList[rowIndex, 5].Value = 1;
                        break;
                }
            }

            // Only columns 0 to 3 get these auto-size flags; cells are then sized to content and
            // all columns stretched to fill the grid width.
            grdVariableList.Columns[0].AutoSizeMode = SourceGrid.AutoSizeMode.EnableAutoSize | SourceGrid.AutoSizeMode.EnableStretch | SourceGrid.AutoSizeMode.MinimumSize;
            grdVariableList.Columns[1].AutoSizeMode = SourceGrid.AutoSizeMode.EnableAutoSize | SourceGrid.AutoSizeMode.EnableStretch | SourceGrid.AutoSizeMode.MinimumSize;
            grdVariableList.Columns[2].AutoSizeMode = SourceGrid.AutoSizeMode.EnableAutoSize | SourceGrid.AutoSizeMode.EnableStretch | SourceGrid.AutoSizeMode.MinimumSize;
            grdVariableList.Columns[3].AutoSizeMode = SourceGrid.AutoSizeMode.EnableAutoSize | SourceGrid.AutoSizeMode.EnableStretch | SourceGrid.AutoSizeMode.MinimumSize;
            grdVariableList.MinimumWidth = 50;
            grdVariableList.AutoSizeCells();
            grdVariableList.AutoStretchColumnsToFitWidth = true;
            grdVariableList.Columns.StretchToFit();
        }

        #region PrepareVariableListGrid

        /// <summary>
        /// Returns at once when any row exists, so the header and the controller are added only the
        /// first time. It also replaces the designer's two columns with six.
        /// </summary>
        void PrepareVariableListGrid()
        {
            if (grdVariableList.RowsCount > 0) return;
            grdVariableList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            grdVariableList.ColumnsCount = 6;
            grdVariableList.FixedRows = 1; //1 Row is a column header

            RectangleBorder b = new RectangleBorder(
                new BorderLine(Color.DarkGreen), new BorderLine(Color.DarkGreen));

            DevAge.Drawing.VisualElements.ColumnHeader columnHeaderBackground2 = new DevAge.Drawing.VisualElements.ColumnHeader { 
                Border = b,
                BackColor = Color.ForestGreen,
                BackgroundColorStyle = BackgroundColorStyle.Linear
            };

            //Columns header setting
            SourceGrid.Cells.Views.ColumnHeader columnHeaderView1 = new SourceGrid.Cells.Views.ColumnHeader();

            grdVariableList.Rows.Insert(0); //insert a new empty row at 
            // One view is shared by all six header cells, so the MiddleCenter alignment set
            // through columns 3 and 4 applies to every header.
            SourceGrid.Cells.Views.ColumnHeader colHeaderView = new SourceGrid.Cells.Views.ColumnHeader();
            colHeaderView.Font = new Font(grdVariableList.Font, FontStyle.Regular);
            colHeaderView.Background = columnHeaderBackground2;
            colHeaderView.ForeColor = Color.White;

            // Row 0
            SourceGrid.Cells.ColumnHeader header = new SourceGrid.Cells.ColumnHeader(@"Device");
            // With sorting off, clicking a header does not reorder rows, though the designer sets
            // EnableSort on the grid.
            header.AutomaticSortEnabled = false;
            grdVariableList[0, 0] = header;
            grdVariableList[0, 0].View = colHeaderView;

            header = new SourceGrid.Cells.ColumnHeader(@"Start");
            header.AutomaticSortEnabled = false;
            grdVariableList[0, 1] = header;
            grdVariableList[0, 1].View = colHeaderView;

            header = new SourceGrid.Cells.ColumnHeader(@"Name");
            header.AutomaticSortEnabled = false;
            grdVariableList[0, 2] = header;
            grdVariableList[0, 2].View = colHeaderView;

            header = new SourceGrid.Cells.ColumnHeader(@"Type");
            header.AutomaticSortEnabled = false;
            grdVariableList[0, 3] = header;
            grdVariableList[0, 3].View = colHeaderView;
            grdVariableList[0, 3].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;

            header = new SourceGrid.Cells.ColumnHeader(@"BitAddr");
            header.AutomaticSortEnabled = false;
            grdVariableList[0, 4] = header;
            grdVariableList[0, 4].View = colHeaderView;
            grdVariableList[0, 4].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;

            header = new SourceGrid.Cells.ColumnHeader(@"Size");
            header.AutomaticSortEnabled = false;
            grdVariableList[0, 5] = header;
            grdVariableList[0, 5].View = colHeaderView;

            // Starting Type choices; DeviceTypeController replaces them whenever a Device value
            // changes.
            cmbAreaType.StandardValues = new string[] { "Bit", "Int16", "Float", "String" };
            cmbAreaType.EditableMode = EditableMode.DoubleClick | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.Focus;
            cmbAreaType.Control.DropDownStyle = ComboBoxStyle.DropDownList;
            // BitAddr
            string[] BitAddrs = { "NA", "BitAddr", "D0", "D1", "D2", "D3", "D4", "D5" };
            // New rows start at "NA", one of these choices.
            cmbBitAddr.StandardValues = BitAddrs;
            cmbBitAddr.EditableMode = EditableMode.DoubleClick | EditableMode.SingleClick | EditableMode.AnyKey | EditableMode.Focus;
            cmbBitAddr.Control.DropDownStyle = ComboBoxStyle.DropDownList;

            DeviceTypeController cc = new DeviceTypeController(this);
            // Added at grid level, so the controller receives value changes from cells in every
            // column and row.
            grdVariableList.Controller.AddController(cc);

        }
        #endregion

        /// <summary>
        /// Setting Title replaces the whole text, so a trailing "*" is lost and Modified reads
        /// false unless the new value ends with one.
        /// </summary>
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// For example, true turns "Variable List" into "Variable List*"; setting true again adds
        /// nothing, and false removes the one "*".
        /// </summary>
        public bool Modified
        {
            get { return Text.EndsWith("*"); }
            set
            {
                if (!Text.EndsWith("*") && value) Text = Text+"*";
                if (Text.EndsWith("*") && !value) Text = Text.Remove(Text.Length-1);
            }
        }

        /// <summary>
        /// The same dictionary passed to the constructor, filled in place by a complete Save.
        /// </summary>
        public Dictionary<string, Variable> Variables
        {
            get { return _Variables; }
        }

        /// <summary>
        /// Appends an empty row and focuses it. Device, Start and Name begin empty, so Save skips
        /// the row until Start and Name are filled; BitAddr starts at "NA" and Size at "1".
        /// Modified is not set here.
        /// </summary>
        private void OnNewVariClicked(object s, EventArgs e)
        {
            int rowIndex = grdVariableList.RowsCount;
            grdVariableList.Rows.Insert(rowIndex);

            grdVariableList[rowIndex, 0] = new Cell("", cmbDevice);
            grdVariableList[rowIndex, 1] = new Cell("", typeof(int));
            grdVariableList[rowIndex, 2] = new Cell("", typeof(string));
            grdVariableList[rowIndex, 3] = new Cell("", cmbAreaType);
            // The ComboBox view draws the Type cell as a drop-down.
            grdVariableList[rowIndex, 3].View = SourceGrid.Cells.Views.ComboBox.Default;
            grdVariableList[rowIndex, 4] = new Cell("NA", cmbBitAddr);
            grdVariableList[rowIndex, 5] = new Cell("1", typeof(int));
            grdVariableList.Selection.FocusRow(rowIndex);
        }

        void OnDelVariClicked(object s, EventArgs e)
        {
            // With row-based selection this yields the indexes of the selected rows; nothing
            // selected means nothing is removed and Modified stays unchanged.
            int[] AIndex = grdVariableList.Selection.GetSelectionRegion().GetRowsIndex();
            RowInfo[] ARow = new RowInfo[AIndex.Length];
            if (ARow.Length == 0) return;
            // The rows are captured as RowInfo objects before any removal, and each is removed by
            // the Index it reports at that moment, since earlier removals shift the positions
            // captured in AIndex.
            for (int i = 0; i < ARow.Length; i++) ARow[i] = grdVariableList.Rows[AIndex[i]];

            // Focus then goes to the row above the first selected one, or to row 1 when that falls
            // on the header or past the end; deleting row 5 of rows 1 to 8 focuses row 4, deleting
            // row 1 focuses the new row 1. When only the header remains nothing is focused.
            int RowPosition = ARow[0].Index - 1;
            foreach (RowInfo ri in ARow) grdVariableList.Rows.Remove(ri.Index);

            if (grdVariableList.RowsCount > 1)
            {
                if (RowPosition > (grdVariableList.RowsCount - 1) || RowPosition < 1)
                    grdVariableList.Selection.FocusRow(1);
                else
                    grdVariableList.Selection.FocusRow(RowPosition);
            }
            Modified = true;
        }

        /// <summary>
        /// Removes every data row by taking row 1 repeatedly; with RowsCount 4 it removes row 1
        /// three times. With only the header left it returns without setting Modified.
        /// </summary>
        void OnDelAllClicked()
        {
            int rowIndex = grdVariableList.RowsCount;
            if (rowIndex == 1) return;
            for (int i = 1; i < rowIndex; i++)
                grdVariableList.Rows.Remove(1);

            Modified = true;
        }

        private void OnSaveClicked(object s, EventArgs e)
        {
            // The rows are gathered apart first, so a Save stopped by a duplicated name leaves the
            // caller's variables as they were.
            var rows = new Dictionary<string, Variable>();
            // Starts at 1 to skip the header row; rows are read in grid order.
            for (int i = 1; i < grdVariableList.RowsCount; i++)
            {
                // Rows with a null Device, Start or Name cell are skipped.
                if (grdVariableList[i, 0].Value == null || grdVariableList[i, 1].Value == null ||
                    grdVariableList[i, 2].Value == null)
                    continue;
                string Device = grdVariableList[i, 0].Value.ToString();
                string Start = grdVariableList[i, 1].Value.ToString();
                string Name = grdVariableList[i, 2].Value.ToString();
                string Type = grdVariableList[i, 3].Value.ToString();
                string BitAddr = grdVariableList[i, 4].Value.ToString();
                string Size = grdVariableList[i, 5].Value.ToString();

                // A blank Start or Name also skips the row, without a message, so a new row left
                // untouched is dropped.
                if (Start == "" || Name == "")
                    continue;
                if (!rows.ContainsKey(Name))
                {
                    // The Variable is built from one comma-joined string in grid column order,
                    // e.g. "D,100,Temp,Int16,NA,1".
                    Variable Var = new Variable(Device + "," + Start + "," + Name + ","
                           + Type + "," + BitAddr + "," + Size);
                    // writeCount takes the grid row index, so it counts from 1 and skips the
                    // numbers of rows left out above.
                    Var.writeCount = i;
                    rows.Add(Name, Var);
                }
                else
                {
                    // Returning here keeps the dialog open with the grid unchanged, so the user
                    // can rename and save again.
                    MessageBox.Show("Duplicated Name: " + Name);
                    return;
                }
            }
            // Contents are replaced in the caller's own object, in grid row order.
            _Variables.Clear();
            foreach (var row in rows) _Variables.Add(row.Key, row.Value);
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// ControlBox is false, so the title bar has no close button. Cancel leaves the dictionary
        /// untouched because only a complete Save rewrites it.
        /// </summary>
        void OnCancelClicked(object s, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region not my code

        /// <summary>
        /// Releases _components when disposing, then lets the base Form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the grid in the upper panel of a horizontal split container and the four
        /// buttons in the lower one, wires each button's Click and the form's Load to the handlers
        /// above, and turns off the control box.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnDel = new System.Windows.Forms.Button();
            this.grdVariableList = new SourceGrid.Grid();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.AutoScroll = true;
            this.splitContainer1.Panel1.AutoScrollMinSize = new System.Drawing.Size(0, 40);
            this.splitContainer1.Panel1.Controls.Add(this.grdVariableList);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.btnSave);
            this.splitContainer1.Panel2.Controls.Add(this.btnCancel);
            this.splitContainer1.Panel2.Controls.Add(this.btnNew);
            this.splitContainer1.Panel2.Controls.Add(this.btnDel);
            this.splitContainer1.Size = new System.Drawing.Size(711, 380);
            this.splitContainer1.SplitterDistance = 310;
            this.splitContainer1.TabIndex = 1;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnSave.Location = new System.Drawing.Point(337, 17);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(89, 35);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.OnSaveClicked);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(446, 17);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(89, 35);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.OnCancelClicked);
            // 
            // btnNew
            // 
            this.btnNew.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnNew.Location = new System.Drawing.Point(92, 17);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(89, 35);
            this.btnNew.TabIndex = 3;
            this.btnNew.Text = "New(F2)";
            this.btnNew.Click += new System.EventHandler(this.OnNewVariClicked);
            // 
            // btnDel
            // 
            this.btnDel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnDel.Location = new System.Drawing.Point(201, 17);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(89, 35);
            this.btnDel.TabIndex = 4;
            this.btnDel.Text = "Delete(Del)";
            this.btnDel.Click += new System.EventHandler(this.OnDelVariClicked);
            // 
            // grdVariableList
            // 
            this.grdVariableList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.grdVariableList.ColumnsCount = 2;
            this.grdVariableList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdVariableList.EnableSort = true;
            this.grdVariableList.Location = new System.Drawing.Point(0, 0);
            this.grdVariableList.Name = "grdVariableList";
            this.grdVariableList.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.grdVariableList.SelectionMode = SourceGrid.GridSelectionMode.Row; //Row base selection
            this.grdVariableList.Size = new System.Drawing.Size(711, 310);
            this.grdVariableList.TabIndex = 1;
            this.grdVariableList.TabStop = true;
            this.grdVariableList.ToolTipText = "";
            // 
            // VariableEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(711, 380);
            this.ControlBox = false;
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Name = "VariableEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Variable List";
            this.Load += new System.EventHandler(this.OnSetGridVariableList);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// KeyPress filter for txtSize. The current text with the new character appended must parse
        /// as an int no larger than 65535; for example "6553" plus "5" gives 65535 and is accepted,
        /// while plus "6" gives 65536 and is refused.
        /// </summary>
        private void OnSizeKeyPressed(object s, KeyPressEventArgs e)
        {
            string sValue = txtSize.Control.Text;
            bool bAccept = Char.IsNumber(e.KeyChar);
            int n;
            // A numeric character that is not an ASCII digit, such as a full-width one, does not
            // parse and is refused.
            if (bAccept)
                bAccept = int.TryParse(sValue + e.KeyChar.ToString(), out n) && n <= 65535;

            // Handled set to true drops the key; Backspace is always let through, and other
            // characters only when they passed the test above.
            e.Handled = !((e.KeyChar == (char)Keys.Back) | bAccept);
        }
        #endregion
        #endregion
        #region Member Variables
        /// <summary>
        /// Stays null here, so Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer _components = null;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnDel;
        private SourceGrid.Grid grdVariableList;
        #endregion
        #region Subclass Definition
        /// <summary>
        /// Grid-level controller that keeps the form's modified flag and the Device, Type, BitAddr
        /// and Size cells of a row in step after an edit.
        /// </summary>
        internal class DeviceTypeController : SourceGrid.Cells.Controllers.ControllerBase
        {
            private VariableEditor _editor;

            public DeviceTypeController(VariableEditor editor)
            {
                _editor = editor;
            }

            /// <summary>
            /// Runs for every cell whose value changes, marking the form modified before acting on
            /// column 0 or 4.
            /// </summary>
            public override void OnValueChanged(CellContext sender, EventArgs e)
            {
                base.OnValueChanged(sender, e);
                string[] DataTypes = { "", };
                _editor.Modified = true;
                Position pValueChanged = sender.Position;
                if (pValueChanged.Column == 0)  // Device changed
                {
                    switch (sender.Value.ToString())
                    {
                        case "CR":
                        case "R":
                        case "ZR":
                        case "MR":
                        case "LR":
                        case "B":
                            DataTypes = new string[] { "Bit" };
                            // Assigning to the shared cmbAreaType changes the Type choices for
                            // every row, not only the one whose Device changed.
                            _editor.cmbAreaType.StandardValues = DataTypes;
                            break;
                        case "W":
                            DataTypes = new string[] { "Bit", "Int16", "Float", "String" };
                            _editor.cmbAreaType.StandardValues = DataTypes;
                            break;
                        case "D":
                            DataTypes = new string[] { "Bit", "Int16", "Float", "String" };
                            _editor.cmbAreaType.StandardValues = DataTypes;
                            break;
                        default:
                            break;
                    }
                    _editor.cmbAreaType.Control.DropDownStyle = ComboBoxStyle.DropDownList;
                    // The Type cell is reset to DataTypes[0]. That is "Bit" for every device; for
                    // unmatched values, DataTypes stays { "" } and the cell becomes empty.
                    _editor.grdVariableList[pValueChanged.Row, 3] = new Cell(DataTypes[0], _editor.cmbAreaType);
                }
                // A BitAddr change rebuilds the row's Size cell at value 1; the row's Type then
                // decides whether BitAddr stays editable and which editor the Size cell keeps.
                if (sender.Position.Column == 4)     // BitAddr changed
                {
                    // For Bit rows this cell keeps cmbBitAddr as its editor; for other rows it is
                    // replaced below by an int cell.
                    _editor.grdVariableList[sender.Position.Row, 5] = new Cell("", _editor.cmbBitAddr);
                    _editor.grdVariableList[sender.Position.Row, 5].Value = 0;

                    // The row's Type decides, as a bit address belongs to Bit rows.
                    if (_editor.grdVariableList[sender.Position.Row, 3].Value.ToString() == "Bit")
                    {
                        _editor.grdVariableList[sender.Position.Row, 4].Editor.EnableEdit = true;
                        _editor.grdVariableList[sender.Position.Row, 5].Value = 1;
                    }
                    else
                    {
                        _editor.grdVariableList[sender.Position.Row, 5] = new Cell("", typeof(int));
                        _editor.grdVariableList[sender.Position.Row, 5].Value = 1;
                        _editor.grdVariableList[sender.Position.Row, 4].Editor.EnableEdit = false;
                    }
                }
            }
        }
        #endregion
    }
}
