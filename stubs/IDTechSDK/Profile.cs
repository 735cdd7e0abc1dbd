// Stand-in for ID TECH's SDK (IDTechSDK): Profile, the host's list of readers: discovering and closing them and the
// comm object of the open one. The one reader it can find is the simulated Augusta (AugustaReader).
namespace IDTechSDK
{
    public static partial class Profile
    {
        static IDTechComm comm = new IDTechComm();
        internal static bool listening = true;

        // looks for readers on the USB bus: opens the Augusta when it is plugged in
        public static bool discoverDevice()
        {
            if (!AugustaReader.IsPlugged)
                return false;
            AugustaReader.Open();
            IDT_Device.needCheckDataKeyExist = true;  // the first transaction checks the reader's data key
            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDTECH_DEVICE_AUGUSTA_KB, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA);
            return true;
        }

        public static IDTechComm getComm(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection)
        {
            return comm;
        }

        public static void closeDevice(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection)
        {
            AugustaReader.Close();
        }

        public static void closeAllDevices()
        {
            AugustaReader.Close();
        }

        public static void pauseListen()
        {
            listening = false;
        }

        public static void resumeListen()
        {
            listening = true;
            AugustaReader.SendHeld();
        }
    }
}
