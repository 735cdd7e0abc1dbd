/*
 * Receipt progress values 0 to 2, with display labels matching the member names.
 */
using System.ComponentModel;

namespace NorlaZa
{
    public enum ReceiptStatus
    {
        [Description("NotNeeded")]
        NotNeeded = 0,
        [Description("Needed")]
        Needed,
        [Description("Printed")]
        Printed,

    }
}
