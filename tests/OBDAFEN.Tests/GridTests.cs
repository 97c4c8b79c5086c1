/*
 * Drives the variable editor form and the client control's variable grid by invoking their mouse,
 * key and click handlers through reflection instead of real input. Click turns a row and column
 * into a pixel point from the grid's non-public row height and its column widths. Drag feeds a
 * press, a move and a release to a drag handle. Editor tests build a dictionary of Variable
 * objects from comma-separated lines and show the editor over it. They then check what the grid
 * displays and what Save or Cancel leaves in that dictionary. Modal boxes and menus block the
 * calling thread, so delegates posted with BeginInvoke re-post themselves until the window appears
 * and then close or answer it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OBDAFEN.KeyencePlc;
using SourceGrid;
using Xunit;

namespace OBDAFEN.Tests
{
    /// <summary>
    /// The jobs that run through the grids: the variable editor and the control's variable grid.
    /// </summary>
    public class GridTests
    {
        /// <summary>
        /// Presses, clicks and releases a button on a grid cell, as the mouse would.
        /// </summary>
        static void Click(Grid g, int row, int col, MouseButtons button)
        {
            // The row height is not public, so it is read by reflection. Rows are taken as equal
            // in height, which puts row r's middle at r*h + h/2; with h = 20, row 2 gives y = 50.
            int h = (int)typeof(Grid).GetProperty("RowHeight", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(g);
            // x starts 5 pixels into the first column, shifted by AutoScrollPosition (negative
            // once scrolled), and each earlier column's width is added; with widths 60 and 80, col
            // 2 lands at x = 145.
            int x = g.AutoScrollPosition.X + 5;
            for (int i = 0; i < col; i++) x += g.Columns[i].Width;
            var e = new MouseEventArgs(button, 1, x, g.AutoScrollPosition.Y + row * h + h / 2, 0);
            // Calling the handlers in the order a real click delivers them runs the grid's
            // selection and editor logic without a mouse or focus.
            Ui.Call(g, "OnMouseDown", e);
            Ui.Call(g, "OnClick", e);
            Ui.Call(g, "OnMouseUp", e);
        }

        static VariableEditor ShownEditor(Dictionary<string, Variable> vars)
        {
            var ve = new VariableEditor(vars);
            // The 100 ms pump lets the form lay out and fill the grid before a test reads its
            // cells.
            ve.Show();
            Ui.Pump(100);
            return ve;
        }

        static Dictionary<string, Variable> EditorVariables()
        {
            // Three variables (a word Int16, a 10-character ASCII String and a Bit) are keyed by
            // name, which is the dictionary shape the editor takes.
            return new[] { "D,100,Temp,Int16,0,1", "D,300,Label,String,ASCII,10", "R,0,Lamp,Bit,0,1" }
                .Select(l => new Variable(l)).ToDictionary(v => v.Name);
        }

        [Fact]
        public void EditorShowsAddsDeletesAndCancels()
        {
            var vars = EditorVariables();
            var lamp = vars["Lamp"];
            using (var ve = ShownEditor(vars))
            {
                var grid = Ui.Get<Grid>(ve, "grdVariableList");
                // The header row plus one row per variable; column 2 holds the name and column 5
                // the size.
                Assert.Equal(4, grid.RowsCount);
                Assert.Equal(new object[] { "Device", "Temp", "Label" }, new[] { grid[0, 0].Value, grid[1, 2].Value, grid[2, 2].Value });
                // The Bit row's Size is fixed; the String row's before it stays editable.
                Assert.False(grid[3, 5].Editor.EnableEdit);
                Assert.True(grid[2, 5].Editor.EnableEdit);
                // A numeric key that is no ASCII digit is refused.
                var key = new KeyPressEventArgs('１');
                // The handler is invoked with a null sender; Handled set to true means the key is
                // swallowed.
                Ui.Call(ve, "OnSizeKeyPressed", null, key);
                Assert.True(key.Handled);

                Ui.Get<Button>(ve, "btnNew").PerformClick();
                Assert.Equal(5, grid.RowsCount);
                // Adding a blank row does not mark the editor modified, while the deletion below
                // does, shown by the asterisk in the title.
                Assert.False(ve.Modified);

                // Row 1 is Temp; after it is deleted, Label moves up to row 1 and the new blank
                // row becomes row 3.
                grid.Selection.FocusRow(1);
                Ui.Get<Button>(ve, "btnDel").PerformClick();
                Assert.Equal(4, grid.RowsCount);
                Assert.Equal("Label", grid[1, 2].Value);
                Assert.EndsWith("*", ve.Text);

                // Save stops at a duplicated name; Cancel then leaves the variables as they were.
                grid[3, 0].Value = "D";
                // The blank row gets the name Label, which row 1 already has.
                grid[3, 1].Value = 500;
                grid[3, 2].Value = "Label";
                // Save opens a modal message box that would block PerformClick. closeMessage runs
                // from the message queue, re-posts itself until a modal form other than the editor
                // is open, and then closes that form so Save can return.
                Action closeMessage = null;
                closeMessage = () =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != ve && f.Modal);
                    if (box == null) ve.BeginInvoke(closeMessage); else box.Close();
                };
                ve.BeginInvoke(closeMessage);
                Ui.Get<Button>(ve, "btnSave").PerformClick();
                Ui.Get<Button>(ve, "btnCancel").PerformClick();
                Assert.Equal(DialogResult.Cancel, ve.DialogResult);
                // After Cancel the keys keep their order, and Lamp is still the very same object,
                // so the editor has not replaced entries in the caller's dictionary.
                Assert.Equal(new[] { "Temp", "Label", "Lamp" }, vars.Keys);
                Assert.Same(lamp, vars["Lamp"]);
            }
        }

        [Fact]
        public void TheTypeEditorOffersDataTypesAndChoosingWInTheDeviceCellResetsTheType()
        {
            using (var ve = ShownEditor(EditorVariables()))
            {
                var grid = Ui.Get<Grid>(ve, "grdVariableList");
                // Picking a bit address on a Bit row leaves the bit addresses editable.
                grid[3, 4].Value = "D1";
                Assert.True(Ui.Get<SourceGrid.Cells.Editors.ComboBox>(ve, "cmbBitAddr").EnableEdit);
                // Row 1, column 3 is Temp's type cell; clicking it opens the type combo.
                // EndEdit(true) then closes that combo, and the cell still reads Int16.
                Click(grid, 1, 3, MouseButtons.Left);
                Assert.Equal(new[] { "Bit", "Int16", "Float", "String" },
                    Ui.Get<SourceGrid.Cells.Editors.ComboBox>(ve, "cmbAreaType").Control.Items.Cast<string>());
                Ui.Call(grid, "EndEdit", true);
                Assert.Equal("Int16", grid[1, 3].Value);
                // Picking W in the device cell of the Int16 row turns its type into Bit, while the
                // type combo still lists all four types.
                Click(grid, 1, 0, MouseButtons.Left);
                Ui.Get<SourceGrid.Cells.Editors.ComboBox>(ve, "cmbDevice").Control.SelectedItem = "W";
                Ui.Call(grid, "EndEdit", true);
                Assert.Equal("W", grid[1, 0].Value);
                Assert.Equal("Bit", grid[1, 3].Value);
                Assert.Equal(new[] { "Bit", "Int16", "Float", "String" },
                    Ui.Get<SourceGrid.Cells.Editors.ComboBox>(ve, "cmbAreaType").StandardValues.Cast<string>());
            }
        }

        [Fact]
        public void SavedRowsBecomeVariablesAndAnEmptyNameIsSkipped()
        {
            var vars = new Dictionary<string, Variable>();
            using (var ve = ShownEditor(vars))
            {
                var grid = Ui.Get<Grid>(ve, "grdVariableList");
                // Each array holds a device, address, name, type and size, written into columns 0,
                // 1, 2, 3 and 5 of a freshly added row. The third row's name is empty.
                foreach (var row in new[] { new object[] { "D", 100, "Temp", "Int16", 1 }, new object[] { "W", 200, "Label", "String", 10 }, new object[] { "D", 300, "", "Int16", 1 } })
                {
                    Ui.Get<Button>(ve, "btnNew").PerformClick();
                    int r = grid.RowsCount - 1;
                    grid[r, 0].Value = row[0];
                    grid[r, 1].Value = row[1];
                    grid[r, 2].Value = row[2];
                    grid[r, 3].Value = row[3];
                    grid[r, 5].Value = row[4];
                }
                Ui.Get<Button>(ve, "btnSave").PerformClick();
                // Save closes with OK and skips the row with no name, so only Temp and Label reach
                // the dictionary, in grid order.
                Assert.Equal(DialogResult.OK, ve.DialogResult);
                Assert.Equal(new[] { "Temp", "Label" }, vars.Keys);
                // The values are flattened per variable as device, start address, type and size.
                Assert.Equal(new object[] { "D", 100, Variable.DataType.Int16, 1, "W", 200, Variable.DataType.String, 10 },
                    vars.Values.SelectMany(v => new object[] { v.Device, v.StartAddr, v.Type, v.Size }));
            }
        }

        [Fact]
        public void ClickingARowShowsItsNameAndAddress()
        {
            var c = ClientTests.WithVariables("D,100,Temp,Int16,0,1", "W,20,Speed,Float,0,1");
            using (Ui.Host(c))
            {
                // Row 0 is the header, so row 2 is Speed and column 1 is its address cell.
                Click(c.variableGrid, 2, 1, MouseButtons.Left);
                // The label joins the name, " - ", and the device with its address.
                Assert.Equal("Speed - W20", c.lblSelectedVariable.Text);
                Assert.Equal("Speed", c._strSelectedVariableName);
            }
        }

        [Fact]
        public void CopyMenuPutsTheRightClickedValueOnTheClipboard()
        {
            var c = ClientTests.WithVariables("D,100,Temp,Int16,0,1");
            using (Ui.Host(c))
            {
                // The context menu and its copy menu are private fields, so they are reached by
                // reflection.
                var menu = Ui.Get<ContextMenu>(Ui.Get<object>(c, "cellContextMenu"), "copyMenu");
                // Mono shows the menu in a loop of its own: the user's choice is posted into it,
                // then its popup window is hidden, which ends the loop.
                Action choose = null;
                // Under Mono the right click below does not return until the menu's loop ends.
                // choose re-posts itself until the popup exists and is visible, then clicks the
                // first item and hides the popup to end that loop.
                choose = () =>
                {
                    var popup = Ui.Get<Control>(menu, "Wnd");
                    if (popup == null || !popup.Visible) { c.BeginInvoke(choose); return; }
                    menu.MenuItems[0].PerformClick();
                    popup.Hide();
                };
                c.BeginInvoke(choose);
                // A right-click on Temp's address cell (row 1, column 1) opens the menu, and the
                // copied text is the device plus the address.
                Click(c.variableGrid, 1, 1, MouseButtons.Right);
                Assert.Equal("D100", Clipboard.GetText());
            }
        }

        [Fact]
        public void TheVariableGridFloatsOutAndDocksBack()
        {
            var c = new vmKeyenceClient();
            using (var host = Ui.Host(c))
            {
                var grid = c.variableGrid;
                var parent = grid.Parent;
                var bounds = grid.Bounds;
                // Screen coordinates of the control, used to aim one drop well to the right of it
                // and one near its top-left.
                var r = c.RectangleToScreen(c.ClientRectangle);

                // Dropping 250 px past the right edge moves the grid into a separate visible form.
                Drag(grid, new Point(r.Right + 250, r.Top + 50));
                var floating = grid.FindForm();
                Assert.NotSame(host, floating);
                Assert.True(floating.Visible);

                Drag(grid, new Point(r.Left + 150, r.Top + 5));
                // Dropping near the top-left docks the grid back into tabTest with its former
                // parent and bounds, and hides the floating form.
                Assert.Same(Ui.Get<TabPage>(c, "tabTest"), grid.Parent);
                Assert.Same(parent, grid.Parent);
                Assert.Equal(bounds, grid.Bounds);
                Assert.False(floating.Visible);
            }
        }

        /// <summary>
        /// Presses the left button on the handle, moves to a screen point and releases it there.
        /// </summary>
        static void Drag(Control handle, Point screen)
        {
            // The press is at client point (20, 20) of the handle.
            Ui.Call(handle, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
            var p = handle.PointToClient(screen);
            Ui.Call(handle, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0));
            // The move can take the handle into another form, which changes its client origin.
            // DoEvents lets that happen before the release point is converted again.
            Application.DoEvents();
            p = handle.PointToClient(screen);
            Ui.Call(handle, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }
    }
}
