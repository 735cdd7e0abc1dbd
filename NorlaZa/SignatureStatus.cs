/*
 * Signature progress values 0 to 2; the zero default is NotNeeded, with labels matching member
 * names.
 */
using System.ComponentModel;

namespace NorlaZa
{
    public enum SignatureStatus
    {
        [Description("NotNeeded")]
        NotNeeded = 0,
        [Description("Needed")]
        Needed,
        [Description("Captured")]
        Captured,

    }
}
