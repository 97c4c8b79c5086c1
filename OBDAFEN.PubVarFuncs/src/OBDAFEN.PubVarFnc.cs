using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace OBDAFEN.PubVarFuncs
{
    /// <summary>
    /// Values are implicitly 0, 1, 2 and the default is Left, so member order matters.
    /// </summary>
    public enum TextAlign { Left, Center, Right }

    /// <summary>
    /// Raised when a control's line to its device is made or broken.
    /// </summary>
    public class vmTcpIpNotifyEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Helpers shared by the OBDAFEN controls.
    /// </summary>
    public static class vmPubVarFuncs
    {
        /// <summary>
        /// True while the control sits on a design surface.
        /// </summary>
        public static bool IsDesignerHosted(Control ctrl)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return true;
            for (Control c = ctrl; c != null; c = c.Parent)
                if (c.Site != null && c.Site.DesignMode) return true;
            return false;
        }

        /// <summary>
        /// Each character's code in hex: two digits, four above FF; spaced puts a space between them.
        /// </summary>
        public static string StringToHexString(string s, bool spaced)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (spaced && sb.Length > 0) sb.Append(' ');
                sb.Append(((int)c).ToString(c > 0xFF ? "X4" : "X2"));
            }
            return sb.ToString();
        }

        public static string StringValuesToHexString(string s)
        {
            return StringToHexString(s, true);
        }

        /// <summary>
        /// The inverse of StringValuesToHexString; text that is not such hex comes back unchanged.
        /// </summary>
        public static string HexStringValuesToString(string s)
        {
            var sb = new StringBuilder();
            foreach (string tok in s.Split(' '))
            {
                int code;
                if ((tok.Length != 2 && tok.Length != 4) ||
                    !int.TryParse(tok, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                    return s;
                sb.Append((char)code);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Asks the licence dongle: -1 when none answers, 0 when one does. days is left as it is.
        /// </summary>
        public static int IsLegalSoftware(ref int days)
        {
            return UsbDongle.Dongle.Open() ? 0 : -1;
        }

        public static void CloseUsbDog()
        {
            UsbDongle.Dongle.Close();
        }
    }
}
