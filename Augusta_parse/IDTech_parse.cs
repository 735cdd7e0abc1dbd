/*
 * Turns raw response frames from card readers into IDTTransactionData objects and reports them
 * through IDT_Device.sendCallback. processReceivedData is the public entry point. It drops frames
 * that arrive before IDT_Device.lastCancel, routes some frames to notification handling or to a
 * comm profile, and then branches on protocol type, sender and the shared IDT_Device flags
 * pinpadEvent, emvEvent, cardSwiped and _bypassCompletion. Track layouts go to the private parsers
 * and to Common. checkTTK rewrites EMV tags whenever the UNIPAYIII USB comm profile reports
 * isAlternate, and the static attributeByte carries the last attribute byte from one call to the
 * next.
 */
using IDTechSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Augusta_parse
{
   /// <summary>
   /// A static-only helper: it has no instance members, and its only shared state is attributeByte
   /// plus the IDT_Device statics it reads and writes.
   /// </summary>
   class IDTech_parse
    {

        /// <summary>
        /// Holds the last transaction-attribute byte that was seen, taken from resData[6], from
        /// resData[14] under the Augusta protocol, or from a DFEE26 tag, and passed to
        /// setTransactionAttributes. It is static and is reset to 0 only in the EMV branch for the
        /// listed senders. A message without DFEE26 that still reaches setTransactionAttributes
        /// therefore reuses the value from an earlier call.
        /// </summary>
        private static byte attributeByte = 0;

        /// <summary>
        /// Reads the file version resource of the executing assembly and returns "ProductName,
        /// Version FileVersion" followed by a CR LF pair.
        /// </summary>
        public static string DLL_Version()
        {
            // Uses Assembly.Location, so the result describes the file this code was loaded from.
            System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return string.Format("{0}, Version {1}\r\n", versionInfo.ProductName, versionInfo.FileVersion);
        }

        /// <summary>
        /// Parses a plaintext swipe block. Bytes 3, 4 and 5 hold the three track lengths and track
        /// text starts at offset 9. Each track may be followed by one 0x0D byte, which is skipped.
        /// Example: lengths 10 and 5 give track 1 at bytes 9..18; if byte 19 is 0x0D, track 2 is
        /// read from 20..24.
        /// </summary>
        private static void parserPlaintextNGAMSRFormat(IDTTransactionData cData, byte[] resData)
        {
            // Marks the capture as unencrypted with an unknown card type. isCTLS is set to 2, the
            // same value checkTTK and the card-communication-error path assign.
            cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_NONE;
            cData.captureCardType = CAPTURE_CARD_TYPE.UNKNOWN;
            cData.isCTLS = 2;

            cData.msr_track1Length = resData[3];
            cData.msr_track2Length = resData[4];
            cData.msr_track3Length = resData[5];

            // Offset 9 is fixed: bytes 6..8 are skipped and never read here.
            int index = 9;

            if (cData.msr_track1Length > 0)
            {
                cData.msr_track1 = IDTechSDK.Common.byteToString(resData, index, cData.msr_track1Length);
                index = index + cData.msr_track1Length;
                // The separator byte is optional, so it is tested rather than assumed; without
                // this check the next track would start one byte early. The test reads the byte
                // just past the track, so the buffer must extend at least one byte beyond every
                // present track.
                if (resData[index] == (byte)0x0D)
                {
                    index += 1;
                }
            }
            if (cData.msr_track2Length > 0)
            {
                cData.msr_track2 = IDTechSDK.Common.byteToString(resData, index, cData.msr_track2Length);
                // Looks at the fifth character (index 4) of the text after the first '='. If it is
                // '2' or '6', iccPresent becomes 1; any other character gives 2. Example:
                // "=2512201..." has '2' at index 4, so iccPresent is 1. If there is no '=' or the
                // part after it is shorter than five characters, iccPresent is left untouched.
                string[] tempTrack2 = cData.msr_track2.Split('=');
                if (tempTrack2 != null && (tempTrack2.Length > 1) && (tempTrack2[1].Length >= 5))
                {
                    char c = tempTrack2[1][4];
                    if (c == '2' || c == '6')
                    {
                        cData.iccPresent = 1;
                    }
                    // 0 means "not yet decided". Only then is it set to 2, so a 1 set just above,
                    // or a non-zero value already on cData, is kept.
                    if (cData.iccPresent == 0)
                    {
                        cData.iccPresent = 2;
                    }
                }
                index = index + cData.msr_track2Length;
                if (resData[index] == (byte)0x0D)
                {
                    index += 1;
                }
            }
            if (cData.msr_track3Length > 0)
            {
                cData.msr_track3 = IDTechSDK.Common.byteToString(resData, index, cData.msr_track3Length);
                index = index + cData.msr_track3Length;
                if (resData[index] == (byte)0x0D)
                {
                    index += 1;
                }
            }

            // The Event is set last, after every track has been read, so callers see MSR only for
            // a fully parsed block.
            cData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
        }

        /// <summary>
        /// Parses an encrypted swipe block. Byte 0 holds attribute bits, byte 5 the encode status,
        /// bytes 6..8 the track lengths, byte 9 the clear-data flags and byte 10 the encrypted-data
        /// flags. From offset 11 the fields follow in a fixed order: clear tracks, encrypted
        /// tracks, session ID, hashes, RSN and KSN. index is cumulative, so the flag tests must
        /// stay in this order.
        /// </summary>
        private static void parserUniPayEncryptionMSRFormat(IDTTransactionData cData, byte[] resData)
        {
            // The whole input is kept as raw data before any parsing, including header bytes.
            cData.msr_rawData = resData;

            // The two tests on bit 0x02 are complementary: set gives BDK and clear gives NGA, so
            // exactly one of them assigns captureEncryptType.
            if ((resData[0] & 0x02) == 0x02)
            {
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK;
            }

            if ((resData[0] & 0x02) == 0x00)
            {
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_NGA;
            }
            IDTTransactionData.setTransactionAttributes(resData[0], ref cData);

            cData.msr_captureEncodeStatus = resData[5];
            int track1Length = resData[6];
            int track2Length = resData[7];
            int track3Length = resData[8];
            // Both flag bytes are cast to char only to be tested with bit masks; their numeric
            // values are unchanged.
            char dataFormat = (char)resData[9];
            char dataEncryptType = (char)resData[10];
            // Encrypted tracks are stored rounded up to a block size: 8 bytes when the type is NGA
            // and 16 when it is BDK. The block size is chosen here, after captureEncryptType is
            // fixed.
            int paddingLength = 8;
            if (cData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK)
            {
                paddingLength = 16;
            }

            // Bit 0x20 of the clear-data flags marks iccPresent as 1. Otherwise a zero iccPresent
            // becomes 2.
            if ((dataFormat & 32) == 32)
            {
                cData.iccPresent = 1;
            }
            if (cData.iccPresent == 0)
            {
                cData.iccPresent = 2;
            }

            // Data starts right after the two flag bytes at offsets 9 and 10.
            int index = 11;
            // Bit 0x01 in the clear-data flags means clear track 1 is present. Each byte becomes
            // one char, so the string length equals track1Length.
            if ((dataFormat & 0x01) == 0x01)
            {
                char[] temp = new char[track1Length];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = (char)resData[index + i];
                }
                index += track1Length;
                cData.msr_track1 = new string(temp);
                cData.msr_track1Length = track1Length;
            }
            // Bit 0x02 controls clear track 2 the same way. The length comes from byte 7 whether
            // or not the bit is set, but index advances only when it is set.
            if ((dataFormat & 0x02) == 0x02)
            {
                char[] temp = new char[track2Length];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = (char)resData[index + i];
                }
                index += track2Length;
                cData.msr_track2 = new string(temp);
                cData.msr_track2Length = track2Length;
            }
            // Bit 0x04 controls clear track 3. It is read after tracks 1 and 2 because index is
            // shared.
            if ((dataFormat & 0x04) == 0x04)
            {
                char[] temp = new char[track3Length];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = (char)resData[index + i];
                }
                index += track3Length;
                cData.msr_track3 = new string(temp);
                cData.msr_track3Length = track3Length;
            }
            // An encrypted track occupies its clear length rounded up to the block size. Example:
            // track1Length 37 with block 8 gives 8 - 37 % 8 = 3 padding bytes, so 40 bytes. With
            // block 16 it gives 11 padding bytes, so 48. A length of 40 with block 8 gives 8,
            // which is reset to 0, so exactly 40 bytes.
            if ((dataEncryptType & 0x01) == 0x01)
            {
                int paddedByteCount = paddingLength - (track1Length % paddingLength);
                // Without this reset, a length that is already a multiple of the block size would
                // gain a whole extra block of padding.
                if (paddedByteCount == paddingLength)
                {
                    paddedByteCount = 0;
                }
                paddedByteCount += track1Length;
                byte[] encTrack1 = new byte[paddedByteCount];
                for (int i = 0; i < encTrack1.Length; i++)
                {
                    encTrack1[i] = resData[index + i];
                }
                index += paddedByteCount;
                cData.msr_encTrack1 = encTrack1;
            }
            // Encrypted track 2 is sized with the same round-up rule, using track2Length from byte
            // 7.
            if ((dataEncryptType & 0x02) == 0x02)
            {
                int paddedByteCount = paddingLength - (track2Length % paddingLength);
                if (paddedByteCount == paddingLength)
                {
                    paddedByteCount = 0;
                }
                paddedByteCount += track2Length;
                byte[] encTrack2 = new byte[paddedByteCount];
                for (int i = 0; i < encTrack2.Length; i++)
                {
                    encTrack2[i] = resData[index + i];
                }
                index += paddedByteCount;
                cData.msr_encTrack2 = encTrack2;
            }
            // Encrypted track 3 follows the same rule. If its bit is clear, no bytes are consumed
            // for it.
            if ((dataEncryptType & 0x04) == 0x04)
            {
                int paddedByteCount = paddingLength - (track3Length % paddingLength);
                if (paddedByteCount == paddingLength)
                {
                    paddedByteCount = 0;
                }
                paddedByteCount += track3Length;
                byte[] encTrack3 = new byte[paddedByteCount];
                for (int i = 0; i < encTrack3.Length; i++)
                {
                    encTrack3[i] = resData[index + i];
                }
                index += paddedByteCount;
                cData.msr_encTrack3 = encTrack3;
            }
            // Bit 0x40 marks an 8-byte session ID. It sits after the encrypted tracks and before
            // the hashes even though its flag bit is higher.
            if ((dataEncryptType & 0x40) == 0x40)
            {
                byte[] tempSessionID = new byte[8];
                for (int i = 0; i < tempSessionID.Length; i++)
                {
                    tempSessionID[i] = resData[index + i];
                }
                index += 8;
                cData.msr_sessionID = tempSessionID;
            }
            // Bits 0x08, 0x10 and 0x20 mark a 20-byte hash for tracks 1, 2 and 3, read in that
            // order.
            if ((dataEncryptType & 0x08) == 0x08)
            {
                byte[] temp = new byte[20];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = resData[index + i];
                }
                index = index + temp.Length;
                cData.msr_hashTrack1 = temp;
            }
            if ((dataEncryptType & 0x10) == 0x10)
            {
                byte[] temp = new byte[20];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = resData[index + i];
                }
                index = index + temp.Length;
                cData.msr_hashTrack2 = temp;
            }
            if ((dataEncryptType & 0x20) == 0x20)
            {
                byte[] temp = new byte[20];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = resData[index + i];
                }
                index = index + temp.Length;
                cData.msr_hashTrack3 = temp;
            }
            // The 10-byte RSN is read only when more than 10 bytes remain, so exactly 10 leftover
            // bytes are not taken as an RSN. This test does not depend on any flag bit.
            if (resData.Length - index > 10)
            {
                char[] temp = new char[10];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = (char)resData[index + i];
                }
                index += 10;
                cData.device_RSN = new string(temp);
            }
            if ((dataEncryptType & 0x80) == 0x80)  //check if ksn exists
            {
                // The KSN also needs more than 10 bytes left after the RSN. Example: 21 bytes left
                // before the RSN gives RSN 10 bytes, then 11 left, so the KSN is read. With 20
                // left, the RSN is read and the KSN is skipped.
                if (resData.Length - index > 10)
                {
                    byte[] temp = new byte[10];
                    for (int i = 0; i < temp.Length; i++)
                    {
                        temp[i] = resData[index + i];
                    }
                    index += temp.Length;
                    cData.msr_KSN = temp;
                }
            }
        }

        /// <summary>
        /// Parses a plaintext swipe whose first byte holds attribute bits. Every byte after it is
        /// widened to a char to form the text that is split into tracks.
        /// </summary>
        private static void parserUniPayPlaintextMSRFormat(IDTTransactionData cData, byte[] resData)
        {
            char[] tempCtData = new char[resData.Length - 1];
            for (int i = 0; i < tempCtData.Length; i++)
            {
                tempCtData[i] = (char)resData[i + 1];
            }
            // The enum value is bit 0x02 of byte 0 shifted down and plus one. Example: byte 0 =
            // 0x02 gives (2 >> 1) + 1 = 2; byte 0 = 0x00 gives 1.
            cData.captureEncryptType = (CAPTURE_ENCRYPT_TYPE)(((resData[0] & 0x02) >> 1) + 1);
            IDTTransactionData.setTransactionAttributes(resData[0], ref cData);
            // Tracks are extracted only when byte 1 equals 0x25. Otherwise only the encryption
            // type and attributes are set, and no Event is assigned here.
            if (resData[1] == (byte)0x25)
            {
                string tempS = new string(tempCtData);
                // Splitting on '?' drops the separators, so '?' is appended back to each kept
                // piece. Pieces of one character or less are ignored. Example: text "%AB?;12?"
                // splits into "%AB", ";12" and "", giving track 1 "%AB?" and track 2 ";12?".
                string[] tempSplit = tempS.Split('?');
                // The card type defaults to unknown and changes only when a third piece that
                // starts with '%' exists.
                cData.msr_cardType = CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_UNKNOWN;
                if (tempSplit.Count() > 0)
                {
                    String temp1 = tempSplit[0];
                    if (temp1.Length > 1)
                    {
                        cData.msr_track1 = temp1 + "?";
                        cData.msr_track1Length = cData.msr_track1.Length;
                    }
                }
                if (tempSplit.Count() > 1)
                {
                    string temp2 = tempSplit[1];
                    if (temp2.Length > 1)
                    {
                        cData.msr_track2 = temp2 + "?";
                        cData.msr_track2Length = cData.msr_track2.Length;
                    }
                }
                if (tempSplit.Count() > 2)
                {
                    string temp3 = tempSplit[2];
                    if (temp3.Length > 1)
                    {
                        cData.msr_track3 = temp3 + "?";
                        cData.msr_track3Length = cData.msr_track3.Length;
                        // A track 3 that starts with '%' sets the card type to CAPTURE_ENCODE_CT2.
                        if (cData.msr_track3.StartsWith("%"))
                        {
                            cData.msr_cardType = CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_CT2;
                        }
                    }
                }
            }
        }

        /*
         * private static bool processNotification(byte[] respI)
         * Description: This function processes a notification from the reader.
         * 
         * Parameter
         * respI - response in byte array.
         * 
         */
        private static bool processNotification(byte[] respI)
        {
            // Common.checkNotification decides whether the frame is a notification and fills in
            // its type. Only READER_ONLINE, SDK_READY and CANCEL_TRANSACTION reset the SDK status
            // and raise NotificationReceived. Any other recognised notification is consumed
            // without a callback.
            EVENT_NOTIFICATION_Types notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN;

            bool isNotification = IDTechSDK.Common.checkNotification(respI, ref notification);
            if (isNotification == true)
            {
                RETURN_CODE result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                IDTTransactionData trans = new IDTTransactionData();
                trans.Notification = notification;

                switch (notification)
                {
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_READER_ONLINE:
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_SDK_READY:
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_CANCEL_TRANSACTION:
                        IDT_Device.resetSDKStatus();
                        IDT_Device.sendCallback(DeviceState.IDT_Device_NotificationReceived, null, trans, null, result);
                        break;
                    default:
                        break;
                }
                // Returning true for every recognised notification, even one with no callback,
                // makes processReceivedData stop there.
                return true;
            }
            return isNotification;
        }

        /// <summary>
        /// Runs on a Task started from the EMV branch when the result is REQUIRE_AUTHENTICATION and
        /// _autoAuthenticate is on. It resets status first, because that branch returns without
        /// resetting, and then asks the controller to authenticate with no extra data.
        /// </summary>
        private static void threadAuthenticate()
        {
            IDT_Device.resetSDKStatus();
            IDT_Device.sharedController.emv_authenticateTransaction(null);
        }

        /*
         * public static void processReceivedData(IDT_DEVICE_Types sender, byte[] resData)
         * 
         * trigger when data is received from reader.
         */
        public static void processReceivedData(IDT_DEVICE_Types sender, byte[] resData)
        {
            // Frames that arrive before IDT_Device.lastCancel are ignored. A time set in the
            // future therefore mutes all reader traffic until it passes.
            if (DateTime.Now < IDT_Device.lastCancel)
            {
                return;
            }
            // sigEvent is cleared for every frame that gets past the time check, including frames
            // dropped by the tests below.
            IDT_Device.sigEvent = false;

            bool hasCheckDataKeyResp = false;
            // A 99-byte frame with 0xCC at offsets 0 and 62 is ignored entirely.
            if ((resData.Length == 99) && (resData[0] == 0xCC) && (resData[62] == 0xCC))
            {
                return;
            }
            // Under the Augusta protocol, a frame longer than 12 bytes with 0x61 at offset 10 is
            // handed to the comm profile for the current device and connection type. No callback
            // is sent from here.
            if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA)
            {
                if (resData.Length > 12 && resData[10] == 0x61)
                {
                    Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).parserEMVCallback(resData);
                    return;
                }
            }

            // result starts as success. Only the branches that decode a status or error code
            // overwrite it before the callback.
            RETURN_CODE result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            IDTTransactionData cTrans = new IDTTransactionData();

            // Augusta protocol frames longer than 20 bytes carry a type in byte 0 and a
            // contactless application code in byte 2. Codes 1..11 mean PASS_THRU, 12 means
            // CTLS_NATIVE, and any other value leaves isCTLS at its default.
            if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA && resData.Length > 20)
            {
                if (resData[0] == 0x01)
                {
                    if (resData[2] > 0 && resData[2] < 12)
                    {
                        cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                    }
                    if (resData[2] == 0x0C)
                    {
                        cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                    }
                    // The raw copy is taken before bytes 0..2 are overwritten below, so
                    // msr_rawData keeps the original header.
                    cTrans.msr_rawData = new byte[resData.Length];
                    Array.Copy(resData, cTrans.msr_rawData, resData.Length);
                    cTrans.ctlsApplication = (CTLS_APPLICATION)Enum.ToObject(typeof(CTLS_APPLICATION), resData[2]);
                    // These writes change the caller's array. Byte 2 becomes 0x3F, the code of
                    // '?', so the UTF-8 split below puts the header in a piece of its own that
                    // starts with two spaces and matches neither track prefix.
                    resData[0] = 0x20;
                    resData[1] = 0x20;
                    resData[2] = 0x3F;
                    string[] track12 = Encoding.UTF8.GetString(resData).Split('?');
                    // Each piece starting with '%' becomes track 1 and each piece starting with
                    // ';' becomes track 2. If several match, the last one wins, and the '?'
                    // separators are not kept.
                    foreach (var temp in track12)
                    {
                        if (temp.StartsWith("%"))
                        {
                            cTrans.msr_track1 = temp;
                            cTrans.msr_track1Length = temp.Length;
                        }
                        if (temp.StartsWith(";"))
                        {
                            cTrans.msr_track2 = temp;
                            cTrans.msr_track2Length = temp.Length;
                        }
                    }
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                    // The callback is sent before resetSDKStatus on this path; other paths reset
                    // first.
                    IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    IDT_Device.resetSDKStatus();
                    return;
                }
                else if (resData[0] == 0x03)
                {
                    // Type 0x03 frames carry the result code in byte 1 and the application code in
                    // byte 2. Bytes 3..4 give a big-endian payload length, and the payload starts
                    // at offset 5. Example: bytes 3..4 = 0x01, 0x20 gives 288 payload bytes copied
                    // from offset 5.
                    cTrans.emv_resultCode = (EMV_RESULT_CODE)Enum.ToObject(typeof(EMV_RESULT_CODE), resData[1]);
                    if (resData[2] > 0 && resData[2] < 12)
                    {
                        cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                    }
                    if (resData[2] == 0x0C)
                    {
                        cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                    }
                    cTrans.ctlsApplication = (CTLS_APPLICATION)Enum.ToObject(typeof(CTLS_APPLICATION), resData[2]);
                    cTrans.msr_rawData = new byte[resData[3] * 256 + resData[4]];
                    Array.Copy(resData, 5, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                    // The payload starts with two length-prefixed tracks. A non-zero length
                    // switches Event from EMV to MSR, so a chip result that carries track data is
                    // reported as MSR.
                    int index = 0;
                    char[] tempChar = null;
                    int length = cTrans.msr_rawData[index++];
                    if (length > 0)
                    {
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                        tempChar = new char[length];
                        Array.Copy(cTrans.msr_rawData, index, tempChar, 0, length);
                        index += length;
                        cTrans.msr_track1Length = length;
                        cTrans.msr_track1 = new string(tempChar);
                    }
                    length = cTrans.msr_rawData[index++];
                    if (length > 0)
                    {
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                        tempChar = new char[length];
                        Array.Copy(cTrans.msr_rawData, index, tempChar, 0, length);
                        index += length;
                        cTrans.msr_track2Length = length;
                        cTrans.msr_track2 = new string(tempChar);
                    }

                    // Bytes after the tracks are TLV data. processTLVStream fills the tag fields
                    // first, then a scan looks for the bytes DF 30 01 to choose the contactless
                    // state.
                    if (index < cTrans.msr_rawData.Length)
                    {
                        byte[] tlvs = new byte[cTrans.msr_rawData.Length - index];
                        Array.Copy(cTrans.msr_rawData, index, tlvs, 0, tlvs.Length);
                        Common.processTLVStream(tlvs, ref cTrans);

                        // The bound tlvs.Length - 4 keeps i + 3 inside the array. Setting i to
                        // tlvs.Length stops at the first match. A value of 0x0C gives CTLS_NATIVE
                        // and any other value gives PASS_THRU. When resData[11] is 0x23, the
                        // result code is replaced to match.
                        for (int i = 0; i < tlvs.Length - 4; i++)
                        {
                            if ((tlvs[i] == (byte)0xDF && tlvs[i + 1] == (byte)0x30 && tlvs[i + 2] == (byte)0x01))
                            {
                                if (tlvs[i + 3] == (byte)0x0C)   // CTLS Native.
                                {
                                    if (resData[11] == (byte)0x23)
                                    {
                                        cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_SUCCESSFULL;
                                    }
                                    cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                }
                                else
                                {
                                    if (resData[11] == (byte)0x23)
                                    {
                                        cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_MSD_SUCCESSFULL;
                                    }
                                    cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                                }
                                i = tlvs.Length;
                            }
                        }
                    }
                    // With _bypassCompletion set, the callback gets a fresh object that carries
                    // only Event and emv_resultCode, so none of the parsed card data reaches it.
                    // The flag is cleared on both paths.
                    if (IDT_Device._bypassCompletion)
                    {
                        IDTTransactionData cTrans2 = new IDTTransactionData();
                        cTrans2.Event = cTrans.Event;
                        cTrans2.emv_resultCode = cTrans.emv_resultCode;
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans2, null, result);
                    }
                    else
                    {
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                    }
                    IDT_Device._bypassCompletion = false;
                    IDT_Device.resetSDKStatus();
                    return;
                }
            }
            // Notifications are checked only after the Augusta-specific frames, so those frames
            // never reach processNotification.
            if (processNotification(resData))
            {
                return;
            }

            bool processEMVWithMSRData = false;

            if (resData == null)
            {
                return;
            }
            if (resData.Length == 0)
            {
                return;
            }
            // This specific 7-byte frame, compared as an upper-case hex string, is ignored without
            // any callback.
            if (resData.Length == 7 && IDTechSDK.Common.getHexStringFromBytes(resData).ToUpper().Equals("02010006060603"))
            {
                return;
            }

            // Under the UNIPAY3 protocol, a single 0x18 byte clears the swipe and EMV flags and
            // ends processing without a callback.
            if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNIPAY3 && resData != null)
            {
                if (resData.Length == 1 && resData[0] == 0x18)
                {
                    IDT_Device.cardSwiped = false;
                    IDT_Device.emvEvent = false;
                    IDT_Device.resetSDKStatus();
                    return;
                }
                else if (resData.Length > 3 && resData[0] == Common.ACK && resData[1] == 0x02)
                {
                    // ACK followed by 0x02 carries a big-endian length in bytes 2..3 and data from
                    // offset 4. It is used only if the frame is longer than length + 5. Example:
                    // length 16 needs at least 22 bytes; otherwise processing continues below.
                    int length = resData[2] * 256 + resData[3];
                    if (resData.Length > length + 5)
                    {
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                        cTrans.msr_rawData = new byte[length];
                        Array.Copy(resData, 4, cTrans.msr_rawData, 0, length);
                        // resetSDKStatus is called both before and after the callback on this
                        // path.
                        IDT_Device.resetSDKStatus();
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                        IDT_Device.cardSwiped = false;
                        IDT_Device.emvEvent = false;
                        IDT_Device.resetSDKStatus();
                        return;
                    }
                }
            }
            // While an EMV event is pending on a non-Augusta protocol, a frame with neither 0x60
            // nor 0x61 at offset 10 is treated as swipe data. The EMV flag becomes a swipe flag,
            // and processEMVWithMSRData later makes the swipe report as an EMV event.
            if (IDT_Device.emvEvent && IDT_Device._protocolType != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA)
            {
                if (resData.Length > 10)
                {
                    if (resData[10] != 0x60 && resData[10] != 0x61) {
                        IDT_Device.emvEvent = false;
                        IDT_Device.cardSwiped = true;
                        processEMVWithMSRData = true;
                    }
                }
            }
            // For these four senders every frame sets emvEvent and clears cardSwiped, overriding
            // the block above. Their frames are therefore decoded by the EMV branch further down,
            // unless an earlier test returns.
            if (sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE || sender == IDT_DEVICE_Types.IDT_DEVICE_ORIGA || sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3350)
            {
                IDT_Device.emvEvent = true;
                IDT_Device.cardSwiped = false;
                processEMVWithMSRData = true;
            }
            // PIN pad replies are matched by sender and exact length first. A 35-byte Augusta
            // reply holds a 10-byte KSN at offset 12 and an 8-byte PIN block at offset 24, both
            // reported as hex strings.
            if (IDT_Device.pinpadEvent)
            {
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA && resData.Length == 35)
                {
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_PIN;
                    //sub 8bytes
                    byte[] temp = new byte[8];
                    Array.Copy(resData, 24, temp, 0, 8);
                    cTrans.pin_pinblock = IDTechSDK.Common.getHexStringFromBytes(temp);
                    temp = new byte[10];
                    Array.Copy(resData, 12, temp, 0, 10);
                    cTrans.pin_KSN = IDTechSDK.Common.getHexStringFromBytes(temp);

                    IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                    IDT_Device.pinpadEvent = false;
                    IDT_Device.resetSDKStatus();
                    return;
                }
                else if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA && resData.Length == 12)
                {
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_PIN;
                    if (resData[4] == 0x67 && resData[5] == 0x70)
                    {
                        IDT_Device.sendCallback(DeviceState.IDT_Device_EMVTagNotFound, null, cTrans, null, result);
                    }
                    else
                    {
                        IDT_Device.sendCallback(DeviceState.IDT_Device_PinEntryCanceled, null, cTrans, null, result);
                    }
                    IDT_Device.pinpadEvent = false;
                    IDT_Device.resetSDKStatus();
                    return;
                }
                else if (IDTechSDK.Common.getHexStringFromBytes(resData).Equals("0204000657465047f303"))
                {
                    return;
                }
                else
                {
                    // A frame is dropped only when it neither starts with 0x02 nor ends with 0x03.
                    // A frame that satisfies either one continues to the length checks.
                    if (resData[0] != 0x02 && resData[resData.Length - 1] != 0x03)
                    {
                        return;
                    }
                }

                // A 43-byte reply holds the KSN as 20 characters from offset 4 and the PIN block
                // as 16 characters from offset 24. This path clears pinpadEvent but does not call
                // resetSDKStatus.
                if (resData.Length == 43)
                {
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_PIN;
                    cTrans.pin_KSN = IDTechSDK.Common.byteToString(resData, 4, 20);
                    cTrans.pin_pinblock = IDTechSDK.Common.byteToString(resData, 24, 16);

                    IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                    IDT_Device.pinpadEvent = false;
                    return;
                }
                // For a 24-byte reply, byte 4 gives a count of hex characters, taken from
                // character 10 of the frame's hex string, which is byte 5. Example: byte 4 = 4
                // takes four hex characters, the two bytes at offsets 5 and 6.
                if (resData.Length == 24)
                {
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_PIN;
                    string resHex = IDTechSDK.Common.getHexStringFromBytes(resData);
                    cTrans.pin_KeyEntry = resHex.Substring(10, resData[4]);

                    IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                    IDT_Device.pinpadEvent = false;
                    return;
                }
                else if (resData.Length == 9 || resData.Length == 8)
                {
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_PIN;
                    cTrans.pin_KeyEntry = IDTechSDK.Common.byteToString(resData, 4, resData.Length - 7);

                    IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                    IDT_Device.pinpadEvent = false;
                    return;
                }
            }
            // For Augusta frames longer than 10 bytes, bit 0x80 of byte 0 marks a swipe. The flag
            // only steers the branches below.
            if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA && resData.Length > 10)
            {
                if ((resData[0] & 0x80) == 0x80)
                {
                    IDT_Device.cardSwiped = true;
                }
            }
            // UNIPAYIII frames with 0x00 at offset 4 and 0x11 or 0x07 at offset 5 report a chip
            // fallback or retap. The ICC LED is switched off if it was on. processEMVWithMSRData
            // takes the previous emvEvent value before emvEvent is cleared.
            if (sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII && resData.Length > 10)
            {
                if (resData[4] == 0x00)
                {
                    if (resData[5] == 0x11 || resData[5] == 0x07) // success
                    {
                        IDT_Device.resetSDKStatus();
                        if (IDT_Device._ledStatus > 0)
                        {
                            IDT_Device.bypassCheck = true;
                            IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                            IDT_Device._ledStatus = 0;
                        }
                        processEMVWithMSRData = IDT_Device.emvEvent;
                        IDT_Device.emvEvent = false;
                        IDT_Device.cardSwiped = true;
                        if (resData[5] == 0x11 || resData[5] == 0x07)
                        {
                            // Any byte other than 0x06 at offset 6 means the frame already holds
                            // tag data. 0x07 reports CHIP_FALLBACK and 0x11 reports CHIP_RETAP.
                            // The tag list to fetch changes when the UNIPAYIII USB profile is in
                            // alternate mode.
                            if (resData[6] != 0x06)
                            {
                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK;
                                if (resData[5] == 0x11)
                                {
                                    cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_RETAP;
                                }
                                cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                                IDTTransactionData cTransData = null;
                                string tlvRead = "9F399F029F039F359F1E9A9C9F339F15";
                                if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB).isAlternate)
                                {
                                    tlvRead = "DF4ADF4BDF4CDF34";
                                }
                                IDT_Device.sharedController.emv_retrieveTransactionResult(Common.getByteArray(tlvRead), ref cTransData);
                                if (cTransData != null && cTransData.emv_unencryptedTags != null)
                                {
                                    // Combined tags are the frame bytes from offset 6, Length - 9
                                    // of them, followed by the tags fetched from the reader.
                                    // Example: a 30-byte frame contributes bytes 6..26, and the
                                    // last three bytes are left out.
                                    cTrans.emv_unencryptedTags = new byte[resData.Length - 9 + cTransData.emv_unencryptedTags.Length];
                                    Array.Copy(resData, 6, cTrans.emv_unencryptedTags, 0, resData.Length - 9);
                                    Array.Copy(cTransData.emv_unencryptedTags, 0, cTrans.emv_unencryptedTags, resData.Length - 9, cTransData.emv_unencryptedTags.Length);
                                }
                                else
                                {
                                    cTrans.emv_unencryptedTags = new byte[resData.Length - 9];
                                    Array.Copy(resData, 6, cTrans.emv_unencryptedTags, 0, cTrans.emv_unencryptedTags.Length);
                                }
                                IDT_Device.resetSDKStatus();
                                if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB).isAlternate)
                                {
                                    checkTTK(ref cTrans);
                                }
                                IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                                return;
                            }
                        }
                        // With 0x06 at offset 6 the frame holds swipe data. It starts at offset 7,
                        // or 8 for a retap, and is Length - 10 - retapOffset bytes long. Example:
                        // a 50-byte 0x07 frame yields 40 bytes from offsets 7..46.
                        int retapOffset = 0;
                        if (resData[5] == 0x11) retapOffset = 1;
                        byte[] msrData = new byte[resData.Length - 10 - retapOffset];
                        Array.Copy(resData, 7 + retapOffset, msrData, 0, msrData.Length);
                        // resData is replaced by a local copy of the extracted data. The rest of
                        // this path no longer touches the caller's array.
                        resData = new byte[msrData.Length];
                        cTrans.msr_rawData = new byte[msrData.Length];
                        Array.Copy(msrData, resData, resData.Length);
                        Array.Copy(msrData, cTrans.msr_rawData, cTrans.msr_rawData.Length);
                        // Bit 0x80 in the first data byte selects the enhanced-encryption parser;
                        // otherwise the plaintext layout is parsed.
                        if ((resData[0] & 0x80) == 0x80)
                        {
                            Common.parserEnhancedEncryptionMSRFormat(cTrans, resData);
                        }
                        else
                        {
                            parserPlaintextNGAMSRFormat(cTrans, resData);
                        }
                        // The result code and EMV Event are set after parsing, so they override
                        // whatever the parsers assigned.
                        cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK;
                        if (retapOffset == 1)
                        {
                            cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_RETAP;
                        }
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                        IDT_Device.resetSDKStatus();
                        IDTTransactionData cTransData2 = null;
                        string tlvRead2 = "9F399F029F039F359F1E9A9C9F339F15";
                        if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB).isAlternate)
                        {
                            tlvRead2 = "DF4ADF4BDF4CDF34DF4F";
                        }
                        // Unlike the tag-data path, fetched tags replace emv_unencryptedTags
                        // outright instead of being appended. If nothing comes back, the parsers'
                        // tags stay. In alternate mode DF4F is fetched as well.
                        IDT_Device.sharedController.emv_retrieveTransactionResult(Common.getByteArray(tlvRead2), ref cTransData2);
                        if (cTransData2 != null && cTransData2.emv_unencryptedTags != null)
                        {
                            cTrans.emv_unencryptedTags = new byte[cTransData2.emv_unencryptedTags.Length];
                            Array.Copy(cTransData2.emv_unencryptedTags, cTrans.emv_unencryptedTags, cTrans.emv_unencryptedTags.Length);
                        }
                        IDT_Device.resetSDKStatus();
                        if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB).isAlternate)
                        {
                            checkTTK(ref cTrans);
                        }
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        return;
                    }
                }
            }
            // For the ORIGA and VP3350 family, a frame of type 0x01 or 0x03 with 0x00 in byte 1 is
            // flagged as a swipe before the cancel tests below.
            switch (sender)
            {
                case IDT_DEVICE_Types.IDT_DEVICE_ORIGA:
                case IDT_DEVICE_Types.IDT_DEVICE_VP3350:
                case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_ORIGA:
                case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_VP3350:
                case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BT:
                case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BQ:
                case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BOTH:
                    if (resData.Length > 10)
                    {
                        if (resData[0] == 0x01 || resData[0] == 0x03)
                        {
                            if (resData[1] == 0x00)
                            {
                                IDT_Device.cardSwiped = true;
                            }
                        }
                    }
                    break;
            }

            // A cancel is a single NAK byte, or a 9-byte frame with NAK at offset 3 and 0x03 at
            // offset 5. If neither cardSwiped nor emvEvent is set, processing continues past this
            // block.
            if ((resData.Length == 1 && resData[0] == Common.NAK) || (resData.Length == 9 && resData[3] == Common.NAK && resData[5] == 0x03))    //cancel
            {
                // When the UNIPAYIII ICC LED is on, it is set to blink (2, 500), a card-removal
                // listener starts on a Task, and the EMV transaction is cancelled. bypassCheck is
                // set before each LED command in this file.
                if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII && IDT_Device._ledStatus > 0)
                {
                    IDT_Device.resetSDKStatus();
                    IDT_Device.bypassCheck = true;
                    IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                    IDT_Device._ledStatus = 2;
                    Task.Factory.StartNew(() =>
                    {
                        IDT_Device.sharedController.device_listenForCardRemoval();
                    });
                    IDT_Device.sendCallback(DeviceState.IDT_Device_ICCEvent, null, null, null, 0);
                    IDT_Device.sharedController.emv_cancelTransaction();
                }
                // A pending swipe takes priority over a pending EMV event: only one cancel
                // callback is sent per frame.
                if (IDT_Device.cardSwiped)
                {
                    IDT_Device.resetSDKStatus();
                    IDT_Device.sendCallback(DeviceState.IDT_Device_SwipeCardCanceled, null, null, null, 0);
                    IDT_Device.sharedController.msr_cancelMSRSwipe();
                    return;
                }
                else if (IDT_Device.emvEvent)
                {
                    IDT_Device.resetSDKStatus();
                    IDT_Device.sendCallback(DeviceState.IDT_Device_ICCEvent, null, null, null, 0);
                    IDT_Device.sharedController.emv_cancelTransaction();
                    return;
                }
            }
            // A single 0x83 byte during a swipe cancels the swipe and raises DataReceived with no
            // transaction data.
            if (resData.Length == 1 && resData[0] == (byte)0x83 && IDT_Device.cardSwiped)
            {
                IDT_Device.resetSDKStatus();
                if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII && IDT_Device._ledStatus > 0)
                {
                    IDT_Device.bypassCheck = true;
                    IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                    IDT_Device._ledStatus = 2;
                    Task.Factory.StartNew(() =>
                    {
                        IDT_Device.sharedController.device_listenForCardRemoval();
                    });
                }
                IDT_Device.sharedController.msr_cancelMSRSwipe();
                IDT_Device.sendCallback(DeviceState.IDT_Device_DataReceived, null, null, null, 0);
                return;
            }

            // The EMV branch handles every frame while emvEvent is set, and the swipe branch
            // handles frames while cardSwiped is set. Other frames fall to the contactless and
            // status decoding in the final else.
            if (IDT_Device.emvEvent)
            {
                // VP3300 and VP5300 frames hold the application code in byte 1 and a little-endian
                // length in bytes 2..3, minus 3 header bytes. TLV data starts at offset 4.
                // Example: bytes 2..3 = 0x40, 0x01 gives 64 + 256 - 3 = 317 bytes.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP5300) //contactless
                {
                    cTrans.isCTLS = 1;
                    cTrans.ctlsApplication = (CTLS_APPLICATION)Enum.ToObject(typeof(CTLS_APPLICATION), resData[1]);
                    byte[] trans = new byte[resData[2] + resData[3] * 256 - 3];
                    //strip off category, attribute, length
                    for (int i = 0; i < trans.Length; i++)
                    {
                        trans[i] = resData[4 + i];
                    }
                    Dictionary<string, string> processedUnencryptedTags = Common.processTLVUnencrypted(trans);
                    Common.processTLVStream(trans, ref cTrans);
                    string track1;
                    // Tags 1F11 and 1F12 hold track text as hex. It is turned back into bytes and
                    // decoded as UTF-8 before the length is taken.
                    if (processedUnencryptedTags.TryGetValue("1F11", out track1))
                    {
                        byte[] track1Bytes = Common.getByteArray(track1);
                        cTrans.msr_track1 = Encoding.UTF8.GetString(track1Bytes);
                        cTrans.msr_track1Length = cTrans.msr_track1.Length;
                    }
                    string track2;
                    if (processedUnencryptedTags.TryGetValue("1F12", out track2))
                    {
                        byte[] track2Bytes = Common.getByteArray(track2);
                        cTrans.msr_track2 = Encoding.UTF8.GetString(track2Bytes);
                        cTrans.msr_track2Length = cTrans.msr_track2.Length;
                        string[] tempTrack2 = cTrans.msr_track2.Split('=');
                        if (tempTrack2.Length > 1)
                        {
                            // Same service-character test as in the plaintext parser: '2' or '6'
                            // at index 4 after the first '=' gives iccPresent 1, anything else
                            // gives 2.
                            char c = tempTrack2[1][4];
                            if (c == '2' || c == '6')
                            {
                                cTrans.iccPresent = 1;
                            }
                            if (cTrans.iccPresent != 1)
                            {
                                cTrans.iccPresent = 2;
                            }
                        }
                    }
                    IDT_Device.emvEvent = false;
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;

                    byte[] code = null;
                    // The result code comes from a separate data command to the reader. In a
                    // 2-byte reply, byte 1 values 0x81, 0x82 and 0x84 are remapped to 0x03, 0x00
                    // and 0x04 before the enum conversion. Other replies are used as they are, and
                    // a failed command leaves the result code unset.
                    if (IDT_Device.sharedController.device_sendDataCommand("7E2601", true, ref code) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (code != null)
                        {
                            if (code.Length == 2)
                            {
                                if (code[1] == 0x81)
                                {
                                    code[1] = 0x03;
                                }
                                if (code[1] == 0x82)
                                {
                                    code[1] = 0x00;
                                }
                                if (code[1] == 0x84)
                                {
                                    code[1] = 0x04;
                                }
                            }

                            cTrans.emv_resultCode = (EMV_RESULT_CODE)Enum.ToObject(typeof(EMV_RESULT_CODE), code[1]);
                        }
                    }
                    IDT_Device.resetSDKStatus();
                    IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    return;
                }
                // Outside the Augusta protocol, frames that IDT_Device.IsEligible rejects end the
                // EMV event with an ICCNotify carrying DEVICE_INIT_SUCCESS.
                if (!IDT_Device.IsEligible(resData) && IDT_Device._protocolType != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA)
                {
                    IDT_Device.sendCallback(DeviceState.IDT_Device_ICCNotify, null, null, null, RETURN_CODE.RETURN_CODE_DEVICE_INIT_SUCCESS);
                    IDT_Device.emvEvent = false;
                    IDT_Device.resetSDKStatus();
                    return;
                }
                // ORIGA frames carry a status at offset 11, a big-endian payload length at offsets
                // 12..13 and the payload from 14. Every ORIGA path below returns. Example: a
                // status of 0x23 makes result 0xD00 + 0x23 = 0xD23.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_ORIGA)
                {
                    if (resData.Length > 13)
                    {
                        result = (RETURN_CODE)0xD00 + resData[11];
                    }
                    // A zero-length payload with a status other than 0x31 or 0x32 sends only an
                    // ICCNotify with the status. It is suppressed when _bypassCompletion is set.
                    if (resData[12] == 0x00 && resData[13] == 0x00 && resData[11] != 0x31 && resData[11] != 0x32)
                    {
                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDT_Device_ICCNotify, null, null, null, result);
                        }
                        IDT_Device.resetSDKStatus();
                        IDT_Device._bypassCompletion = false;
                        return;
                    }
                    // Status 0x30: when the payload's first byte is 0x08, an 8-byte enciphered PIN
                    // follows it. TLV parsing starts after the first payload byte, plus 8 more
                    // when the PIN is present. Example: payload length 30 with 0x08 gives PIN
                    // bytes 15..22 and 21 TLV bytes.
                    if (resData[11] == 0x30)
                    {
                        cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_ONL_APPROVED_BYISSUER_OFFLN;
                        int index = 1;
                        cTrans.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                        Array.Copy(resData, 14, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                        if (resData[14] == 0x08)
                        {
                            cTrans.emv_encipheredOnlinePIN = new byte[8];
                            Array.Copy(resData, 15, cTrans.emv_encipheredOnlinePIN, 0, 8);
                            index += 8;
                        }
                        if (index < cTrans.msr_rawData.Length)
                        {
                            byte[] tlv = new byte[cTrans.msr_rawData.Length - index];
                            Array.Copy(cTrans.msr_rawData, index, tlv, 0, tlv.Length);
                            Common.processTLVStream(tlv, ref cTrans);
                        }
                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                        }
                        else
                        {
                            IDTTransactionData cTrans2 = new IDTTransactionData();
                            cTrans2.Event = cTrans.Event;
                            cTrans2.emv_resultCode = cTrans.emv_resultCode;
                            IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans2, null, result);
                        }
                        IDT_Device._bypassCompletion = false;
                        IDT_Device.resetSDKStatus();
                        return;
                    }
                    // Statuses 0x31..0x36 each map to one result code, and some also set the
                    // advice and reversal flags. The whole payload is TLV data, with no prefix.
                    if (resData[11] == 0x31 || resData[11] == 0x32 || resData[11] == 0x33 || resData[11] == 0x34 || resData[11] == 0x35 || resData[11] == 0x36)
                    {
                        switch (resData[11])
                        {
                            case 0x31:
                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_ONL_APPROVED_BYTERMINAL_OFFLN;
                                break;
                            case 0x32:
                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_ONL_APPROVED_BYTERMINAL_ONL;
                                break;
                            case 0x33:
                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_ONL_APPROVED_BYISSUER_ONL_ISSUER_ADVICE;
                                cTrans.emv_hasAdvise = true;
                                break;
                            case 0x34:
                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_ONL_DECLINED_BYTERMINAL_ONL;
                                cTrans.emv_hasReversal = true;
                                break;
                            case 0x35:
                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_ONL_ERROR_BYTERMINAL_ONL_WITH_ADVICE;
                                cTrans.emv_hasAdvise = true;
                                cTrans.emv_hasReversal = true;
                                break;
                            case 0x36:
                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_ONL_DECLINED_BYTERMINAL_OFFLN;
                                break;
                            default:
                                break;
                        }
                        cTrans.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                        Array.Copy(resData, 14, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                        byte[] tlv = new byte[cTrans.msr_rawData.Length];
                        Array.Copy(cTrans.msr_rawData, tlv, tlv.Length);
                        Common.processTLVStream(tlv, ref cTrans);

                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                        }
                        else
                        {
                            IDTTransactionData cTrans2 = new IDTTransactionData();
                            cTrans2.Event = cTrans.Event;
                            cTrans2.emv_resultCode = cTrans.emv_resultCode;
                            IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans2, null, result);
                        }
                        IDT_Device._bypassCompletion = false;
                        IDT_Device.resetSDKStatus();
                        return;
                    }
                    // Statuses 0x00 and 0x23 with a first payload byte below 0xC0 hold three
                    // length-prefixed tracks followed by TLV data. The DF30 scan then sets the
                    // contactless state; under 0x23 it also replaces the result code.
                    if (resData[11] == 0x00 || resData[11] == 0x23)
                    {
                        if (resData[14] < 0xC0)
                        {
                            cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_MSD_SUCCESSFULL;
                            cTrans.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                            Array.Copy(resData, 14, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                            cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                            int index = 0;
                            char[] tempChar = null;
                            int length = cTrans.msr_rawData[index++];
                            if (length > 0)
                            {
                                cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                                tempChar = new char[length];
                                Array.Copy(cTrans.msr_rawData, index, tempChar, 0, length);
                                index += length;
                                cTrans.msr_track1Length = length;
                                cTrans.msr_track1 = new string(tempChar);
                            }
                            length = cTrans.msr_rawData[index++];
                            if (length > 0)
                            {
                                cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                                tempChar = new char[length];
                                Array.Copy(cTrans.msr_rawData, index, tempChar, 0, length);
                                index += length;
                                cTrans.msr_track2Length = length;
                                cTrans.msr_track2 = new string(tempChar);
                            }
                            length = cTrans.msr_rawData[index++];
                            if (length > 0)
                            {
                                cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                                tempChar = new char[length];
                                Array.Copy(cTrans.msr_rawData, index, tempChar, 0, length);
                                index += length;
                                cTrans.msr_track3Length = length;
                                cTrans.msr_track3 = new string(tempChar);
                            }

                            if (index < cTrans.msr_rawData.Length)
                            {
                                byte[] tlv = new byte[cTrans.msr_rawData.Length - index];
                                Array.Copy(cTrans.msr_rawData, index, tlv, 0, tlv.Length);
                                Common.processTLVStream(tlv, ref cTrans);

                                for (int i = 0; i < tlv.Length - 4; i++)
                                {
                                    if ((tlv[i] == (byte)0xDF && tlv[i + 1] == (byte)0x30 && tlv[i + 2] == (byte)0x01))
                                    {
                                        if (tlv[i + 3] == (byte)0x0C)   // CTLS Native.
                                        {
                                            if (resData[11] == (byte)0x23)
                                            {
                                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_SUCCESSFULL;
                                            }
                                            cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                        }
                                        else
                                        {
                                            if (resData[11] == (byte)0x23)
                                            {
                                                cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_MSD_SUCCESSFULL;
                                            }
                                            cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                                        }
                                        i = tlv.Length;
                                    }
                                }
                            }
                            if (!IDT_Device._bypassCompletion)
                            {
                                IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                            }
                            else
                            {
                                IDTTransactionData cTrans2 = new IDTTransactionData();
                                cTrans2.Event = cTrans.Event;
                                cTrans2.emv_resultCode = cTrans.emv_resultCode;
                                IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans2, null, result);
                            }
                            IDT_Device._bypassCompletion = false;
                            IDT_Device.resetSDKStatus();
                            return;
                        }
                    }
                    // A first payload byte of 0xC0 or more means that byte is skipped and the
                    // remaining length - 1 bytes are TLV data. Statuses 0x00 and 0x23 reach this
                    // test only when that byte is 0xC0 or more; other statuses not handled above
                    // also reach it.
                    if (resData[14] > 0xBF)
                    {
                        cTrans.msr_rawData = new byte[resData[12] * 256 + resData[13] - 1];
                        Array.Copy(resData, 15, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                        Common.processTLVStream(cTrans.msr_rawData, ref cTrans);
                        if (cTrans != null && cTrans.emv_unencryptedTags != null && cTrans.emv_unencryptedTags.Length != 0) {
                            Dictionary<string, string> processedUnencryptedTags = Common.processTLVUnencrypted(cTrans.emv_unencryptedTags);
                            if (processedUnencryptedTags != null)
                            {
                                string encryptedData = "";
                                // DFEE23 holds a wrapped encrypted swipe block as a hex string.
                                // Its first 3 and last 3 bytes are dropped before the enhanced
                                // parser. Example: a 40-byte value gives 34 bytes from offset 3.
                                processedUnencryptedTags.TryGetValue("DFEE23", out encryptedData);
                                if (encryptedData != null && encryptedData.Length > 6)
                                {
                                    byte[] encryTLV = Common.getByteArray(encryptedData);
                                    byte[] temp = new byte[encryTLV.Length - 6];
                                    Array.Copy(encryTLV, 3, temp, 0, temp.Length);
                                    Common.parserEnhancedEncryptionMSRFormat(cTrans, temp);
                                }
                                string attributeS = "";
                                processedUnencryptedTags.TryGetValue("DFEE26", out attributeS);
                                if (attributeS != null && attributeS.Length > 0)
                                {
                                    attributeByte = Common.getByteArray(attributeS)[0];
                                }
                                IDTTransactionData.setTransactionAttributes(attributeByte, ref cTrans);
                            }
                        }
                        // This path reports MSR and clears the flags but does not call
                        // resetSDKStatus or look at _bypassCompletion.
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                        IDT_Device.cardSwiped = false;
                        IDT_Device.emvEvent = false;
                        return;
                    }
                    // Any remaining ORIGA status is reported as CHIP_OR_CTLS_FAILED. The first
                    // payload byte is a transaction error code that chooses the detail layout.
                    cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_OR_CTLS_FAILED;
                    cTrans.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                    Array.Copy(resData, 14, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                    int idx = 0;
                    cTrans.emv_transaction_Error_Code = (TRANS_ERROR_CODE)cTrans.msr_rawData[idx++];
                    // For a card communication error, the next four bytes form a big-endian
                    // extended status, followed by the application error function and state bytes.
                    // Example: 00 00 01 02 gives 0x0102 = 258.
                    if (cTrans.emv_transaction_Error_Code == TRANS_ERROR_CODE.RESULT_TRANS_CARD_COMM_ERROR)
                    {
                        int tmp = cTrans.msr_rawData[idx++] << 24;
                        tmp += cTrans.msr_rawData[idx++] << 16;
                        tmp += cTrans.msr_rawData[idx++] << 8;
                        tmp += cTrans.msr_rawData[idx++];
                        cTrans.emv_ESC = (EXTENDED_STATUS_CODES)tmp;
                        cTrans.emv_appErrorFn = (CEMV_APP_ERROR_FN)cTrans.msr_rawData[idx++];
                        cTrans.emv_appErrorState = (CEMV_APP_ERROR_STATE)cTrans.msr_rawData[idx++];
                        cTrans.isCTLS = 2;
                        cTrans.iccPresent = 1;
                    }
                    else
                    {
                        // For other errors the payload continues with SW1, SW2 and the RF state,
                        // then optional TLV data, which gets the same DF30 contactless scan as
                        // above.
                        cTrans.SW1 = cTrans.msr_rawData[idx++];
                        cTrans.SW2 = cTrans.msr_rawData[idx++];
                        cTrans.emv_RF_State = (RF_STATE)cTrans.msr_rawData[idx++];
                        if (idx < cTrans.msr_rawData.Length)
                        {
                            byte[] tlv = new byte[cTrans.msr_rawData.Length - idx];
                            Array.Copy(cTrans.msr_rawData, idx, tlv, 0, tlv.Length);
                            Common.processTLVStream(tlv, ref cTrans);

                            for (int i = 0; i < tlv.Length - 4; i++)
                            {
                                if ((tlv[i] == (byte)0xDF && tlv[i + 1] == (byte)0x30 && tlv[i + 2] == (byte)0x01))
                                {
                                    if (tlv[i + 3] == (byte)0x0C)   // CTLS Native.
                                    {
                                        if (resData[11] == (byte)0x23)
                                        {
                                            cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_SUCCESSFULL;
                                        }
                                        cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                    }
                                    else
                                    {
                                        if (resData[11] == (byte)0x23)
                                        {
                                            cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_MSD_SUCCESSFULL;
                                        }
                                        cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                                    }
                                    i = tlv.Length;
                                }
                            }
                        }
                    }
                    if (!IDT_Device._bypassCompletion)
                    {
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
                    }
                    else
                    {
                        IDTTransactionData cTrans2 = new IDTTransactionData();
                        cTrans2.Event = cTrans.Event;
                        cTrans2.emv_resultCode = cTrans.emv_resultCode;
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans2, null, result);
                    }
                    IDT_Device._bypassCompletion = false;
                    IDT_Device.resetSDKStatus();
                    return;
                }
                // For these senders the frame holds a result in bytes 4..5, big-endian, and
                // attributes in byte 6, shifted by 8 under the Augusta protocol. attributeByte is
                // reset first, so a short frame gets 0 rather than a stale value.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII || sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE || sender == IDT_DEVICE_Types.IDT_DEVICE_ORIGA || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA || sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY_III_BQ || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                {
                    attributeByte = 0;
                    if (resData.Length > 6)
                    {
                        result = (RETURN_CODE)Enum.ToObject(typeof(RETURN_CODE), resData[4] * 256 + resData[5]);
                        attributeByte = resData[6];
                    }

                    // A NAK at offset 3 ends the EMV event with an ICCNotify carrying the decoded
                    // result, then cancels the transaction on the reader.
                    if (resData[3] == Common.NAK)
                    {
                        IDT_Device.emvEvent = false;
                        IDT_Device.sendCallback(DeviceState.IDT_Device_ICCNotify, null, null, null, result);
                        IDT_Device.resetSDKStatus();
                        IDT_Device.sharedController.emv_cancelTransaction();
                        return;
                    }

                    int offset = 0;
                    if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA)
                    {
                        offset = 8;
                        result = (RETURN_CODE)Enum.ToObject(typeof(RETURN_CODE), resData[10] * 256 + resData[11]);
                        attributeByte = resData[14];
                    }

                    // Here a cleared bit 0x01 means the chip is present, so iccPresent becomes 1
                    // and a set bit gives 2. A cleared bit 0x02 means NGA; otherwise the type
                    // stays BDK.
                    if ((resData[6 + offset] & 0x01) == 0x00)   //Check ICC flag
                    {
                        cTrans.iccPresent = 1;
                    }
                    if (cTrans.iccPresent != 1)
                    {
                        cTrans.iccPresent = 2;
                    }

                    cTrans.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK;
                    if ((resData[6 + offset] & 0x02) == 0x00)
                    {
                        cTrans.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_NGA;
                    }
                    IDTTransactionData.setTransactionAttributes(resData[6 + offset], ref cTrans);
                    IDT_Device.emvEvent = false;
                    // By default the tag data is everything except a 7-byte header and a 3-byte
                    // trailer. Under the Augusta protocol the length comes from bytes 12..13 minus
                    // 1, and a negative result drops the frame after a status reset.
                    int length = resData.Length - 10;
                    if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA)
                    {
                        length = resData[12] * 256 + resData[13] - 1;
                        if (length < 0)
                        {
                            IDT_Device.resetSDKStatus();
                            return;
                        }
                    }
                    bool hasMACed = false;
                    // For the Augusta sender, the tag data starts at offset 12 and its length is
                    // little-endian in bytes 10..11. A MAC is present when the little-endian total
                    // in bytes 8..9 exceeds that length by exactly 32. Example: 96 total with 64
                    // of tags gives a 16-byte MAC and a 10-byte KSN after the tags.
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                    {
                        offset = 5;
                        length = resData[11] * 256 + resData[10];
                        hasMACed = resData[9] * 256 + resData[8] - length == 32;
                    }
                    // Lengths over 2000 are rejected with a status reset before any buffer is
                    // allocated.
                    if (length > 2000)
                    {
                        IDT_Device.resetSDKStatus();
                        return;
                    }
                    byte[] tag = new byte[length];
                    Array.Copy(resData, 7 + offset, tag, 0, tag.Length);
                    if (hasMACed)
                    {
                        cTrans.mac = new byte[16];
                        // The MAC starts 2 bytes after the tag data and its KSN starts 20 bytes
                        // after it.
                        Array.Copy(resData, 7 + offset + tag.Length + 2, cTrans.mac, 0, 16);
                        cTrans.macKSN = new byte[10];
                        Array.Copy(resData, 7 + offset + tag.Length + 20, cTrans.macKSN, 0, 10);
                    }
                    // The tag bytes are also kept on IDT_Device._tagQueue, which is then parsed
                    // into cTrans.
                    IDT_Device._tagQueue = new byte[tag.Length];
                    Array.Copy(tag, IDT_Device._tagQueue, tag.Length);
                    Common.processTLVStream(IDT_Device._tagQueue, ref cTrans);
                    EMV_RESULT_CODE eRes = EMV_RESULT_CODE.EMV_RESULT_CHIP_OR_CTLS_FAILED;
                    bool hasContainerTag = false;
                    if (cTrans.emv_unencryptedTags != null && cTrans.emv_unencryptedTags.Length > 4)
                    {
                        Dictionary<string, string> tempDictionary = Common.processTLVUnencrypted(cTrans.emv_unencryptedTags);
                        if (tempDictionary != null)
                        {
                            string tempResultCode = "";
                            // A 4-hex-digit DFEE25 value overrides the result from the frame
                            // header. Bit 0x0200 sets reversal and bit 0x0100 sets advice, and the
                            // code is masked with 0xFD1F. Example: "0323" gives reversal and
                            // advice, and code 0x0103.
                            tempDictionary.TryGetValue("DFEE25", out tempResultCode);
                            if (tempResultCode != null && tempResultCode.Length == 4)
                            {
                                int resultCodeValue = Int32.Parse(tempResultCode, System.Globalization.NumberStyles.HexNumber);
                                cTrans.emv_hasReversal = ((resultCodeValue & 0x0200) == 0x0200);
                                cTrans.emv_hasAdvise = ((resultCodeValue & 0x0100) == 0x0100);
                                eRes = (EMV_RESULT_CODE)Enum.ToObject(typeof(EMV_RESULT_CODE), (resultCodeValue & 0xFD1F));
                                hasContainerTag = true;
                            }
                            string encryptedData = "";
                            tempDictionary.TryGetValue("DFEE23", out encryptedData);
                            if (encryptedData != null && encryptedData.Length > 6)
                            {
                                byte[] encryTLV = Common.getByteArray(encryptedData);
                                byte[] temp = new byte[encryTLV.Length - 6];
                                Array.Copy(encryTLV, 3, temp, 0, temp.Length);
                                Common.parserEnhancedEncryptionMSRFormat(cTrans, temp);
                            }
                            string attributeS = "";
                            tempDictionary.TryGetValue("DFEE26", out attributeS);
                            if (attributeS != null && attributeS.Length > 0)
                            {
                                attributeByte = Common.getByteArray(attributeS)[0];
                            }
                        }
                    }
                    // Without DFEE25, non-Augusta protocols take the code from bytes 4..5, with
                    // advice and reversal from bits 0x01 and 0x02 of byte 4. Under the Augusta
                    // protocol, only bit 0x01 or 0x08 of byte 14 upgrades the failure default to
                    // CHIP_SUCCESSFULL.
                    if (!hasContainerTag)
                    {
                        if (IDT_Device._protocolType != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_AUGUSTA)
                        {
                            eRes = (EMV_RESULT_CODE)(Enum.ToObject(typeof(EMV_RESULT_CODE), (resData[4] & 0xFF) << 8 | (resData[5] & 0xFF)));
                            if (resData[4] > 0x00)
                            {
                                cTrans.emv_hasAdvise = (resData[4] & 0x01) == 0x01;
                                cTrans.emv_hasReversal = (resData[4] & 0x02) == 0x02;
                            }
                        }
                        else
                        {
                            if ((resData[14] & 0x01) == 0x01 || (resData[14] & 0x08) == 0x08)
                            {
                                eRes = EMV_RESULT_CODE.EMV_RESULT_CHIP_SUCCESSFULL;
                            }
                        }
                    }
                    cTrans.emv_resultCode = eRes;
                    IDT_Device.emvEvent = false;
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                    // A fallback in alternate mode refetches tags into cTrans by reference, then
                    // sets Event and the result code again, because the call may have replaced the
                    // object. The fallback callback does not look at _bypassCompletion.
                    if (eRes == EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK)
                    {
                        if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB).isAlternate)
                        {
                            string tlvRead = "DF4ADF4BDF4CDF34";
                            IDT_Device.sharedController.emv_retrieveTransactionResult(Common.getByteArray(tlvRead), ref cTrans);
                            cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                            cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK;
                            checkTTK(ref cTrans);
                        }
                        IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        IDT_Device.resetSDKStatus();
                        return;
                    }
                    else if (eRes == EMV_RESULT_CODE.EMV_RESULT_CHIP_REQUIRE_AUTHENTICATION && IDT_Device._autoAuthenticate)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            threadAuthenticate();
                        });
                        return;
                    }
                    else
                    {
                        // A UNIPAYIII with its ICC LED on and a result other than success or
                        // require-authentication sets the LED blinking and starts listening for
                        // card removal on a Task.
                        if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII && IDT_Device._ledStatus > 0 &&
                            eRes != EMV_RESULT_CODE.EMV_RESULT_CHIP_SUCCESSFULL && eRes != EMV_RESULT_CODE.EMV_RESULT_CHIP_REQUIRE_AUTHENTICATION)
                        {
                            IDT_Device.bypassCheck = true;
                            IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                            IDT_Device._ledStatus = 2;
                            Task.Factory.StartNew(() =>
                            {
                                IDT_Device.sharedController.device_listenForCardRemoval();
                            });
                        }
                        if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB).isAlternate)
                        {
                            checkTTK(ref cTrans);
                        }
                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        }
                        else
                        {
                            IDTTransactionData cTrans2 = new IDTTransactionData();
                            cTrans2.Event = cTrans.Event;
                            cTrans2.emv_resultCode = cTrans.emv_resultCode;
                            IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans2, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        }
                        IDT_Device._bypassCompletion = false;
                        IDT_Device.resetSDKStatus();
                        return;
                    }
                }
            }
            else if (IDT_Device.cardSwiped)
            {
                // During a swipe, Augusta frames are passed whole to the enhanced-encryption
                // parser. msr_rawData is the caller's array itself, not a copy.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                {
                    cTrans.msr_rawData = resData;
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                    Common.parserEnhancedEncryptionMSRFormat(cTrans, resData);
                }
                else if (sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE || sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII)
                {
                    // For SHUTTLE and UNIPAYIII swipes, Event is MSR unless processEMVWithMSRData
                    // asks for EMV. The UNIPAYIII ICC LED is switched off before any error test.
                    cTrans.msr_rawData = resData;
                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                    if (processEMVWithMSRData)
                    {
                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                    }
                    IDT_Device.resetSDKStatus();
                    if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII && IDT_Device._ledStatus > 0)
                    {
                        IDT_Device.bypassCheck = true;
                        IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                        IDT_Device._ledStatus = 0;
                    }
                    // Short error frames are recognised by length: 9 bytes with NAK at offset 3, 3
                    // bytes with NAK at offset 0, or 10 bytes with NAK at offset 4. The 16-bit
                    // error code follows the NAK. Only the 10-byte form keeps cardSwiped set and
                    // sends no transaction data.
                    if (resData.Length == 9)
                    {
                        if (Common.NAK == resData[3])
                        {
                            IDT_Device.cardSwiped = false;
                            IDT_Device.sendCallback(DeviceState.IDT_Device_ICCNotify, null, cTrans, null, (RETURN_CODE)Enum.ToObject(typeof(RETURN_CODE), resData[4] * 256 + resData[5]));
                            IDT_Device.resetSDKStatus();
                            return;
                        }
                    }
                    else if (resData.Length == 3)
                    {
                        if (Common.NAK == resData[0])
                        {
                            IDT_Device.cardSwiped = false;
                            IDT_Device.sendCallback(DeviceState.IDT_Device_ICCNotify, null, cTrans, null, (RETURN_CODE)Enum.ToObject(typeof(RETURN_CODE), resData[1] * 256 + resData[2]));
                            IDT_Device.resetSDKStatus();
                            return;
                        }
                    }
                    else if (resData.Length == 10)
                    {
                        if (Common.NAK == resData[4])
                        {
                            IDT_Device.sendCallback(DeviceState.IDT_Device_ICCNotify, null, null, null, (RETURN_CODE)Enum.ToObject(typeof(RETURN_CODE), resData[5] * 256 + resData[6]));
                            IDT_Device.resetSDKStatus();
                            return;
                        }
                    }
                    else if (sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII)
                    {
                        // A UNIPAYIII frame longer than 10 bytes without ACK at offset 3 has its
                        // Length - 6 bytes from offset 3 passed to the enhanced parser.
                        if (!hasCheckDataKeyResp)
                        {
                            if (resData.Length > 10 && resData[3] != Common.ACK)
                            {
                                byte[] temp2 = new byte[resData.Length - 6];
                                Array.Copy(resData, 3, temp2, 0, temp2.Length);
                                Common.parserEnhancedEncryptionMSRFormat(cTrans, temp2);
                            }
                            else
                            {
                                // Otherwise raw data is Length - 16 bytes from offset 13, and the
                                // parsed block is Length - 7 bytes from offset 4. Example: a
                                // 40-byte frame gives 24 raw bytes and a 33-byte block. Bit 0x80
                                // of the block's first byte chooses the parser.
                                cTrans.msr_rawData = new byte[resData.Length - 16];
                                Array.Copy(resData, 13, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                                byte[] temp = new byte[resData.Length - 7];
                                Array.Copy(resData, 4, temp, 0, temp.Length);
                                if ((temp[0] & 0x80) == 0x80)
                                {
                                    Common.parserEnhancedEncryptionMSRFormat(cTrans, temp);
                                }
                                else
                                {
                                    parserPlaintextNGAMSRFormat(cTrans, temp);
                                }
                            }
                        }
                        else if (resData.Length > 10 && IDT_Device.isMSREncryptionEnabled && IDT_Device.isCheckDataKeyExist)
                        {
                            byte[] temp = new byte[resData.Length];
                            Array.Copy(resData, 0, temp, 0, temp.Length);
                            Common.parserEnhancedEncryptionMSRFormat(cTrans, temp);
                        }
                        else
                        {
                            cTrans.msr_rawData = new byte[resData.Length - 9];
                            Array.Copy(resData, 9, cTrans.msr_rawData, 0, cTrans.msr_rawData.Length);
                            byte[] temp = new byte[resData.Length];
                            Array.Copy(resData, 0, temp, 0, temp.Length);
                            if ((temp[0] & 0x80) == 0x80)
                            {
                                Common.parserEnhancedEncryptionMSRFormat(cTrans, temp);
                            }
                            else
                            {
                                parserPlaintextNGAMSRFormat(cTrans, temp);
                            }
                        }
                    }
                    else
                    {
                        // A SHUTTLE frame that ends in 0x0D and does not start with 0x00 gets a
                        // 0x00 byte put in front. It is then parsed as a plaintext swipe, and the
                        // copy replaces resData, so the caller's array is untouched.
                        if (resData[resData.Length - 1] == 0x0D && resData[0] != 0x00)
                        {
                            byte[] tempData = (byte[])resData.Clone();
                            resData = new byte[tempData.Length + 1];
                            System.Buffer.BlockCopy(tempData, 0, resData, 1, tempData.Length);
                            resData[0] = 0x00;
                        }
                        if (resData[0] == 0x00)
                        {
                            parserUniPayPlaintextMSRFormat(cTrans, resData);
                        }
                        else if ((resData[0] & 0x04) == 0x04)
                        {
                            byte[] tempTest = new byte[resData.Length - 1];
                            for (int i = 0; i < tempTest.Length; i++)
                            {
                                tempTest[i] = resData[i + 1];
                            }
                            if (!IDT_Device.IsEligible(tempTest))
                            {
                                cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_UNKNOWN;
                            }
                            else
                            {
                                parserUniPayEncryptionMSRFormat(cTrans, resData);
                            }
                        }
                    }
                }
            }
            else
            {
                // When neither flag is set, frames from the contactless-capable senders with
                // header 0x01 0x00 are decoded in one of three layouts. Byte 2 holds the
                // application code.
                switch (sender)
                {
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA:
                    case IDT_DEVICE_Types.IDT_DEVICE_VP3350:
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BT:
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BQ:
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BOTH:
                    case IDT_DEVICE_Types.IDT_DEVICE_VP3300:
                    case IDT_DEVICE_Types.IDT_DEVICE_VP5300:
                    case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_ORIGA:
                    case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_VP3350:
                    case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_VP3300:
                        if (resData.Length > 10)
                        {
                            if (resData[0] == 0x01 || resData[0] == 0x03)
                            {
                                if (resData[1] == 0x00)
                                {
                                    // Layout one has FF EE 12 at offsets 4..6. Byte 3 gives
                                    // attributes: bit 0x01 means PASS_THRU, otherwise NATIVE, and
                                    // bit 0x02 means BDK, otherwise NGA. The TLV data is Length -
                                    // 6 bytes from offset 4.
                                    if (resData[0] == 0x01 && resData[1] == 0x00 && resData[4] == 0xFF && resData[5] == 0xEE && resData[6] == 0x12)
                                    {
                                        cTrans.ctlsApplication = (CTLS_APPLICATION)Enum.ToObject(typeof(CTLS_APPLICATION), resData[2]);
                                        if ((resData[3] & 0x01) == 0x01)
                                        {
                                            cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                                        }
                                        if (cTrans.isCTLS != (int)CTLS_STATE.PASS_THRU)
                                        {
                                            cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                        }
                                        cTrans.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_NGA;
                                        if ((resData[3] & 0x02) == 0x02)
                                        {
                                            cTrans.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK;
                                        }
                                        Common.processTLVStream(Common.subBytes(resData, 4, resData.Length - 6), ref cTrans);
                                        IDTTransactionData.setTransactionAttributes(resData[3], ref cTrans);
                                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                                    }
                                    else if (resData[0] == 0x01 && resData[1] == 0x00 && resData[3] > 31)
                                    {
                                        cTrans.ctlsApplication = (CTLS_APPLICATION)Enum.ToObject(typeof(CTLS_APPLICATION), resData[2]);
                                        if (cTrans.ctlsApplication != CTLS_APPLICATION.CTLS_APP_APPLE_PAY) { 
                                            cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                                        }
                                        if (cTrans.isCTLS != (int)CTLS_STATE.PASS_THRU)
                                        {
                                            cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                        }
                                        string[] tracks = Common.byteToString(resData, 3, resData.Length - 5).Split(';');
                                       
                                        if (tracks.Count() > 0)
                                        {
                                            cTrans.msr_track1 = tracks[0];
                                            cTrans.msr_track1Length = cTrans.msr_track1.Length;
                                        }
                                        if (tracks.Count() > 1)
                                        {
                                            cTrans.msr_track2 = @";" + tracks[1];
                                            cTrans.msr_track2Length = cTrans.msr_track2.Length;
                                            if (cTrans.msr_track2Length > 0)
                                            {
                                                string[] tempTrack2 = cTrans.msr_track2.Split('=');
                                                if (tempTrack2.Length > 1)
                                                {
                                                    char c = tempTrack2[1][4];
                                                    if (c == '2' || c == '6')
                                                    {
                                                        cTrans.iccPresent = 1;
                                                    }
                                                    if (cTrans.iccPresent != 1)
                                                    {
                                                        cTrans.iccPresent = 2;
                                                    }

                                                }
                                            }
                                        }
                                        cTrans.msr_rawData = new byte[resData.Length];
                                        Array.Copy(resData, cTrans.msr_rawData, resData.Length);
                                        cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                                    }
                                    else
                                    {
                                        cTrans.ctlsApplication = (CTLS_APPLICATION)Enum.ToObject(typeof(CTLS_APPLICATION), resData[2]);
                                        if (cTrans.ctlsApplication != CTLS_APPLICATION.CTLS_APP_APPLE_PAY)
                                        {
                                            cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                                        }
                                        if (cTrans.isCTLS != (int)CTLS_STATE.PASS_THRU)
                                        {
                                            cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                        }
                                        // Layout three has a big-endian length in bytes 3..4 and
                                        // data from offset 5, so length + 5 is where the data
                                        // ends. A SHUTTLE device type overrides isCTLS with
                                        // NOT_SUPPORT.
                                        int length = resData[3] * 256 + resData[4];
                                        int index = 5;
                                        if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE)
                                        {
                                            cTrans.isCTLS = (int)CTLS_STATE.NOT_SUPPORT;
                                        }

                                        cTrans.msr_rawData = Common.subBytes(resData, index, length);
                                        if (length > 0)
                                        {
                                            // Track 1 and track 2 are each prefixed by a one-byte
                                            // length. Track 2 runs the same service-character test
                                            // on the text after '='.
                                            int trackLen = resData[index++];
                                            cTrans.msr_track1Length = trackLen;
                                            if (trackLen > 0)
                                            {
                                                cTrans.msr_track1 = Common.byteToString(resData, index, trackLen);
                                                index += trackLen;
                                            }
                                            if (index < length + 5)
                                            {
                                                trackLen = resData[index++];
                                                cTrans.msr_track2Length = trackLen;
                                                if (trackLen > 0)
                                                {
                                                    cTrans.msr_track2 = Common.byteToString(resData, index, trackLen);
                                                    string[] tempTrack2 = cTrans.msr_track2.Split('=');

                                                    if (tempTrack2.Length > 1)
                                                    {
                                                        char c = tempTrack2[1][4];
                                                        if (c == '2' || c == '6')
                                                        {
                                                            cTrans.iccPresent = 1;
                                                        }
                                                        if (cTrans.iccPresent != 1)
                                                        {
                                                            cTrans.iccPresent = 2;
                                                        }
                                                    }
                                                    index += trackLen;
                                                }
                                            }
                                            if (index < length + 5)
                                            {
                                                // A 0x01 marker byte introduces a clearing record.
                                                // The byte after it is skipped, then a BER length
                                                // follows: 0x81 takes the next byte and 0x82 the
                                                // next two, big-endian. Example: 0x82 0x01 0x05
                                                // gives 261. Only the unencrypted tags of the record
                                                // are kept.
                                                if (resData[index++] == 0x01)
                                                {
                                                    index++;
                                                    int dataLength = resData[index++];
                                                    if (dataLength == 0x81)
                                                    {
                                                        dataLength = resData[index++];
                                                    }
                                                    if (dataLength == 0x82)
                                                    {
                                                        dataLength = resData[index++] * 256 + resData[index++];
                                                    }
                                                    Dictionary<string, Dictionary<string, string>> tempClear = Common.processTLV(Common.subBytes(resData, index, dataLength));
                                                    Dictionary<string, string> tempClear2;
                                                    tempClear.TryGetValue("unencrypted", out tempClear2);
                                                    cTrans.emv_clearingRecord = Common.encodeTags(tempClear2);
                                                    index += dataLength;
                                                }
                                            }
                                            if (index < length + 5)
                                            {
                                                // Everything from here up to the last 2 bytes of the
                                                // frame is TLV data. A FFEE01 tag whose nested DF30
                                                // is present and not "00" forces CTLS_NATIVE.
                                                Common.processTLVStream(Common.subBytes(resData, index, resData.Length - 2 - index), ref cTrans);
                                                Dictionary<string, string> cardTags = null;
                                                if (cTrans != null && cTrans.emv_unencryptedTags != null)
                                                {
                                                    cardTags = Common.processTLVUnencrypted(cTrans.emv_unencryptedTags);
                                                }
                                                if (cardTags != null)
                                                {
                                                    string vasInfo = "";
                                                    cardTags.TryGetValue("FFEE01", out vasInfo);
                                                    if (vasInfo != null)
                                                    {
                                                        Dictionary<string, string> VASResult = Common.processTLVUnencrypted(Common.getByteArray(vasInfo));
                                                        if (VASResult != null)
                                                        {
                                                            VASResult.TryGetValue("DF30", out vasInfo);
                                                            if (vasInfo != null)
                                                            {
                                                                if (!vasInfo.Equals("00"))
                                                                {
                                                                    cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                // A second switch decodes status frames that start with the bytes 0x56 0x69 0x56
                // 0x4F and have 0x02 at offset 10. It runs after the first switch, but frames that
                // start with 0x01 never match this header.
                switch (sender)
                {
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA:
                    case IDT_DEVICE_Types.IDT_DEVICE_VP3350:
                    case IDT_DEVICE_Types.IDT_DEVICE_VP3300:
                    case IDT_DEVICE_Types.IDT_DEVICE_VP5300:
                    case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_ORIGA:
                    case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_VP3350:
                    case IDT_DEVICE_Types.IDT_DEVICE_BBPOS_VP3300:
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BT:
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BQ:
                    case IDT_DEVICE_Types.IDT_DEVICE_ORIGA_BOTH:
                    case IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE:
                    case IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE_BT:
                        if (resData.Length > 10)
                        {
                            if (resData[0] == 0x56 && resData[1] == 0x69 && resData[2] == 0x56 && resData[3] == 0x4F && resData[10] == 0x02)
                            {
                                // The status at offset 11 gives result 0xC00 + status, or success
                                // for 0x00. Example: 0x23 gives 0xC23. Statuses 0x00, 0x30, 0x23,
                                // 0x57 and 0x0A each set a result code, and SHUTTLE with 0x01
                                // reports a user cancel.
                                byte errCode = resData[11];
                                result = (RETURN_CODE)0xC00 + errCode;
                                if (errCode == 0x00)
                                {
                                    result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                }
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE && errCode == 0x01)
                                {
                                    cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_USER_CANCEL;
                                }
                                if (errCode == 0x00)
                                {
                                    cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_MSD_SUCCESSFULL;
                                }
                                if (errCode == 0x30)
                                {
                                    cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_SUCCESSFULL;
                                }
                                if (errCode == 0x23 || errCode == 0x57)
                                {
                                    cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_OR_CTLS_FAILED;
                                }
                                if(errCode == 0x0A)
                                {
                                    cTrans.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CHIP_PRESENT_ERROR;
                                }
                                // The payload length is in bytes 12..13 and the payload starts at
                                // offset 14, so length + 14 bounds it. msr_rawData takes
                                // everything from offset 14 except the last 2 bytes.
                                int length = resData[12] * 256 + resData[13];
                                int index = 14;
                                cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR;
                                if (processEMVWithMSRData)
                                {
                                    cTrans.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV;
                                }
                                if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE)
                                {
                                    cTrans.isCTLS = (int)CTLS_STATE.NOT_SUPPORT;
                                }
                                cTrans.msr_rawData = Common.subBytes(resData, 14, resData.Length - 16);
                                if (length > 0)
                                {
                                    switch (errCode)
                                    {
                                        case 0x00:
                                        case 0x35:
                                        case 0x57:
                                        case 0x0A:
                                            // For these statuses, FF EE 12 or FF EE 1F at offsets
                                            // 15..17, or DF EE at offsets 15..16, means a tag
                                            // stream follows an attribute byte at offset 14.
                                            // Otherwise the data is read as length-prefixed
                                            // tracks.
                                            if (resData[15] == 0xFF && resData[16] == 0xEE && (resData[17] == 0x12 || resData[17] == 0x1F) || resData[15] == 0xDF && resData[16] == 0xEE)
                                            {
                                                if ((resData[14] & 0x01) == 0x01)
                                                {
                                                    cTrans.isCTLS = (int)CTLS_STATE.PASS_THRU;
                                                }
                                                if (cTrans.isCTLS != (int)CTLS_STATE.PASS_THRU)
                                                {
                                                    cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                                }
                                                IDTTransactionData.setTransactionAttributes(resData[14], ref cTrans);
                                                int tlvIndex = 15;
                                                int tlvLength = 0;
                                                Dictionary<string, string> tempDic = null;
                                                int tempTag;
                                                byte[] tempTagBytes = null;
                                                // The loop walks tags until 3 bytes before the end.
                                                // A 0x01 byte starts a clearing record; otherwise a
                                                // 0x00 pad byte is skipped. getNextTag returns 0, 1
                                                // or 2, and the tag bytes are appended to the
                                                // unencrypted, encrypted or masked set to match.
                                                while (tlvIndex < resData.Length - 3)
                                                {
                                                    if (resData[tlvIndex] == 0x01)
                                                    {
                                                        tempTag = Common.getNextTag(resData, tlvIndex, ref tempDic, ref tlvLength);
                                                        cTrans.emv_clearingRecord = Common.encodeTags(tempDic);
                                                        tlvIndex += tlvLength;
                                                    }
                                                    else
                                                    {
                                                        if (resData[tlvIndex] == 0x00)
                                                        {
                                                            tlvIndex++;
                                                        }
                                                        tempTag = Common.getNextTag(resData, tlvIndex, ref tempDic, ref tlvLength);
                                                        tempTagBytes = Common.encodeTags(tempDic);
                                                        tlvIndex += tlvLength;
                                                        switch (tempTag)
                                                        {
                                                            case 0:     // Unencrypted
                                                                cTrans.emv_unencryptedTags = Common.combineByteArrays(cTrans.emv_unencryptedTags, tempTagBytes);
                                                                break;
                                                            case 1:     // Encrypted
                                                                cTrans.emv_encryptedTags = Common.combineByteArrays(cTrans.emv_encryptedTags, tempTagBytes);
                                                                break;
                                                            case 2:     // Masked
                                                                cTrans.emv_maskedTags = Common.combineByteArrays(cTrans.emv_maskedTags, tempTagBytes);
                                                                break;
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                            // In the track layout, the application code is read
                                            // from offset 10 and the tracks, clearing record and
                                            // TLV data follow the same rules as the contactless
                                            // layout above. Each missing part ends the case with
                                            // break.
                                            cTrans.ctlsApplication = (CTLS_APPLICATION)Enum.ToObject(typeof(CTLS_APPLICATION), resData[10]);
                                            int track1Length = resData[index++];
                                            cTrans.msr_track1Length = track1Length;
                                            if (track1Length > 0)
                                            {
                                                cTrans.msr_track1 = Common.byteToString(resData, index, track1Length);
                                                index += track1Length;
                                            }
                                            int track2Length;
                                            if (index < length + 14)
                                            {
                                                track2Length = resData[index++];
                                                cTrans.msr_track2Length = track2Length;
                                                if (track2Length > 0)
                                                {
                                                    cTrans.msr_track2 = Common.byteToString(resData, index, track2Length);
                                                    string[] tempTrack2 = cTrans.msr_track2.Split('=');
                                                    if (tempTrack2.Length > 1)
                                                    {
                                                        char c = tempTrack2[1][4];
                                                        if (c == '2' || c == '6')
                                                        {
                                                            cTrans.iccPresent = 1;
                                                        }
                                                        if (cTrans.iccPresent != 1)
                                                        {
                                                            cTrans.iccPresent = 2;
                                                        }
                                                    }
                                                    index += track2Length;
                                                }
                                            }
                                            if (index < length + 14)
                                            {
                                                if (resData[index++] == 0x01)
                                                {
                                                    index++;
                                                    int dataLength = resData[index++];
                                                    if (dataLength == 0x81)
                                                    {
                                                        dataLength = resData[index++];
                                                    }
                                                    if (dataLength == 0x82)
                                                    {
                                                        dataLength = resData[index++] * 256 + resData[index++];
                                                    }
                                                    Dictionary<string, Dictionary<string, string>> tempClear = Common.processTLV(Common.subBytes(resData, index, dataLength));
                                                    Dictionary<string, string> tempClear2;
                                                    tempClear.TryGetValue("unencrypted", out tempClear2);
                                                    cTrans.emv_clearingRecord = Common.encodeTags(tempClear2);
                                                    index += dataLength;
                                                }
                                            }
                                            if (index >= length + 14)
                                            {
                                                break;
                                            }
                                            Common.processTLVStream(Common.subBytes(resData, index, resData.Length - 2 - index), ref cTrans);
                                            Dictionary<string, string> cardTags = null;
                                            if (cTrans != null && cTrans.emv_unencryptedTags != null)
                                            {
                                                cardTags = Common.processTLVUnencrypted(cTrans.emv_unencryptedTags);
                                            }
                                            if (cardTags == null)
                                            {
                                                break;
                                            }
                                            string vasInfo = "";
                                            cardTags.TryGetValue("FFEE01", out vasInfo);
                                            if (vasInfo == null)
                                            {
                                                break;
                                            }
                                            Dictionary<string, string> VASResult = Common.processTLVUnencrypted(Common.getByteArray(vasInfo));
                                            if (VASResult == null)
                                            {
                                                break;
                                            }
                                            VASResult.TryGetValue("DF30", out vasInfo);
                                            if (vasInfo == null || vasInfo.Equals("00"))
                                            {
                                                break;
                                            }
                                            cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                            break;
                                        // Any other status is an error: result becomes 0x3000 +
                                        // status, for example 0x3001 for 0x01. When length is over
                                        // 3, the error code, SW1, SW2 and RF state come first. Any
                                        // bytes past those four are TLV data.
                                        default:
                                            errCode = resData[11];
                                            length = resData[12] * 256 + resData[13];
                                            index = 14;
                                            result = (RETURN_CODE)0x3000 + errCode;
                                            if (errCode == 0x00)
                                            {
                                                result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                            }
                                            if (length > 3)
                                            {
                                                cTrans.msr_errorCode = resData[index++];
                                                cTrans.SW1 = resData[index++];
                                                cTrans.SW2 = resData[index++];
                                                cTrans.emv_rfStateCode = resData[index++];
                                            }
                                            if (length <= 4)
                                            {
                                                break;
                                            }
                                            Common.processTLVStream(Common.subBytes(resData, index, length - 4), ref cTrans);
                                            Dictionary<string, string> errorCardTags = null;
                                            if (cTrans != null && cTrans.emv_unencryptedTags != null)
                                            {
                                                errorCardTags = Common.processTLVUnencrypted(cTrans.emv_unencryptedTags);

                                            }
                                            if (errorCardTags != null)
                                            {
                                                string errorVasInfo = "";
                                                errorCardTags.TryGetValue("FFEE01", out errorVasInfo);
                                                if (errorVasInfo != null)
                                                {
                                                    Dictionary<string, string> errorVASResult = Common.processTLVUnencrypted(Common.getByteArray(errorVasInfo));
                                                    if (errorVASResult != null)
                                                    {
                                                        errorVASResult.TryGetValue("DF30", out errorVasInfo);
                                                        if (errorVasInfo != null && !errorVasInfo.Equals("00"))
                                                        {
                                                            cTrans.isCTLS = (int)CTLS_STATE.CTLS_NATIVE;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // Every frame that no branch above returned on ends here with a status reset and one
            // StartTransaction callback. An unrecognised frame is therefore reported as an empty
            // transaction with the current result.
            IDT_Device.resetSDKStatus();

            // checkTTK runs before the DFEE23 and DFEE26 handling, so in alternate mode those tags
            // are read from its rewritten tag set.
            if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.INTERFACE_TYPE_USB).isAlternate)
            {
                checkTTK(ref cTrans);
            }
            if (cTrans != null && cTrans.emv_unencryptedTags != null && cTrans.emv_unencryptedTags.Length != 0)
            {
                Dictionary<string, string> processedUnencryptedTags = Common.processTLVUnencrypted(cTrans.emv_unencryptedTags);
                if (processedUnencryptedTags != null)
                {
                    string encryptedData = "";
                    processedUnencryptedTags.TryGetValue("DFEE23", out encryptedData);
                    // As in the ORIGA swipe path, a DFEE23 value loses 3 bytes at each end before
                    // the enhanced parser fills the track fields.
                    if (encryptedData != null && encryptedData.Length > 6)
                    {
                        byte[] encryTLV = Common.getByteArray(encryptedData);
                        byte[] temp = new byte[encryTLV.Length - 6];
                        Array.Copy(encryTLV, 3, temp, 0, temp.Length);
                        Common.parserEnhancedEncryptionMSRFormat(cTrans, temp);
                    }
                    string attributeS = "";
                    processedUnencryptedTags.TryGetValue("DFEE26", out attributeS);
                    if (attributeS != null && attributeS.Length > 0)
                    {
                        attributeByte = Common.getByteArray(attributeS)[0];
                    }
                    // When no DFEE26 tag is present, the attributes come from attributeByte as
                    // left by this or an earlier frame.
                    IDTTransactionData.setTransactionAttributes(attributeByte, ref cTrans);
                }
            }


            // Both flags are cleared after the callback, so the handler sees them still set while
            // it runs.
            IDT_Device.sendCallback(DeviceState.IDT_Device_StartTransaction, null, cTrans, null, result);
            IDT_Device.cardSwiped = false;
            IDT_Device.emvEvent = false;
        }

        /*
         * private static void checkTTK(ref IDTTransactionData cData)
         * 
         * replace tags with processing tags if required.
         */
        private static void checkTTK(ref IDTTransactionData cData)
        {
            // A null object is left alone. For any other object the masked tags are cleared before
            // the Event test, so MSR data also loses them.
            if (cData == null)
            {
                return;
            }

            // Remove all masked tags from final output data.
            cData.emv_maskedTags = null;

            if (cData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR) //No need for TTK if MSR, just return.
            {
                return;
            }

            // Only EMV events are rewritten; any Event other than MSR or EMV is returned with just
            // the masked tags removed.
            if (cData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV)
            {
                bool tags9F39Sent = false;
                // The dictionaries start empty, so the TryGetValue calls below work even when the
                // tag byte arrays are null.
                Dictionary<string, string> unencryptedTags = new Dictionary<string, string>();
                Dictionary<string, string> encryptedTags = new Dictionary<string, string>();
                Dictionary<string, string> newTags = new Dictionary<string, string>();

                if (cData.emv_unencryptedTags != null) { 
                    unencryptedTags = Common.processTLVUnencrypted(cData.emv_unencryptedTags);//processed tlvs
                }

                if (cData.emv_encryptedTags != null)
                {
                    encryptedTags = Common.processTLVUnencrypted(cData.emv_encryptedTags);//processed tlvs
                }

                // A DFEE26 tag updates the shared attributeByte before the attributes are applied
                // to cData.
                string attributeS = "";
                unencryptedTags.TryGetValue("DFEE26", out attributeS);
                if (attributeS != null && attributeS.Length > 0)
                {
                    attributeByte = Common.getByteArray(attributeS)[0];
                }
                IDTTransactionData.setTransactionAttributes(attributeByte, ref cData);

                // A retap keeps only DF4A and DF4C when they are non-empty, DF4B, and DF34. A DF34
                // shorter than 5 hex characters, or a missing one, is replaced by the firmware
                // version string converted to hex. If the firmware version is empty, DF34 is left
                // out.
                if (cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CHIP_RETAP)
                {
                    string tempData = "";
                    if (unencryptedTags.TryGetValue("DF4A", out tempData))//contact
                    {
                        if (tempData != null && tempData.Length > 0)
                            newTags.Add("DF4A", tempData);
                    }
                    if (unencryptedTags.TryGetValue("DF4C", out tempData))//contact
                    {
                        if (tempData != null && tempData.Length > 0)
                            newTags.Add("DF4C", tempData);
                    }
                    if (unencryptedTags.TryGetValue("DF4B", out tempData))//contact
                    {
                        newTags.Add("DF4B", tempData);
                    }

                    if (unencryptedTags.TryGetValue("DF34", out tempData))//contact
                    {
                        if (tempData.Length < 5)
                        {
                            string tempFirmware = "";
                            IDT_Device.sharedController.device_getFirmwareVersion(ref tempFirmware);
                            if (tempFirmware != null && tempFirmware.Length > 0)
                            {
                                newTags.Add("DF34", Common.stringToHexString(tempFirmware));
                            }
                        }
                        else
                        {
                            newTags.Add("DF34", tempData);
                        }
                    }
                    else
                    {
                        string tempFirmware = "";
                        IDT_Device.sharedController.device_getFirmwareVersion(ref tempFirmware);
                        if (tempFirmware != null && tempFirmware.Length > 0)
                        {
                            newTags.Add("DF34", Common.stringToHexString(tempFirmware));
                        }
                    }
                }
                else
                {
                    // Every other EMV result gets a fixed list of tags added in a fixed order.
                    // Each missing tag is added with an empty value. Tag 57 is the only one read
                    // from the encrypted set. Dictionary.Add throws on a repeated key, so each key
                    // may appear only once in this list.
                    string tempData = "";
                    if (encryptedTags.TryGetValue("57", out tempData))
                    {
                        newTags.Add("57", tempData);
                    }
                    else
                    {
                        newTags.Add("57", "");
                    }
                    if (unencryptedTags.TryGetValue("DF4A", out tempData))
                    {
                        newTags.Add("DF4A", tempData);
                    }
                    else
                    {
                        newTags.Add("DF4A", "");
                    }
                    if (unencryptedTags.TryGetValue("DF4C", out tempData))
                    {
                        // A DF4C value containing "cccc" is rewritten one character at a time: 'c'
                        // becomes "2a" and any other character d becomes "3" followed by d.
                        // Example: "12cc" becomes "31322a2a".
                        if (tempData.Contains("cccc"))
                        {
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();

                            foreach (char c in tempData)
                            {
                                if (c == 'c') sb.Append("2a");
                                else
                                {
                                    sb.Append('3');
                                    sb.Append(c);
                                }
                            }
                            newTags.Add("DF4C", sb.ToString());
                        }
                        else
                        {
                            newTags.Add("DF4C", tempData);
                        }
                    }
                    else
                    {
                        newTags.Add("DF4C", "");
                    }
                    if (unencryptedTags.TryGetValue("84", out tempData))
                    {
                        newTags.Add("84", tempData);
                    }
                    else
                    {
                        newTags.Add("84", "");
                    }
                    // A 9F39 value starting with "0" becomes "0510"; any other present value
                    // becomes "9010" and sets tags9F39Sent. A missing 9F39 is added as "9010" only
                    // for CHIP_FALLBACK, and is otherwise left out entirely, unlike the other
                    // tags.
                    if (unencryptedTags.TryGetValue("9F39", out tempData))
                    {
                        if (tempData.StartsWith("0"))
                        {
                            newTags.Add("9F39", "0510");
                        }
                        else
                        {
                            newTags.Add("9F39", "9010");
                            tags9F39Sent = true;
                        }
                    }
                    else if (cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK)
                    {
                        newTags.Add("9F39", "9010");
                    }
                    if (unencryptedTags.TryGetValue("5F34", out tempData))
                    {
                        newTags.Add("5F34", tempData);
                    }
                    else
                    {
                        newTags.Add("5F34", "");
                    }
                    if (unencryptedTags.TryGetValue("9F27", out tempData))
                    {
                        newTags.Add("9F27", tempData);
                    }
                    else
                    {
                        newTags.Add("9F27", "");
                    }
                    if (unencryptedTags.TryGetValue("9F02", out tempData))
                    {
                        newTags.Add("9F02", tempData);
                    }
                    else
                    {
                        newTags.Add("9F02", "");
                    }
                    if (unencryptedTags.TryGetValue("9F03", out tempData))
                    {
                        newTags.Add("9F03", tempData);
                    }
                    else
                    {
                        newTags.Add("9F03", "");
                    }
                    if (unencryptedTags.TryGetValue("9F34", out tempData))
                    {
                        newTags.Add("9F34", tempData);
                    }
                    else
                    {
                        newTags.Add("9F34", "");
                    }
                    if (unencryptedTags.TryGetValue("9F35", out tempData))
                    {
                        newTags.Add("9F35", tempData);
                    }
                    else
                    {
                        newTags.Add("9F35", "");
                    }
                    if (unencryptedTags.TryGetValue("9F1E", out tempData))
                    {
                        newTags.Add("9F1E", tempData);
                    }
                    else
                    {
                        newTags.Add("9F1E", "");
                    }
                    // 9F53, DF4D and 9F15 are always written with fixed values, whatever the card
                    // returned.
                    newTags.Add("9F53", "52");
                    if (unencryptedTags.TryGetValue("9F09", out tempData))
                    {
                        newTags.Add("9F09", tempData);
                    }
                    else
                    {
                        newTags.Add("9F09", "");
                    }
                    if (unencryptedTags.TryGetValue("9F41", out tempData))
                    {
                        newTags.Add("9F41", tempData);
                    }
                    else
                    {
                        newTags.Add("9F41", "");
                    }
                    newTags.Add("DF4D", "0500005000");
                    if (unencryptedTags.TryGetValue("9F26", out tempData))
                    {
                        newTags.Add("9F26", tempData);
                    }
                    else
                    {
                        newTags.Add("9F26", "");
                    }
                    if (unencryptedTags.TryGetValue("9F10", out tempData))
                    {
                        newTags.Add("9F10", tempData);
                    }
                    else
                    {
                        newTags.Add("9F10", "");  //Iss App Data
                    }
                    if (unencryptedTags.TryGetValue("82", out tempData))
                    {
                        newTags.Add("82", tempData);
                    }
                    else
                    {
                        newTags.Add("82", "");
                    }
                    if (unencryptedTags.TryGetValue("9F36", out tempData))
                    {
                        newTags.Add("9F36", tempData);
                    }
                    else
                    {
                        newTags.Add("9F36", "");  //Application Transaction Counter
                    }
                    if (unencryptedTags.TryGetValue("9F37", out tempData))
                    {
                        newTags.Add("9F37", tempData);
                    }
                    else
                    {
                        newTags.Add("9F37", "");
                    }
                    if (unencryptedTags.TryGetValue("95", out tempData))
                    {
                        newTags.Add("95", tempData);
                    }
                    else
                    {
                        newTags.Add("95", "");
                    }
                    if (unencryptedTags.TryGetValue("9A", out tempData))
                    {
                        newTags.Add("9A", tempData);
                    }
                    else
                    {
                        newTags.Add("9A", "");
                    }
                    if (unencryptedTags.TryGetValue("9C", out tempData))
                    {
                        newTags.Add("9C", tempData);
                    }
                    else
                    {
                        newTags.Add("9C", "");
                    }
                    if (unencryptedTags.TryGetValue("9F33", out tempData))
                    {
                        newTags.Add("9F33", tempData);
                    }
                    else
                    {
                        newTags.Add("9F33", "");
                    }
                    newTags.Add("9F15", "0000");

                    if (unencryptedTags.TryGetValue("DF21", out tempData))
                    {
                        newTags.Add("DF21", tempData);
                    }
                    else
                    {
                        newTags.Add("DF21", "");
                    }
                    // DF4F is "03" for CHIP_FALLBACK. Otherwise the card's value is used, with an
                    // empty or missing value becoming "00".
                    if(cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK)
                    {
                        newTags.Add("DF4F", "03");
                    }
                    else if (unencryptedTags.TryGetValue("DF4F", out tempData))
                    {
                        if (tempData.Length == 0)
                        {
                            tempData = "00";
                        }
                        newTags.Add("DF4F", tempData);
                    }
                    else
                    {
                        tempData = "00";
                        newTags.Add("DF4F", tempData);
                    }
                    if (unencryptedTags.TryGetValue("9F07", out tempData))
                    {
                        newTags.Add("9F07", tempData);
                    }
                    else
                    {
                        newTags.Add("9F07", "");
                    }
                    if (unencryptedTags.TryGetValue("5F25", out tempData))
                    {
                        newTags.Add("5F25", tempData);
                    }
                    else
                    {
                        newTags.Add("5F25", "");
                    }
                    if (unencryptedTags.TryGetValue("5F24", out tempData))
                    {
                        newTags.Add("5F24", tempData);
                    }
                    else
                    {
                        newTags.Add("5F24", "");
                    }
                    if (unencryptedTags.TryGetValue("5F28", out tempData))
                    {
                        newTags.Add("5F28", tempData);
                    }
                    else
                    {
                        newTags.Add("5F28", "");
                    }
                    // DF4B, empty if missing, is added only when 9F39 took the "9010" branch from
                    // a present tag or when the result is CHIP_FALLBACK or CHIP_RETAP.
                    if (tags9F39Sent || cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK ||
                        cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CHIP_RETAP)
                    {
                        if (unencryptedTags.TryGetValue("DF4B", out tempData))
                        {
                            newTags.Add("DF4B", tempData);
                        }
                        else
                        {
                            newTags.Add("DF4B", "");
                        }
                    }
                    // DF34 follows the same firmware substitution rule as the retap branch.
                    if (unencryptedTags.TryGetValue("DF34", out tempData))
                    {
                        if (tempData.Length < 5)
                        {
                            string tempFirmware = "";
                            IDT_Device.sharedController.device_getFirmwareVersion(ref tempFirmware);
                            if (tempFirmware != null && tempFirmware.Length > 0)
                            {
                                newTags.Add("DF34", Common.stringToHexString(tempFirmware));
                            }
                        }
                        else
                        {
                            newTags.Add("DF34", tempData);
                        }
                    }
                    else
                    {
                        string tempFirmware = "";
                        IDT_Device.sharedController.device_getFirmwareVersion(ref tempFirmware);
                        if (tempFirmware != null && tempFirmware.Length > 0)
                        {
                            newTags.Add("DF34", Common.stringToHexString(tempFirmware));
                        }
                    }
                }

                // Rewritten EMV data is always reported as BDK-encrypted contact data with a chip
                // present. The encrypted tags are dropped, and the new tag set replaces the
                // unencrypted tags.
                cData.isCTLS = 2;
                cData.iccPresent = 1;
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK;
                cData.emv_encryptedTags = null;
                cData.emv_unencryptedTags = Common.encodeTagsNoSort(newTags);
            }
        }

    }
}
