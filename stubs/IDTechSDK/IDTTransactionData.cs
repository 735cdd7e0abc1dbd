// Stand-in for ID TECH's SDK (IDTechSDK): IDTTransactionData, the card/transaction data the host hands on through
// its callback; the fields the Augusta modules set and read.
namespace IDTechSDK
{
    public partial class IDTTransactionData
    {
        public EVENT_TRANSACTION_DATA_Types Event;
        public EVENT_NOTIFICATION_Types Notification;
        public CAPTURE_CARD_TYPE captureCardType;
        public CAPTURE_ENCRYPT_TYPE captureEncryptType;
        public CAPTURE_ENCODE_TYPE msr_cardType;
        public CTLS_APPLICATION ctlsApplication;
        public int isCTLS;
        public int iccPresent;
        public string device_RSN;

        public string msr_track1;
        public string msr_track2;
        public string msr_track3;
        public int msr_track1Length;
        public int msr_track2Length;
        public int msr_track3Length;
        public byte[] msr_encTrack1;
        public byte[] msr_encTrack2;
        public byte[] msr_encTrack3;
        public byte[] msr_hashTrack1;
        public byte[] msr_hashTrack2;
        public byte[] msr_hashTrack3;
        public byte[] msr_KSN;
        public byte[] msr_sessionID;
        public byte[] msr_rawData;
        public byte msr_captureEncodeStatus;
        public byte msr_errorCode;

        public EMV_RESULT_CODE emv_resultCode;
        public TRANS_ERROR_CODE emv_transaction_Error_Code;
        public EXTENDED_STATUS_CODES emv_ESC;
        public RF_STATE emv_RF_State;
        public byte emv_rfStateCode;
        public CEMV_APP_ERROR_FN emv_appErrorFn;
        public CEMV_APP_ERROR_STATE emv_appErrorState;
        public byte[] emv_clearingRecord;
        public byte[] emv_encipheredOnlinePIN;
        public byte[] emv_encryptedTags;
        public byte[] emv_maskedTags;
        public byte[] emv_unencryptedTags;
        public bool emv_hasAdvise;
        public bool emv_hasReversal;

        public byte SW1;
        public byte SW2;
        public byte[] mac;
        public byte[] macKSN;
        public string pin_KSN;
        public string pin_pinblock;
        public string pin_KeyEntry;

        // the card data's attribute byte into the data's fields: bit 1 set, the data is encrypted under a BDK
        // (DUKPT) key, else under an NGA key
        public static void setTransactionAttributes(byte attribute, ref IDTTransactionData data)
        {
            if (data == null)
                return;
            data.captureEncryptType = (attribute & 0x02) == 0x02 ? CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK : CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_NGA;
        }
    }
}
