using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The controls are driven from one thread at a time, as an application's UI thread would drive them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBDAFEN.Tests
{
    /// <summary>
    /// Hosts a control in a shown Form and pumps its messages, as an application's loop would.
    /// </summary>
    static class Ui
    {
        public static bool Pump(Func<bool> until, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (true)
            {
                Application.DoEvents();
                if (until()) return true;
                if (DateTime.Now > end) return false;
                Thread.Sleep(10);
            }
        }

        public static void Pump(int ms)
        {
            Pump(() => false, ms);
        }

        public static Form Host(Control c)
        {
            var f = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(320, 460) };
            f.Controls.Add(c);
            f.Show();
            Pump(200);
            return f;
        }

        public static T Get<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }
    }
}
