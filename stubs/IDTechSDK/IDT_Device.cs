// Stand-in for ID TECH's SDK (IDTechSDK): IDT_Device, the host's state of the open reader and sharedController.
// The Augusta modules are the plug-ins the SDK loads for this reader: a call on sharedController / SharedController
// reaches the module's static function of the same name (found by reflection among the loaded assemblies, in the
// namespaces Augusta_*, the KB reader's own Augusta_KB_* first); a function no loaded module has answers as the host
// does for an unknown call (RETURN_CODE.FAILED, nothing set). The callback members are in IDT_Device.Callback.cs.
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IDTechSDK
{
    public partial class IDT_Device
    {
        public static IDT_DEVICE_Types _deviceType = IDT_DEVICE_Types.IDT_DEVICE_NONE;
        public static DEVICE_INTERFACE_Types _connectionType = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN;
        public static DEVICE_PROTOCOL_Types _protocolType = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN;
        static int serialPort = 0;
        static int baudRate = 0;

        public static int _timeout = 0;
        public static int _ledStatus = 0;
        public static bool _allowFallback = false;
        public static bool _forceOnline = false;
        public static bool _bypassCompletion = false;
        public static bool _autoAuthenticate = false;
        public static byte[] _autoAuthenticateTags = null;
        public static byte[] _tagQueue = null;

        public static bool emvEvent = false;
        public static bool pinpadEvent = false;
        public static bool sigEvent = false;
        public static bool cardSwiped = false;
        public static bool fileTransfer = false;
        public static bool firmwareUpdate = false;
        public static bool bypassCheck = false;
        public static bool isMSREncryptionEnabled = false;
        public static bool isCheckDataKeyExist = false;
        public static bool needCheckDataKeyExist = false;
        public static bool softwareControlBeeper = false;
        public static bool softwareControlICCLED = false;
        public static bool softwareControlMSRLED = false;
        public static DateTime lastCancel = DateTime.MinValue;

        static readonly IDT_Device controller = new IDT_Device();

        public static IDT_Device sharedController
        {
            get { return controller; }
        }

        public static IDT_Device SharedController
        {
            get { return controller; }
        }

        public static IDT_DEVICE_Types getDeviceType()
        {
            return _deviceType;
        }

        public static DEVICE_INTERFACE_Types getConnectionType()
        {
            return _connectionType;
        }

        public static DEVICE_PROTOCOL_Types getProtocolType()
        {
            return _protocolType;
        }

        public static void setDeviceType(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, DEVICE_PROTOCOL_Types protocol)
        {
            _deviceType = type;
            _connectionType = connection;
            _protocolType = protocol;
        }

        public static int getSerialPort()
        {
            return serialPort;
        }

        // the reader goes on a serial port at a baud rate (the simulated reader is reached the same way)
        public static void useSerialPort(IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol, int port, int baud)
        {
            _deviceType = type;
            _protocolType = protocol;
            serialPort = port;
            baudRate = baud;
        }

        // back to no transaction, swipe or transfer in progress
        public static void resetSDKStatus()
        {
            emvEvent = false;
            pinpadEvent = false;
            sigEvent = false;
            cardSwiped = false;
            fileTransfer = false;
            firmwareUpdate = false;
            _tagQueue = null;
        }

        // "AB" -> "4142"
        public string asciiToHex(string text)
        {
            return Common.stringToHexString(text);
        }

        public RETURN_CODE config_getSerialNumber(ref string sNumber)
        {
            object[] args = { sNumber };
            RETURN_CODE rt = callModule("config_getSerialNumber", args);
            sNumber = (string)args[0];
            return rt;
        }

        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            object[] args = { msr, icc };
            RETURN_CODE rt = callModule("config_getEncryptionControl", args);
            msr = (bool)args[0];
            icc = (bool)args[1];
            return rt;
        }

        public RETURN_CODE device_getFirmwareVersion(ref string version)
        {
            object[] args = { version };
            RETURN_CODE rt = callModule("device_getFirmwareVersion", args);
            version = (string)args[0];
            return rt;
        }

        public RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            return callModule("device_controlLED_ICC", new object[] { controlMode, interval });
        }

        public RETURN_CODE device_controlBeep(int index, int frequency, int duration)
        {
            return callModule("device_controlBeep", new object[] { index, frequency, duration });
        }

        public RETURN_CODE device_getKeyStatus(ref byte[] status)
        {
            object[] args = { status };
            RETURN_CODE rt = callModule("device_getKeyStatus", args);
            status = (byte[])args[0];
            return rt;
        }

        public void device_listenForCardRemoval()
        {
            callModule("device_listenForCardRemoval", new object[0]);
        }

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            object[] args = { cmd, calcLRC, response };
            RETURN_CODE rt = callModule("device_sendDataCommand", args);
            response = (byte[])args[2];
            return rt;
        }

        public RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            object[] args = { status };
            RETURN_CODE rt = callModule("icc_getICCReaderStatus", args);
            status = (byte)args[0];
            return rt;
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return callModule("msr_cancelMSRSwipe", new object[0]);
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return callModule("emv_authenticateTransaction", new object[] { updatedTLV });
        }

        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv)
        {
            object[] args = { tags, tlv };
            RETURN_CODE rt = callModule("emv_retrieveTransactionResult", args);
            tlv = (IDTTransactionData)args[1];
            return rt;
        }

        public RETURN_CODE emv_cancelTransaction()
        {
            return callModule("emv_cancelTransaction", new object[0]);
        }

        // The host's part: calls the module function name with args (ref arguments are written back into args).
        static RETURN_CODE callModule(string name, object[] args)
        {
            MethodInfo function = findModuleFunction(name, args.Length);
            if (function == null)
                return RETURN_CODE.FAILED;
            object result;
            try
            {
                result = function.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            return result is RETURN_CODE ? (RETURN_CODE)result : RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        static MethodInfo findModuleFunction(string name, int parameterCount)
        {
            var modules = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => loadableTypes(a))
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("Augusta_"))
                .OrderBy(t => t.Namespace.StartsWith("Augusta_KB_") ? 0 : 1)
                .ThenBy(t => t.FullName, StringComparer.Ordinal);
            foreach (Type module in modules)
            {
                foreach (MethodInfo method in module.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (method.Name == name && method.GetParameters().Length == parameterCount)
                        return method;
                }
            }
            return null;
        }

        static Type[] loadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}

namespace IDTechSDK
{
    // what the reader reports on a UID set (no member is read by the modules)
    public class SpectrumInfo
    {
    }
}
