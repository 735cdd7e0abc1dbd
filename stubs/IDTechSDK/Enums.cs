// Stand-in for ID TECH's SDK (IDTechSDK): the enums the Augusta modules name, with the members they use.
// Written from the modules' calls; the values are this stand-in's own (success codes share 0).
namespace IDTechSDK
{
    public enum RETURN_CODE
    {
        SUCCESS = 0x0000,
        RETURN_CODE_DO_SUCCESS = 0x0000,
        MP_SUCCESS = 0x0000,
        COMMAND_SUCCESS_ON_DEVICE = 0x0001,
        COMMAND_SUCCESS_ON_DEVICE_DONE = 0x0002,
        RETURN_CODE_DEVICE_INIT_SUCCESS = 0x0003,
        FAILED = 0xFF00,
        RETURN_CODE_DO_FAIL = 0xFF01,
        RETURN_CODE_FAIL_BAD_INPUT = 0xFF02,
        RETURN_CODE_FAIL_DEAD = 0xFF03,
        RETURN_CODE_DLL_INVALID_INPUT = 0xFF04,
        RETURN_CODE_DLL_PARAMETER_ERR = 0xFF05,
        RETURN_CODE_DEVICE_COMM_ERROR = 0xFF06,
        DEVICE_NOT_OPEN_ERROR = 0xFF07,
        DEVICE_RESPONSE_NULL = 0xFF08,
        DEVICE_ERROR_TIMEOUT = 0xFF09,
        DEVICE_UNKOWN_FAILURE = 0xFF0A,
        DEVICE_NOT_ENABLE_PASSTHROUGH = 0xFF0B,
        DEVICE_IN_BOOTLOADER = 0xFF0C,
        DEVICE_IN_UPDATE_MODE_ERROR = 0xFF0D,
        BYTE_ARRAY_EMPTY = 0xFF0E,
        INVALID_DATA = 0xFF0F,
        INVALID_OPTION = 0xFF10,
        LENGTH_ERROR = 0xFF11,
        LIB_PARAM_INVALID = 0xFF12,
        PARSING_RESPONSE_ERROR = 0xFF13,
        NO_TRANSACTION_FOUND = 0xFF14,
        FILE_TOO_BIG = 0xFF15,
        INVALID_BIN_FILE = 0xFF16,
        FIRMWARE_BLOCK_COUNT_ERROR = 0xFF17,
        FIRMWARE_CHECK_FAILED = 0xFF18,
        FIRMWARE_CLOSING = 0xFF19,
        FIRMWARE_LOADING = 0xFF1A,
        FIRMWARE_UPDATE_LOADING = 0xFF1B,
        MAJOR_FIRMWAVE_VERSION_ERROR = 0xFF1C,
        CC_GET_FIRMWARE_VERSION_FAIL = 0xFF1D,
        CC_GET_SERIAL_NUMBER_FAIL = 0xFF1E,
        SRED_DEVICE_FAIL_SYNC_TIME = 0xFF1F,
        EMV_CONTACT_ERROR = 0xFF20,
        MP_ERROR_GENERAL = 0xFF21,
        MP_ERROR_INVALID_COMMAND_BYTE = 0xFF22,
        MP_ERROR_INVALID_INPUT_PARAMETER = 0xFF23,
        MP_ERROR_INVALID_OPERATION = 0xFF24
    }

    public enum IDT_DEVICE_Types
    {
        IDT_DEVICE_NONE = 0,
        IDTECH_DEVICE_AUGUSTA_KB,
        IDT_DEVICE_AUGUSTA,
        Augusta,
        Unimag_Pro_II,
        CARDSCAN_US,
        VP3000,
        IDT_DEVICE_BBPOS_ORIGA,
        IDT_DEVICE_BBPOS_VP3300,
        IDT_DEVICE_BBPOS_VP3350,
        IDT_DEVICE_ORIGA,
        IDT_DEVICE_ORIGA_BOTH,
        IDT_DEVICE_ORIGA_BQ,
        IDT_DEVICE_ORIGA_BT,
        IDT_DEVICE_SHUTTLE,
        IDT_DEVICE_SHUTTLE_BT,
        IDT_DEVICE_UNIPAYIII,
        IDT_DEVICE_UNIPAY_III_BQ,
        IDT_DEVICE_VP3300,
        IDT_DEVICE_VP3350,
        IDT_DEVICE_VP5300
    }

    public enum DEVICE_INTERFACE_Types
    {
        DEVICE_INTERFACE_UNKNOWN = 0,
        DEVICE_INTERFACE_USB,
        HID,
        SERIAL,
        INTERFACE_TYPE_USB,
        INTERFACE_TYPE_COM_PORT,
        INTERFACE_SERIAL_DUAL_CHANNEL
    }

    public enum DEVICE_PROTOCOL_Types
    {
        DEVICE_PROTOCOL_UNKNOWN = 0,
        DEVICE_PROTOCOL_AUGUSTA,
        DEVICE_PROTOCOL_UNIPAY3,
        PROTOCOL_SDI012_V2
    }

