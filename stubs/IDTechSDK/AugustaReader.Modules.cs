// Stand-in for ID TECH's SDK (IDTechSDK): the simulated Augusta KB's answers to the configuration, MSR and ICC
// commands (see the top of AugustaReader.cs for how commands arrive). Placeholder; filled with issue 5.
namespace IDTechSDK
{
    public static partial class AugustaReader
    {
        // the reply payload to cmd, or null when cmd is not one of these
        static byte[] answerModules(byte[] cmd)
        {
            return null;
        }
    }
}
