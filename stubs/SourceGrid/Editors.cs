// Stand-in for SourceGrid's cell editors, written for this project. An editor owns one edit
// control that the grid lays over the cell being edited; committing converts the control's text
// (invariant culture) to the editor's value type, and refuses text that does not convert.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace SourceGrid.Cells.Editors
{
    /// <summary>One editor may serve many cells; EnableEdit and EditableMode apply to all of them.</summary>
    public abstract class EditorBase
    {
        internal EditorBase(Type valueType) => ValueType = valueType ?? typeof(string);

        public bool EnableEdit { get; set; } = true;
        public EditableMode EditableMode { get; set; } = EditableMode.DoubleClick | EditableMode.AnyKey;
        internal Type ValueType { get; }
        internal abstract Control EditControl { get; }

        internal virtual void LoadValue(object value)
        {
            EditControl.Text = value?.ToString() ?? "";
            (EditControl as TextBoxBase)?.SelectAll();
        }

        internal virtual bool TryGetValue(out object value) => TryConvert(EditControl.Text, out value);

        internal virtual void TypeKey(char key)
        {
            var box = EditControl as TextBoxBase;
            if (box == null) return;
            box.Text = key.ToString();
            box.SelectionStart = box.TextLength;
        }

        internal bool TryConvert(object raw, out object value)
        {
            value = raw;
            if (raw != null && ValueType.IsInstanceOfType(raw)) return true;
            try
            {
                value = TypeDescriptor.GetConverter(ValueType)
                    .ConvertFrom(null, CultureInfo.InvariantCulture, raw?.ToString() ?? "");
                return value != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>The editor of a Cell(value, type).</summary>
    internal sealed class TextEditor : EditorBase
    {
        private readonly TextBox box = new TextBox();

        internal TextEditor(Type valueType) : base(valueType) { }

        internal override Control EditControl => box;
    }

    /// <summary>A text box whose value must lie between MinimumValue and MaximumValue.</summary>
    public class TextBoxNumeric : EditorBase
    {
        public TextBoxNumeric(Type valueType) : base(valueType)
        {
            Control.KeyPress += (s, e) => KeyPress?.Invoke(this, e);
        }

        /// <summary>Raised for keys typed into the text box; Handled refuses the key.</summary>
        public event KeyPressEventHandler KeyPress;

        public TextBox Control { get; } = new TextBox();
        public object MinimumValue { get; set; }
        public object MaximumValue { get; set; }
        internal override System.Windows.Forms.Control EditControl => Control;

        internal override bool TryGetValue(out object value) => base.TryGetValue(out value) && InRange(value);

        internal override void TypeKey(char key)
        {
            Control.Text = "";
            var e = new KeyPressEventArgs(key);
            KeyPress?.Invoke(this, e);
            if (!e.Handled) base.TypeKey(key);
        }

        private bool InRange(object value)
        {
            try
            {
                var v = (IComparable)value;
                return (MinimumValue == null || v.CompareTo(Limit(MinimumValue)) >= 0)
                    && (MaximumValue == null || v.CompareTo(Limit(MaximumValue)) <= 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private object Limit(object limit) => Convert.ChangeType(limit, ValueType, CultureInfo.InvariantCulture);
    }

    /// <summary>A drop-down list of StandardValues; the chosen one becomes the cell's value.</summary>
    public class ComboBox : EditorBase
    {
        public ComboBox(Type valueType) : base(valueType) { }

        public System.Windows.Forms.ComboBox Control { get; } = new System.Windows.Forms.ComboBox();
        public ICollection StandardValues { get; set; }
        internal override System.Windows.Forms.Control EditControl => Control;

        internal override void LoadValue(object value)
        {
            string text = value?.ToString() ?? "";
            Control.Items.Clear();
            if (StandardValues != null)
                foreach (object item in StandardValues) Control.Items.Add(item);
            Control.SelectedIndex = Control.FindStringExact(text);
            if (Control.DropDownStyle != ComboBoxStyle.DropDownList) Control.Text = text;
        }

        internal override bool TryGetValue(out object value)
        {
            value = null;
            if (Control.DropDownStyle != ComboBoxStyle.DropDownList) return TryConvert(Control.Text, out value);
            return Control.SelectedIndex >= 0 && TryConvert(Control.SelectedItem, out value);
        }

        internal override void TypeKey(char key)
        {
            int i = Control.FindString(key.ToString());
            if (i >= 0) Control.SelectedIndex = i;
        }
    }
}
