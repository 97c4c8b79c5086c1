/*
 * Strips one table string from a reply, keeps the reply as primary text when it starts with 'E' or
 * 'O', and otherwise stores it as secondary text and returns a fixed table string instead.
 */
using System;

namespace OBDAFEN.KeyencePlc
{
    internal class ResponseNormalizer
    {
        public string Normalize(string reply)
        {
            // Cleared on every call so that a previous reply's secondary text does not outlast a
            // reply that starts with 'E' or 'O'.
            this.SetSecondaryText("");
            reply = reply.Replace(LocalizedStrings.StringTable.Get(314), "");
            // The length check lets an empty reply fall through to the else branch instead of
            // indexing past its end.
            if (reply.Length > 0 && (reply[0] == 'E' || reply[0] == 'O'))
            {
                this.SetPrimaryText(reply);
            }
            else
            {
                this.SetSecondaryText(reply);
                this.SetPrimaryText(LocalizedStrings.StringTable.Get(204));
            }
            return this.GetPrimaryText();
        }

        public bool AreEquivalent(string command, string reply)
        {
            return false;
        }

        private string GetPrimaryText()
        {
            return this.primaryText;
        }

        private void SetPrimaryText(string text)
        {
            this.primaryText = text;
        }

        public string GetSecondaryText()
        {
            return this.secondaryText;
        }

        private void SetSecondaryText(string text)
        {
            this.secondaryText = text;
        }

        private string primaryText;

        private string secondaryText;
    }
}