    public enum DeviceState
    {
        IDT_Device_DataReceived,
        IDT_Device_NotificationReceived,
        IDT_Device_StartTransaction,
        IDT_Device_SwipeCardCanceled,
        IDT_Device_PinEntryCanceled,
        IDT_Device_EMVTagNotFound,
        IDT_Device_ICCEvent,
        IDT_Device_ICCNotify,
        SWIPE,
        CANCELLED,
        EMVError,
        ExchangeTxnData,
        TRANSACTION_TERMINATED
    }

    public enum EMV_RESULT_CODE
    {
        EMV_RESULT_ONL_APPROVED_BYTERMINAL_OFFLN = 0x00,
        EMV_RESULT_ONL_DECLINED_BYTERMINAL_OFFLN = 0x01,
        EMV_RESULT_ONL_APPROVED_BYTERMINAL_ONL = 0x02,
        EMV_RESULT_ONL_DECLINED_BYTERMINAL_ONL = 0x03,
        EMV_RESULT_ONL_APPROVED_BYISSUER_OFFLN = 0x04,
        EMV_RESULT_ONL_APPROVED_BYISSUER_ONL_ISSUER_ADVICE = 0x05,
        EMV_RESULT_ONL_ERROR_BYTERMINAL_ONL_WITH_ADVICE = 0x06,
        EMV_RESULT_CHIP_SUCCESSFULL = 0x07,
        EMV_RESULT_MSD_SUCCESSFULL = 0x08,
        EMV_RESULT_CHIP_REQUIRE_AUTHENTICATION = 0x09,
        EMV_RESULT_CHIP_FALLBACK = 0x0A,
        EMV_RESULT_CHIP_OR_CTLS_FAILED = 0x0B,
        EMV_RESULT_CHIP_PRESENT_ERROR = 0x0C,
        EMV_RESULT_CHIP_RETAP = 0x0D,
        EMV_RESULT_USER_CANCEL = 0x0E
    }

    public enum EVENT_TRANSACTION_DATA_Types
    {
        EVENT_TRANSACTION_DATA_UNKNOWN = 0,
        EVENT_TRANSACTION_DATA,
        EVENT_TRANSACTION_DATA_MSR,
        EVENT_TRANSACTION_DATA_EMV,
        EVENT_TRANSACTION_DATA_PIN
    }

    public enum EVENT_NOTIFICATION_Types
    {
        EVENT_NOTIFICATION_UNKNOWN = 0,
        EVENT_NOTIFICATION_READER_ONLINE,
        EVENT_NOTIFICATION_SDK_READY,
        EVENT_NOTIFICATION_CANCEL_TRANSACTION
    }

    public enum CTLS_STATE
    {
        NOT_SUPPORT = 0,
        CTLS_NATIVE = 1,
        PASS_THRU = 2
    }

    public enum CAPTURE_ENCRYPT_TYPE
    {
        CAPTURE_ENCRYPT_NONE = 0,
        CAPTURE_ENCRYPT_BDK = 1,
        CAPTURE_ENCRYPT_NGA = 2
    }

    public enum CAPTURE_ENCODE_TYPE
    {
        CAPTURE_ENCODE_UNKNOWN = 0,
        CAPTURE_ENCODE_CT2 = 1
    }

    public enum CAPTURE_CARD_TYPE
    {
        UNKNOWN = 0
    }

    public enum CTLS_APPLICATION
    {
        CTLS_APP_NONE = 0,
        CTLS_APP_APPLE_PAY = 1
    }

    public enum TRANS_ERROR_CODE
    {
        RESULT_TRANS_NO_ERROR = 0x00,
        RESULT_TRANS_CARD_COMM_ERROR = 0x01
    }

    public enum RESPONSE
    {
        ACK = 0x06,
        NACK = 0x15
    }

    public enum DEVICE_RESPONSE_Codes
    {
        ACK = 0x06,
        NAK = 0x15
    }

    public enum MSRConst
    {
        NAK = 0x15
    }

    public enum KEY_TYPE
    {
        CHECK = 3  // the data key's byte in the key status (Augusta_device's device_getKeyStatus)
    }

    public enum KEY_STATUS
    {
        KEY_NOT_EXIST = 0x00,
        KEY_EXIST = 0x01
    }

    public enum ICC_READER_STATUS
    {
        CARD_IN_EMV_MODE = 0x04
    }

    public enum EMV_PIN_MODE
    {
        CANCEL_PIN_ENTRY = 0,
        PIN_BYPASS = 1
    }

    public enum EMV_LCD_DISPLAY_MODE
    {
        SOFTKEY = 1
    }

    public enum CARD_ACTION
    {
        Collecting = 0
    }

    public enum EXTENDED_STATUS_CODES
    {
        NO_CODE = 0x00
    }

    public enum RF_STATE
    {
        NONE = 0x00
    }

    public enum CEMV_APP_ERROR_FN
    {
        NONE = 0x00
    }

    public enum CEMV_APP_ERROR_STATE
    {
        NONE = 0x00
    }
}
