// Stand-in for ID TECH's SDK (IDTechSDK): IDT_Device's callback and event members and the host's handing on of the
// reader's data. Placeholder bodies; filled with issue 6.
namespace IDTechSDK
{
    public partial class IDT_Device
    {
        public static void sendCallback(DeviceState state, byte[] data, IDTTransactionData cardData = null, object emvData = null, RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS)
        {
        }

        public static void sendFileTransferCallback(IDT_DEVICE_Types type, byte[] progress, RETURN_CODE rt)
        {
        }

        public static void sendFirmwareUpdateCallback(IDT_DEVICE_Types type, byte[] progress, RETURN_CODE rt)
        {
        }

        public static void processReceivedData(IDT_DEVICE_Types type, byte[] data)
        {
        }

        public static bool IsEligible(byte[] data)
        {
            return false;
        }
    }

    public partial class IDTechComm
    {
        // EMV data the reader sent while the host listened for it
        public void parserEMVCallback(byte[] data)
        {
        }
    }
}
