// Stand-in for ID TECH's SDK (IDTechSDK): Common's TLV and card-data parse helpers. Placeholder bodies; filled
// with issue 6.
using System.Collections.Generic;

namespace IDTechSDK
{
    public static partial class Common
    {
        // TLV data into { "tags" | "masked" | "encrypted" | "unencrypted" : { tag hex : value hex } }
        public static Dictionary<string, Dictionary<string, string>> processTLV(byte[] tlv)
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }

        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv)
        {
            return new Dictionary<string, string>();
        }

        public static void processTLVStream(byte[] tlv, ref IDTTransactionData data)
        {
        }

        public static byte[] encodeTags(Dictionary<string, string> tags)
        {
            return new byte[0];
        }

        public static byte[] encodeTagsNoSort(Dictionary<string, string> tags)
        {
            return new byte[0];
        }

        public static int getNextTag(byte[] data, int index, ref Dictionary<string, string> tag, ref int length)
        {
            return 0;
        }

        public static bool checkNotification(byte[] data, ref EVENT_NOTIFICATION_Types notification)
        {
            return false;
        }

        public static void parserEnhancedEncryptionMSRFormat(IDTTransactionData data, byte[] cardData)
        {
        }
    }
}
