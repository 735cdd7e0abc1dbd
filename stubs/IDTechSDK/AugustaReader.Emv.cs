// Stand-in for ID TECH's SDK (IDTechSDK): the simulated Augusta KB's answers to the EMV commands (see the top of
// AugustaReader.cs for how commands arrive). Placeholder; filled with issue 6.
namespace IDTechSDK
{
    public static partial class AugustaReader
    {
        // the reply payload to cmd, or null when cmd is not an EMV command
        static byte[] answerEmv(byte[] cmd)
        {
            return null;
        }
    }
}
