/*
 * Opens a window holding one vmKeyenceClient control, loads the control's settings, sets it to
 * simulate when the command line asks, then runs the message loop until the window closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using OBDAFEN.KeyencePlc;

namespace Example
{
    /// <summary>
    /// A host form holding one vmKeyenceClient; --simulate runs it without a PLC.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var form = new Form { Text = "Keyence PLC client", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            var keyenceClient1 = new vmKeyenceClient { Name = "keyenceClient1" };
            form.Controls.Add(keyenceClient1);
            keyenceClient1.LoadSettings();
            // Contains compares whole arguments exactly and case-sensitively, so only "--simulate"
            // itself sets Simulate; "--Simulate" or "--simulate=1" leave it false.
            keyenceClient1.Simulate = args.Contains("--simulate");
            Application.Run(form);
        }
    }
}
