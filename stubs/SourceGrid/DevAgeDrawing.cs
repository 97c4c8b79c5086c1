// Stand-in for DevAge.Drawing (the drawing helpers of SourceGrid), written for this project:
// only the border, alignment and header-background types the project uses. A header background
// fills a cell rectangle plainly or with a vertical gradient and draws its border lines.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevAge.Drawing
{
    public enum ContentAlignment { MiddleLeft, MiddleCenter }

    public enum BackgroundColorStyle { Solid, Linear }

    /// <summary>A one-pixel line of one colour.</summary>
    public class BorderLine
    {
        internal readonly Color Color;

        public BorderLine(Color color) => Color = color;
    }

    /// <summary>The horizontal line draws the top and bottom edges, the vertical one the sides.</summary>
    public class RectangleBorder
    {
        private readonly BorderLine horizontal, vertical;

        public RectangleBorder(BorderLine horizontal, BorderLine vertical)
        {
            this.horizontal = horizontal;
            this.vertical = vertical;
        }

        internal void Paint(Graphics g, Rectangle r)
        {
            int right = r.Right - 1, bottom = r.Bottom - 1;
            if (horizontal != null)
                using (var pen = new Pen(horizontal.Color))
                {
                    g.DrawLine(pen, r.Left, r.Top, right, r.Top);
                    g.DrawLine(pen, r.Left, bottom, right, bottom);
                }
            if (vertical != null)
                using (var pen = new Pen(vertical.Color))
                {
                    g.DrawLine(pen, r.Left, r.Top, r.Left, bottom);
                    g.DrawLine(pen, right, r.Top, right, bottom);
                }
        }
    }
}

namespace DevAge.Drawing.VisualElements
{
    /// <summary>The background of a header cell.</summary>
    public class ColumnHeader
    {
        public RectangleBorder Border { get; set; } = new RectangleBorder(
            new BorderLine(SystemColors.ControlDark), new BorderLine(SystemColors.ControlDark));
        public Color BackColor { get; set; } = SystemColors.Control;
        public BackgroundColorStyle BackgroundColorStyle { get; set; }

        internal void Paint(Graphics g, Rectangle r)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            Color c = BackColor;
            if (BackgroundColorStyle == BackgroundColorStyle.Linear)
            {
                Color light = Color.FromArgb((c.R + 255) / 2, (c.G + 255) / 2, (c.B + 255) / 2);
                using (var b = new LinearGradientBrush(r, light, c, LinearGradientMode.Vertical))
                    g.FillRectangle(b, r);
            }
            else
                using (var b = new SolidBrush(c))
                    g.FillRectangle(b, r);
            Border?.Paint(g, r);
        }
    }
}
