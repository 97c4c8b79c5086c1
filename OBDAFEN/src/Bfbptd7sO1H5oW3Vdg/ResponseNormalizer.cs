using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Bfbptd7sO1H5oW3Vdg
{
    internal class ResponseNormalizer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Normalize(string e)
        {
            // Cleared first so a reply kept as primary never leaves the previous call's secondary
            // text behind.
            this.SetSecondaryText("");
            // Stripped before the marker test, so that test sees the reply without this table
            // text.
            e = e.Replace(LocalizedStrings.StringTable.J7RufLj04B(314), "");
            // The length check lets an empty reply fall to the else branch instead of indexing;
            // only uppercase 'E' or 'O' count.
            if (e.Length > 0 && (e[0] == 'E' || e[0] == 'O'))
            {
                this.SetPrimaryText(e);
            }
            else
            {
                this.SetSecondaryText(e);
                // The reply itself stays readable through GetSecondaryText.
                this.SetPrimaryText(LocalizedStrings.StringTable.J7RufLj04B(204));
            }
            return this.GetPrimaryText();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AreEquivalent(string e, string o)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetPrimaryText()
        {
            return this.primaryText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetPrimaryText(string e)
        {
            this.primaryText = e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSecondaryText()
        {
            return this.secondaryText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSecondaryText(string e)
        {
            this.secondaryText = e;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string primaryText;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string secondaryText;
    }
}
