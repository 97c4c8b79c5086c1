using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OBDAFEN.FloatControl
{
    /// <summary>
    /// Rules for docking a floating control back onto its host.
    /// </summary>
    public interface IFloaty
    {
        /// <summary>True: a drop anywhere inside the target docks; false: only on its border band.</summary>
        bool DockOnInside { get; set; }
        /// <summary>True: only the host is a target; false: the host's top-level form is.</summary>
        bool DockOnHostOnly { get; set; }
    }

    /// <summary>
    /// Lets controls of a host be dragged out into a floating tool window and dropped back.
    /// </summary>
    public class DockExtender
    {
        readonly Control _host;
        readonly List<Floaty> _floaties = new List<Floaty>();

        public DockExtender(Control host)
        {
            if (host == null) throw new ArgumentNullException("host");
            _host = host;
            _host.Disposed += (s, e) => { foreach (Floaty f in _floaties) f.DisposeWindow(); };
        }

        /// <summary>
        /// Dragging <paramref name="handle"/> out of the host floats <paramref name="container"/>;
        /// <paramref name="splitter"/> (may be null) is hidden while it floats.
        /// </summary>
        public IFloaty Attach(Control container, Control handle, Control splitter)
        {
            if (container == null) throw new ArgumentNullException("container");
            Floaty f = new Floaty(_host, container, handle ?? container, splitter);
            _floaties.Add(f);
            return f;
        }

        /// <summary>
        /// One attached control: its drag state, its docked place and its floating window.
        /// </summary>
        sealed class Floaty : IFloaty
        {
            const int Band = 20;    // width of the host's border band, in pixels
            readonly Control _host, _container, _handle, _splitter;
            Form _window;
            bool _dragging, _moved;
            Point _grab;            // where the handle was pressed, handle coordinates
            Control _oldParent;
            Rectangle _oldBounds;
            DockStyle _oldDock;
            int _oldIndex;

            public bool DockOnInside { get; set; }
            public bool DockOnHostOnly { get; set; } = true;

            bool IsFloating { get { return _window != null && _container.Parent == _window; } }

            public Floaty(Control host, Control container, Control handle, Control splitter)
            {
                _host = host;
                _container = container;
                _handle = handle;
                _splitter = splitter;
                _handle.MouseDown += Handle_MouseDown;
                _handle.MouseMove += Handle_MouseMove;
                _handle.MouseUp += Handle_MouseUp;
            }

            void Handle_MouseDown(object sender, MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left) return;
                _dragging = true;
                _moved = false;
                _grab = e.Location;
            }

            void Handle_MouseMove(object sender, MouseEventArgs e)
            {
                if (!_dragging || e.Button != MouseButtons.Left) return;
                Point p = _handle.PointToScreen(e.Location);
                if (IsFloating)
                {
                    _window.Location = new Point(_window.Left + e.X - _grab.X, _window.Top + e.Y - _grab.Y);
                    _moved = true;
                }
                else if (!HostRectangle().Contains(p))
                {
                    Float(p);
                    _moved = true;
                }
            }

            void Handle_MouseUp(object sender, MouseEventArgs e)
            {
                bool dragged = _dragging && _moved;
                _dragging = false;
                if (dragged && IsFloating && IsDropTarget(_handle.PointToScreen(e.Location)))
                    Dock();
            }

            Rectangle HostRectangle()
            {
                return _host.RectangleToScreen(_host.ClientRectangle);
            }

            /// <summary>Applies DockOnHostOnly and DockOnInside to a screen point.</summary>
            bool IsDropTarget(Point p)
            {
                Rectangle r = HostRectangle();
                Form top = _host.FindForm();
                if (!DockOnHostOnly && top != null && top != _window)
                    r = top.RectangleToScreen(top.ClientRectangle);
                if (!r.Contains(p)) return false;
                if (DockOnInside) return true;
                r.Inflate(-Band, -Band);
                return !r.Contains(p);
            }

            /// <summary>Takes the container out of its parent into the floating window at <paramref name="p"/>.</summary>
            void Float(Point p)
            {
                _oldParent = _container.Parent;
                if (_oldParent == null) return;
                Point grab = _container.PointToClient(_handle.PointToScreen(_grab));
                _oldBounds = _container.Bounds;
                _oldDock = _container.Dock;
                _oldIndex = _oldParent.Controls.GetChildIndex(_container);
                if (_splitter != null) _splitter.Visible = false;

                Form w = Window();
                Size size = _container.Size;
                _oldParent.Controls.Remove(_container);
                w.Text = _container.Text;
                w.ClientSize = size;
                _container.Dock = DockStyle.Fill;
                w.Controls.Add(_container);
                w.Location = new Point(p.X - grab.X, p.Y - grab.Y - SystemInformation.ToolWindowCaptionHeight);
                if (!w.Visible)
                {
                    Form owner = _host.FindForm();
                    if (owner != null && owner != w) w.Owner = owner;
                    w.Show();
                }
            }

            /// <summary>Puts the container back in its old place and hides the floating window.</summary>
            void Dock()
            {
                if (!IsFloating) return;
                _window.Controls.Remove(_container);
                _container.Dock = DockStyle.None;
                _oldParent.Controls.Add(_container);
                _oldParent.Controls.SetChildIndex(_container, _oldIndex);
                // Undocking may restore the old bounds without moving the native window (Mono),
                // so move it through another rectangle to make the old bounds take.
                _container.Bounds = new Rectangle(_oldBounds.X + 1, _oldBounds.Y + 1, _oldBounds.Width, _oldBounds.Height);
                _container.Bounds = _oldBounds;
                _container.Dock = _oldDock;
                if (_splitter != null) _splitter.Visible = true;
                _window.Hide();
            }

            Form Window()
            {
                if (_window != null && !_window.IsDisposed) return _window;
                _window = new Form
                {
                    FormBorderStyle = FormBorderStyle.SizableToolWindow,
                    ShowInTaskbar = false,
                    StartPosition = FormStartPosition.Manual
                };
                _window.FormClosing += Window_FormClosing;
                return _window;
            }

            /// <summary>Any close docks the container back; a user's close only hides the window.</summary>
            void Window_FormClosing(object sender, FormClosingEventArgs e)
            {
                Dock();
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    _window.Hide();
                }
            }

            public void DisposeWindow()
            {
                if (_window == null) return;
                _window.FormClosing -= Window_FormClosing;
                _window.Dispose();
                _window = null;
            }
        }
    }
}
