/*
 * Builds text commands that read or write typed values at a device address, sends them through a
 * client, and hands back the reply after normalizing it; the file also defines a registration
 * attribute that records a toolbox control in a registry key. Every UpperLink operation follows
 * one path: build the command, append entry 186, pass it to ExecuteChecked, then to
 * Normalizer.Normalize. Reads then call Normalizer.GetSecondaryText for the space-separated data
 * of the same reply and parse it into a typed array only when the normalized reply equals entry
 * 204. Writes of one value use entry 152 with the value inline; writes of several use entry 168
 * plus a count. Reads likewise use entry 252 for one value and entry 192 plus a count for several.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;


namespace OBDAFEN.KeyencePlc
{
    /// <summary>
    /// Registration attribute allowed once per class and inherited by subclasses. Register writes a
    /// key named after the component's assembly, holding the display name, the code base and an
    /// optional WPF value; Unregister deletes that same key.
    /// </summary>
    [ System.Runtime.InteropServices.ComVisible(false)]
    [System.AttributeUsage(System.AttributeTargets.Class,
                AllowMultiple = false, Inherited = true)]
    public sealed class ProvideToolboxControlAttribute :
            Microsoft.VisualStudio.Shell.RegistrationAttribute
    {
        /// <summary>
        /// Stored as the key's default value when Register runs.
        /// </summary>
        private readonly string _Name;
        /// <summary>
        /// When true, Register writes one extra value to the key.
        /// </summary>
        private readonly bool _AreWPFControls;

        public ProvideToolboxControlAttribute(string name,
                bool areWPFControls)
        {
            // Rejecting a null name here means Register never writes a null default value.
            if (name == null) {
                throw new ArgumentNullException(LocalizedStrings.StringTable.Get(0));
            }

            _Name = name;
            _AreWPFControls = areWPFControls;
        }

        /// <summary>
        /// The key name comes from format entry 30 filled with entry 48 and the assembly full name.
        /// The using block disposes the key after all values are set. A null context throws here,
        /// while Unregister ignores it.
        /// </summary>
        public override void Register(RegistrationContext context)
        {
            if (context == null) {
                throw new ArgumentNullException(LocalizedStrings.StringTable.Get(12));
            }
            using (Microsoft.VisualStudio.Shell.RegistrationAttribute.Key key = context.CreateKey(
                string.Format(
                    System.Globalization.CultureInfo.InvariantCulture, LocalizedStrings.StringTable.Get(30),
                    LocalizedStrings.StringTable.Get(48),
                    context.ComponentType.Assembly.FullName)))
            {
                // An empty value name sets the key's default value.
                key.SetValue(string.Empty, _Name);
                key.SetValue(LocalizedStrings.StringTable.Get(100), context.CodeBase);
                if (_AreWPFControls) {
                    key.SetValue(LocalizedStrings.StringTable.Get(120), LocalizedStrings.StringTable.Get(146));
                }
            }
        }

        /// <summary>
        /// Builds the key name exactly as Register does, so the two formats must change together or
        /// the key will not be removed. A null context does nothing.
        /// </summary>
        public override void Unregister(RegistrationContext context)
        {
            if (context != null) {
                context.RemoveKey(string.Format(
                    System.Globalization.CultureInfo.InvariantCulture, LocalizedStrings.StringTable.Get(30),
                    LocalizedStrings.StringTable.Get(48),
                    context.ComponentType.Assembly.FullName));
            }
        }
    }

    /// <summary>
    /// Every operation returns the normalized reply text, and reads also return their values
    /// through an out parameter. A write whose objvals is null or not the expected array type
    /// returns "" without sending anything.
    /// </summary>
    public class UpperLink
    {
        /// <summary>
        /// All commands go through its SendCommand, and ExecuteChecked writes its ErrMsg.
        /// </summary>
        vmKeyenceClient Client;
        /// <summary>
        /// One instance is kept for the life of this object. Reads depend on state it holds from
        /// the most recent Normalize call.
        /// </summary>
        ResponseNormalizer Normalizer { get; set; }


        public UpperLink(vmKeyenceClient client)
        {
            Client = client;
            this.Normalizer = new ResponseNormalizer();
        }

        /// <summary>
        /// Three values at address 100 build entry 168, the type, "100", entry 162, "3", then entry
        /// 162 and either entry 146 or entry 180 for each value, and finally entry 186.
        /// </summary>
        internal string WriteBoolean(string type, int addr, object objvals)
        {
            bool[] boolvals = objvals as bool[];
            if (boolvals == null) {
                return "";
            }
            string cmd;
            if (boolvals.Length == 1) {
                // The single value is written as the same table entry the multi-value form
                // writes for each value. An empty array falls into the multi-value form with
                // count 0.
                cmd = LocalizedStrings.StringTable.Get(152) + type + addr + LocalizedStrings.StringTable.Get(162) + (boolvals[0] ? LocalizedStrings.StringTable.Get(146) : LocalizedStrings.StringTable.Get(180));
            } else {
                cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(162) + boolvals.Length;
                foreach (bool b in boolvals) {
                    cmd += LocalizedStrings.StringTable.Get(162) + (b ? LocalizedStrings.StringTable.Get(146) : LocalizedStrings.StringTable.Get(180));
                }
            }
            // Entry 186 is appended last to every command built in this class.
            cmd += LocalizedStrings.StringTable.Get(186);

            string resp = ExecuteChecked(cmd);
            return Normalizer.Normalize(resp);
        }

        /// <summary>
        /// A size of 1 uses the single form with no count. Any other size, including 0, uses the
        /// counted form.
        /// </summary>
        internal string ReadBoolean(string type, int addr, int size, out object objvals)
        {
            string cmd;
            if (size == 1) {
                cmd = LocalizedStrings.StringTable.Get(252) + type + addr;
            } else {
                cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(162) + size;
            }
            cmd += LocalizedStrings.StringTable.Get(186);
            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);
            // GetSecondaryText takes no argument, so it relies on state Normalizer keeps from the
            // reply; it is read right after Normalize of that same reply.
            string data = Normalizer.GetSecondaryText();

            // The array length follows the requested size, not the number of tokens in the reply.
            bool[] rv = new bool[size];
            if (data.Length > 0) {
                string[] vals = data.Split(' ');
                for (int i = 0; i < vals.Length; i++) {
                    // A value is true only when the reply equals entry 204 and its token equals
                    // entry 146, the same entry the writes send for true.
                    rv[i] = resp == LocalizedStrings.StringTable.Get(204) ? vals[i] == LocalizedStrings.StringTable.Get(146) : false;
                }
            }
            objvals = rv;
            return resp;

        }




        /// <summary>
        /// Has the same shape as WriteBoolean, but entry 212 separates the address from the data.
        /// For example, {5, 7} at address 10 builds entry 168, the type, "10", entry 212, "2", then
        /// entry 162 + "5", entry 162 + "7", and entry 186.
        /// </summary>
        public string WriteUInt16(string type, int addr, object objvals)
        {
            ushort[] vals = objvals as ushort[];
            if (vals == null) {
                return "";
            }

            string cmd;
            if (vals.Length == 1) {
                cmd = LocalizedStrings.StringTable.Get(152) + type + addr + LocalizedStrings.StringTable.Get(212) + vals[0];
            } else {
                cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(212) + vals.Length;
                foreach (ushort v in vals)
                    cmd += LocalizedStrings.StringTable.Get(162) + v;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string resp = ExecuteChecked(cmd);
            return Normalizer.Normalize(resp);
        }

        /// <summary>
        /// Matches WriteUInt16 but uses entry 222. Values are written in their decimal text form,
        /// so a negative value keeps its minus sign.
        /// </summary>
        public string WriteInt16(string type, int addr, object objvals)
        {
            short[] vals = objvals as short[];
            if (vals == null) {
                return "";
            }

            string cmd;
            if (vals.Length == 1) {
                cmd = LocalizedStrings.StringTable.Get(152) + type + addr + LocalizedStrings.StringTable.Get(222) + vals[0];
            } else {
                cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(222) + vals.Length;
                foreach (short v in vals)
                    cmd += LocalizedStrings.StringTable.Get(162) + v;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string resp = ExecuteChecked(cmd);
            return Normalizer.Normalize(resp);
        }

        /// <summary>
        /// Uses entry 232, which WriteFloat and WriteDouble also use to send their raw bit
        /// patterns.
        /// </summary>
        internal string WriteUInt32(string type, int addr, object objvals)
        {
            uint[] vals = objvals as uint[];
            if (vals == null) {
                return "";
            }

            string cmd;
            if (vals.Length == 1) {
                cmd = LocalizedStrings.StringTable.Get(152) + type + addr + LocalizedStrings.StringTable.Get(232) + vals[0];
            } else {
                cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(232) + vals.Length;
                foreach (uint v in vals)
                    cmd += LocalizedStrings.StringTable.Get(162) + v;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string resp = ExecuteChecked(cmd);
            return Normalizer.Normalize(resp);
        }

        /// <summary>
        /// Matches the other integer writes but uses entry 242.
        /// </summary>
        public string WriteInt32(string type, int addr, object objvals)
        {
            int[] vals = objvals as int[];
            if (vals == null) {
                return "";
            }

            string cmd;
            if (vals.Length == 1) {
                cmd = LocalizedStrings.StringTable.Get(152) + type + addr + LocalizedStrings.StringTable.Get(242) + vals[0];
            } else {
                cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(242) + vals.Length;
                foreach (int v in vals)
                    cmd += LocalizedStrings.StringTable.Get(162) + v;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string resp = ExecuteChecked(cmd);
            return Normalizer.Normalize(resp);
        }

        /// <summary>
        /// Each float is sent as the decimal of its 32-bit IEEE pattern rather than as float text,
        /// so 1.0f, whose bytes are 00 00 80 3F, goes out as 1065353216.
        /// </summary>
        public string WriteFloat(string type, int addr, object objvals)
        {
            float[] fvals = objvals as float[];
            if (fvals == null) {
                return "";
            }

            uint[] vals = new uint[fvals.Length];
            for (int i = 0; i < fvals.Length; i++) {
                byte[] bs = BitConverter.GetBytes(fvals[i]);
                // Rebuilds the word from BitConverter's bytes with the first byte lowest, which
                // gives the same value BitConverter.ToUInt32 would return on a little-endian host.
                vals[i] = (uint)(bs[0] + (bs[1] << 8) + (bs[2] << 16) + (bs[3] << 24));
            }

            string cmd;
            if (fvals.Length == 1) {
                cmd = LocalizedStrings.StringTable.Get(152) + type + addr + LocalizedStrings.StringTable.Get(232) + vals[0];
            } else {
                cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(232) + fvals.Length;
                foreach (uint v in vals)
                    cmd += LocalizedStrings.StringTable.Get(162) + v;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string resp = ExecuteChecked(cmd);
            return Normalizer.Normalize(resp);
        }

        /// <summary>
        /// Each double is split into two 32-bit words, bytes 0-3 first and bytes 4-7 second. The
        /// counted form is always used, even for one double, because that double already needs two
        /// words.
        /// </summary>
        public string WriteDouble(string type, int addr, object objvals)
        {
            double[] dvals = objvals as double[];
            if (dvals == null) {
                return "";
            }

            // The word array is twice the input length, and ui advances by two for each double.
            uint[] uvals = new uint[dvals.Length * 2];
            for (int di = 0, ui = 0; di < dvals.Length; di++) {
                byte[] bs = BitConverter.GetBytes(dvals[di]);
                uvals[ui++] = (uint)(bs[0] + (bs[1] << 8) + (bs[2] << 16) + (bs[3] << 24));
                uvals[ui++] = (uint)(bs[4] + (bs[5] << 8) + (bs[6] << 16) + (bs[7] << 24));
            }

            {
                string cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(232) + uvals.Length;
                foreach (uint v in uvals)
                    cmd += LocalizedStrings.StringTable.Get(162) + v;
                cmd += LocalizedStrings.StringTable.Get(186);

                string resp = ExecuteChecked(cmd);
                return Normalizer.Normalize(resp);
            }
        }

        /// <summary>
        /// Encodes the text as ASCII or as UTF-16 little-endian, pads it, and packs each byte pair
        /// into a 16-bit word with the first byte high. The words are sent with entry 212, as
        /// WriteUInt16 sends them.
        /// </summary>
        public string WriteString(string type, int addr, object objvals, int size, bool isascii)
        {
            string vals = objvals as string;
            if (vals == null) {
                return "";
            }
            byte[] bytes;
            if (isascii)
                bytes = System.Text.Encoding.ASCII.GetBytes(vals);
            else
                bytes = System.Text.Encoding.Unicode.GetBytes(vals);

            var bl = System.Linq.Enumerable.ToList(bytes);
            // One zero terminator byte is added only while the byte count is below size - 1, so
            // text that already fills the size gets none.
            if (bl.Count < size - 1)
                bl.Add(0);
            // An odd count is padded with a zero byte so the last word has both halves.
            if (bl.Count % 2 == 1)
                bl.Add(0);
            string valstr = "";
            int lsb;
            // "AB" in ASCII with size 10 gives bytes 41 42, then 00 for the terminator and 00 for
            // even length, which produces words 16706 and 0.
            for (int i = 0, msb = 0; i < bl.Count; i += 2) {
                msb = bl[i];
                lsb = bl[i + 1];
                valstr += LocalizedStrings.StringTable.Get(162) + ((msb << 8) | lsb);
            }
            // Removes the first character of the joined text, where the loop put a separator ahead
            // of the first word.
            valstr = valstr.Length == 0 ? "" : valstr.Substring(1);

            string cmd;
            // Exactly two bytes take the single form. Zero bytes, an empty string with size of 1
            // or less, fall into the counted form with count 0.
            if (bl.Count == 2) {
                cmd = LocalizedStrings.StringTable.Get(152) + type + addr + LocalizedStrings.StringTable.Get(212) + valstr;
            } else {
                // The count is the number of words, the byte count halved. Entry 162 is added back
                // before the words because valstr had its leading separator removed.
                cmd = LocalizedStrings.StringTable.Get(168) + type + addr + LocalizedStrings.StringTable.Get(212) + (bl.Count >> 1) + LocalizedStrings.StringTable.Get(162) + valstr;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string resp = ExecuteChecked(cmd);
            return Normalizer.Normalize(resp);
        }

        /// <summary>
        /// The single form adds entry 262 instead of a count. Each token is parsed with
        /// Convert.ToUInt16, which throws on non-numeric or out-of-range text.
        /// </summary>
        public string ReadUInt16(string type, int addr, int size, out object objvals)
        {
            string cmd;
            if (size == 1) {
                cmd = LocalizedStrings.StringTable.Get(252) + type + addr + LocalizedStrings.StringTable.Get(262);
            } else {
                cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(212) + size;
            }
            cmd += LocalizedStrings.StringTable.Get(186);
            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);
            string data = Normalizer.GetSecondaryText();

            ushort[] rv = new ushort[size];
            if (data.Length > 0) {
                string[] vals = data.Split(' ');
                for (int i = 0; i < vals.Length; i++) {
                    // The condition is checked before parsing, so a reply other than entry 204
                    // leaves every slot at zero without parsing its token.
                    rv[i] = resp == LocalizedStrings.StringTable.Get(204) ? Convert.ToUInt16(vals[i]) : (ushort)0;
                }
            }
            objvals = rv;
            return resp;
        }

        /// <summary>
        /// Matches ReadUInt16 but uses entry 270 for one value and entry 222 for several.
        /// </summary>
        public string ReadInt16(string type, int addr, int size, out object objvals)
        {
            string cmd;
            if (size == 1) {
                cmd = LocalizedStrings.StringTable.Get(252) + type + addr + LocalizedStrings.StringTable.Get(270);
            } else {
                cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(222) + size;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);

            string data = Normalizer.GetSecondaryText();
            short[] rv = new short[size];
            if (data.Length > 0) {
                string[] vals = data.Split(' ');
                for (int i = 0; i < vals.Length; i++) {
                    rv[i] = resp == LocalizedStrings.StringTable.Get(204) ? Convert.ToInt16(vals[i]) : (short)0;
                }
            }
            objvals = rv;
            return resp;
        }

        /// <summary>
        /// Uses entry 278 or entry 232, the same command text ReadFloat builds. Only the parsing
        /// differs.
        /// </summary>
        public string ReadUInt32(string type, int addr, int size, out object objvals)
        {
            string cmd;
            if (size == 1) {
                cmd = LocalizedStrings.StringTable.Get(252) + type + addr + LocalizedStrings.StringTable.Get(278);
            } else {
                cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(232) + size;
            }
            cmd += LocalizedStrings.StringTable.Get(186);
            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);
            string data = Normalizer.GetSecondaryText();
            uint[] rv = new uint[size];
            if (data.Length > 0) {
                string[] vals = data.Split(' ');
                for (int i = 0; i < vals.Length; i++) {
                    rv[i] = resp == LocalizedStrings.StringTable.Get(204) ? Convert.ToUInt32(vals[i]) : 0;
                }
            }
            objvals = rv;
            return resp;
        }

        /// <summary>
        /// Matches the other integer reads but uses entry 286 for one value and entry 242 for
        /// several.
        /// </summary>
        public string ReadInt32(string type, int addr, int size, out object objvals)
        {
            string cmd;
            if (size == 1) {
                cmd = LocalizedStrings.StringTable.Get(252) + type + addr + LocalizedStrings.StringTable.Get(286);
            } else {
                cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(242) + size;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);

            string data = Normalizer.GetSecondaryText();
            int[] rv = new int[size];
            if (data.Length > 0) {
                string[] vals = data.Split(' ');
                for (int i = 0; i < vals.Length; i++) {
                    rv[i] = resp == LocalizedStrings.StringTable.Get(204) ? Convert.ToInt32(vals[i]) : 0;
                }
            }
            objvals = rv;
            return resp;
        }

        /// <summary>
        /// Reverses WriteFloat: each token is parsed as uint and its bytes are reinterpreted, so
        /// 1065353216 becomes 1.0f. The loop stops at whichever is smaller, the token count or
        /// size, so extra tokens are ignored.
        /// </summary>
        public string ReadFloat(string type, int addr, int size, out object objvals)
        {
            string cmd;
            if (size == 1) {
                cmd = LocalizedStrings.StringTable.Get(252) + type + addr + LocalizedStrings.StringTable.Get(278);
            } else {
                cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(232) + size;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);

            string data = Normalizer.GetSecondaryText();
            float[] rv = new float[size];
            if (resp == LocalizedStrings.StringTable.Get(204) && data.Length > 0) {
                string[] vals = data.Split(' ');
                for (int i = 0; i < vals.Length && i < size; i++) {
                    uint uv = Convert.ToUInt32(vals[i]);
                    byte[] bs = BitConverter.GetBytes(uv);
                    rv[i] = BitConverter.ToSingle(bs, 0);
                }
            }
            objvals = rv;
            return resp;
        }


        /// <summary>
        /// Always uses the counted form, even when size is 1.
        /// </summary>
        public string ReadDouble(string type, int addr, int size, out object objvals)
        {
            // Asks for two 32-bit values per requested double; size 3 requests 6.
            string cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(232) + size * 2;
            cmd += LocalizedStrings.StringTable.Get(186);

            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);

            string data = Normalizer.GetSecondaryText();
            double[] rv = new double[size];
            if (resp == LocalizedStrings.StringTable.Get(204)) {
                if (data.Length > 0) {
                    string[] vals = data.Split(' ');
                    // For each double, the first word supplies bytes 0-3 and the second bytes 4-7,
                    // mirroring the order WriteDouble sends.
                    for (int i = 0, j = 0; i < size; i++) {
                        uint low = Convert.ToUInt32(vals[j++]);
                        uint high = Convert.ToUInt32(vals[j++]);
                        var buf = new System.Collections.Generic.List<byte>(BitConverter.GetBytes(low));
                        buf.AddRange(BitConverter.GetBytes(high));
                        rv[i] = BitConverter.ToDouble(buf.ToArray(), 0);
                    }
                }
            }
            objvals = rv;
            return resp;
        }

        public string ReadString(string type, int addr, int size, out object objvals, bool isascii)
        {
            string cmd;
            // Converts a size in bytes to a count of words, rounding up: size 5 asks for 3 words,
            // and sizes 1 and 2 ask for one word in the single form.
            int rn = (size + 1) / 2;
            if (rn == 1) {
                cmd = LocalizedStrings.StringTable.Get(252) + type + addr + LocalizedStrings.StringTable.Get(262);
            } else {
                cmd = LocalizedStrings.StringTable.Get(192) + type + addr + LocalizedStrings.StringTable.Get(212) + rn;
            }
            cmd += LocalizedStrings.StringTable.Get(186);

            string raw = ExecuteChecked(cmd);
            string resp = Normalizer.Normalize(raw);

            string data = Normalizer.GetSecondaryText();
            // Remains empty when the reply is not entry 204 or carries no data.
            string rv = "";
            if (resp == LocalizedStrings.StringTable.Get(204) && data.Length > 0) {
                string[] vals = data.Split(' ');
                var bl = new System.Collections.Generic.List<byte>(size);
                for (int i = 0; i < vals.Length; i++) {
                    ushort v = Convert.ToUInt16(vals[i]);
                    byte lo = (byte)(v & 0xff);
                    byte hi = (byte)((v >> 8) & 0xff);
                    // Unpacks high byte first, the order WriteString packs, and stops at the
                    // terminator, so it and everything after it are dropped: for ASCII the first
                    // zero byte in either half, for UTF-16 a zero word, as one character's bytes
                    // may be zero.
                    if (hi == 0 && (isascii || lo == 0)) {
                        break;
                    }
                    bl.Add(hi);
                    if (lo == 0 && isascii) {
                        break;
                    }
                    bl.Add(lo);
                }

                if (isascii)
                    rv = System.Text.Encoding.ASCII.GetString(bl.ToArray());
                else
                    rv = System.Text.Encoding.Unicode.GetString(bl.ToArray());
            }
            objvals = rv;
            return resp;
        }

        /// <summary>
        /// Sends the command text unchanged and returns the client's reply as is.
        /// </summary>
        protected string Execute(string cmd)
        {
            return Client.SendCommand(cmd);
        }

        /// <summary>
        /// Every command in this class passes through here. When Normalizer.AreEquivalent reports
        /// the command and reply as equivalent, Client.ErrMsg is set to entry 294 followed by the
        /// reply. The reply is returned in both cases, and ErrMsg is never cleared here.
        /// </summary>
        private string ExecuteChecked(string cmd)
        {
            string resp = Execute(cmd);
            if (Normalizer.AreEquivalent(cmd, resp))
                Client.ErrMsg = LocalizedStrings.StringTable.Get(294) + resp;
            return resp;
        }
    }
}
