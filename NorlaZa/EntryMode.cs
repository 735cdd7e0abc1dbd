/*
 * Card entry modes numbered 0 to 6 in declared order, each carrying a display label readable
 * through DescriptionAttribute.
 */
using System.ComponentModel;

namespace NorlaZa
{
    public enum EntryMode
    {
        [Description("Keyed")]
        Keyed = 0,

        [Description("Swiped")]
        Swiped,

        [Description("Chip Read")]
        ChipRead,

        [Description("Contactless Chip")]
        ContactlessChip,

        [Description("Contactless MSR")]
        ContactlessMSR,

        /// <summary>
        /// Implicit numbering makes this 5 and FallbackKeyed 6.
        /// </summary>
        [Description("Fallback Swiped")]
        FallbackSwiped,

        [Description("Fallback Keyed")]
        FallbackKeyed,

    }
}
