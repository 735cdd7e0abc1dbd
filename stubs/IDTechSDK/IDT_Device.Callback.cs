// Stand-in for ID TECH's SDK (IDTechSDK): IDT_Device's callback and the host's handing on of the reader's data.
// A caller registers its callback with setCallback; sendCallback hands it what the modules send (the card data of a
// swipe or transaction, notifications, events). Data the reader sends by itself reaches processReceivedData, which
// hands it to the parse module's processReceivedData (Augusta_parse.IDTech_parse), as the SDK host does.
namespace IDTechSDK
{
    public partial class IDT_Device
    {
        public delegate void Callback(DeviceState state, byte[] data, IDTTransactionData cardData, object emvData, RETURN_CODE rt);
        public delegate void ProgressCallback(IDT_DEVICE_Types type, byte[] progress, RETURN_CODE rt);

        static Callback callback;
        static ProgressCallback progressCallback;

        // the caller's callbacks (null: none)
        public static void setCallback(Callback onData, ProgressCallback onProgress = null)
        {
            callback = onData;
            progressCallback = onProgress;
        }

        public static void sendCallback(DeviceState state, byte[] data, IDTTransactionData cardData = null, object emvData = null, RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS)
        {
            Callback c = callback;
            if (c != null)
                c(state, data, cardData, emvData, rt);
        }

        public static void sendFileTransferCallback(IDT_DEVICE_Types type, byte[] progress, RETURN_CODE rt)
        {
            ProgressCallback c = progressCallback;
            if (c != null)
                c(type, progress, rt);
        }

        public static void sendFirmwareUpdateCallback(IDT_DEVICE_Types type, byte[] progress, RETURN_CODE rt)
        {
            sendFileTransferCallback(type, progress, rt);
        }

        // the reader's data, as type sent it, to the parse module
        public static void processReceivedData(IDT_DEVICE_Types type, byte[] data)
        {
            if (data != null)
                callModule("processReceivedData", new object[] { type, data });
        }

        // data long enough to hold card data
        public static bool IsEligible(byte[] data)
        {
            return data != null && data.Length > 10;
        }
    }

    public partial class IDTechComm
    {
        // an EMV callback frame (NGA: header, 0x61, sub-command, length, data): its data to the caller, the
        // sub-command as emvData
        public void parserEMVCallback(byte[] data)
        {
            IDT_Device.sendCallback(DeviceState.IDT_Device_DataReceived, Common.subBytes(data, 14, data[12] * 256 + data[13]), null, data[11], RETURN_CODE.RETURN_CODE_DO_SUCCESS);
        }
    }
}
