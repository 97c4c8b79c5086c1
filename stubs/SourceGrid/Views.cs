// Stand-in for SourceGrid's cell views, written for this project: how a cell is painted
// (plain white cell with grid lines, header with its DevAge background, combo cell with an arrow).
using System.Drawing;
using ContentAlignment = DevAge.Drawing.ContentAlignment;

namespace SourceGrid.Cells.Views
{
    public class Cell
    {
        internal static readonly Cell Plain = new Cell();
        private static readonly Color SelectedBack = Color.FromArgb(190, 215, 245);

        /// <summary>Null means the grid's font.</summary>
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = Color.Black;
        public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleLeft;

        internal virtual void Paint(Graphics g, Rectangle r, string text, bool selected, Font gridFont)
        {
            using (var b = new SolidBrush(selected ? SelectedBack : Color.White))
                g.FillRectangle(b, r);
            g.DrawLine(Pens.LightGray, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            g.DrawLine(Pens.LightGray, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
            DrawText(g, r, text, gridFont);
        }

        internal void DrawText(Graphics g, Rectangle r, string text, Font gridFont)
        {
            var format = new StringFormat(StringFormatFlags.NoWrap)
            {
                LineAlignment = StringAlignment.Center,
                Alignment = TextAlignment == ContentAlignment.MiddleCenter ? StringAlignment.Center : StringAlignment.Near,
                Trimming = StringTrimming.EllipsisCharacter
            };
            r.Inflate(-3, 0);
            using (format)
            using (var b = new SolidBrush(ForeColor))
                g.DrawString(text, Font ?? gridFont, b, r, format);
        }
    }

    public class ColumnHeader : Cell
    {
        internal new static readonly ColumnHeader Plain = new ColumnHeader();

        public DevAge.Drawing.VisualElements.ColumnHeader Background { get; set; } =
            new DevAge.Drawing.VisualElements.ColumnHeader();

        internal override void Paint(Graphics g, Rectangle r, string text, bool selected, Font gridFont)
        {
            if (Background != null)
                Background.Paint(g, r);
            else
                g.FillRectangle(SystemBrushes.Control, r);
            DrawText(g, r, text, gridFont);
        }
    }

    /// <summary>A plain cell with a small drop-down arrow at its right.</summary>
    public class ComboBox : Cell
    {
        private ComboBox() { }

        public static ComboBox Default { get; } = new ComboBox();

        internal override void Paint(Graphics g, Rectangle r, string text, bool selected, Font gridFont)
        {
            base.Paint(g, r, text, selected, gridFont);
            int x = r.Right - 12, y = r.Top + r.Height / 2 - 2;
            g.FillPolygon(Brushes.DimGray, new[] { new Point(x, y), new Point(x + 7, y), new Point(x + 3, y + 4) });
        }
    }
}
