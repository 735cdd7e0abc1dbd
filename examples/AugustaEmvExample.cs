// The EMV and parse modules (Augusta_emv, Augusta_parse) hosted as the SDK hosts them, on the IDTechSDK stand-in's simulated reader:
// an EMV terminal setting written and read back, and a swipe the reader sends, parsed and printed through the
// registered callback.
using System;
using System.Text;
using IDTechSDK;

namespace Example
{
    static class AugustaEmvExample
    {
        public static void Run()
        {
            Profile.discoverDevice();
            // Output from the swipe at the end arrives through Print, not as a return value.
            IDT_Device.setCallback(Print);

            AugustaExample.Call("Augusta_emv.IDTech_emv", "emv_setTerminalData", Common.getByteArray("9F1C085445524D303030319F1A020840"));
            // The null slot receives the function's output, which Call hands back in args[0].
            object[] args = AugustaExample.Call("Augusta_emv.IDTech_emv", "emv_retrieveTerminalData", new object[] { null });
            Console.WriteLine("terminal data: " + Common.getHexStringFromBytes((byte[])args[0]));

            // Track 1 and track 2 of one test card, sent as the reader would send a swipe.
            AugustaReader.Swipe(Encoding.ASCII.GetBytes("%B4111111111111111^EXAMPLE/CARD^2512101000000000?;4111111111111111=25121010000000000?"));
        }

        static void Print(DeviceState state, byte[] data, IDTTransactionData card, object emvData, RETURN_CODE rt)
        {
            Console.WriteLine("callback " + state + " " + rt);
            if (card != null)
                Console.WriteLine("  " + card.Event + " track 1 (" + card.msr_track1Length + "): " + card.msr_track1 + "  track 2 (" + card.msr_track2Length + "): " + card.msr_track2);
        }
    }
}
