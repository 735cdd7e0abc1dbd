/*
 * Option states where -1 marks NotSupported, so default(OptionState) is Disabled, value 0.
 */
namespace NorlaZa
{
    public enum OptionState
    {
        NotSupported = -1,
        Disabled,
        Enabled,
        AlwaysOn,
    }
}
