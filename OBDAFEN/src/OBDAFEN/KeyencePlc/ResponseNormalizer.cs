using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace OBDAFEN.KeyencePlc
{
    internal class ResponseNormalizer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Normalize(string reply)
        {
            // Cleared first so a reply kept as primary never leaves the previous call's secondary
            // text behind.
            this.SetSecondaryText("");
            // Stripped before the marker test, so that test sees the reply without this table
            // text.
            reply = reply.Replace(LocalizedStrings.StringTable.Get(314), "");
            // The length check lets an empty reply fall to the else branch instead of indexing;
            // only uppercase 'E' or 'O' count.
            if (reply.Length > 0 && (reply[0] == 'E' || reply[0] == 'O'))
            {
                this.SetPrimaryText(reply);
            }
            else
            {
                this.SetSecondaryText(reply);
                // The reply itself stays readable through GetSecondaryText.
                this.SetPrimaryText(LocalizedStrings.StringTable.Get(204));
            }
            return this.GetPrimaryText();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AreEquivalent(string command, string reply)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetPrimaryText()
        {
            return this.primaryText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetPrimaryText(string text)
        {
            this.primaryText = text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSecondaryText()
        {
            return this.secondaryText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSecondaryText(string text)
        {
            this.secondaryText = text;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string primaryText;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string secondaryText;
    }
}
