/*
 * Static wrappers that turn SDK calls into device command frames and send them through
 * IDTechSDK.IDTechComm.sendCommand, or through the current comm object's insertCommand while that
 * object listens for EMV data. Each reply is mapped to an IDTechSDK.RETURN_CODE, and any payload
 * comes back through ref parameters. A reply led by ACK carries its data after the first byte. A
 * NAK reply of 3 or 6 bytes carries a device code in its next two bytes, and a 2-byte NAK carries
 * a one-byte UART error that is added to IDG_UART_ERROR_CODE. Firmware loading copies the caller's
 * image into a static field and runs on a background task that reports only through
 * IDT_Device.sendFirmwareUpdateCallback and the IDT_Device.firmwareUpdate flag. device_startRKI
 * alternates HTTP requests to a key server with device commands, linking them through
 * IDTechComm._lastResponse and the IDTechComm.inRKI flag, which changes how
 * device_sendDataCommand_ext reads replies.
 */
using System;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Net;
using System.Security.Cryptography;
using IDTechSDK;

namespace Augusta_device
{
    /// <summary>
    /// Every member is static, so the fields below (firmwareFile, _file, _fileName) are shared by
    /// every caller in the process and by any background task started from here.
    /// </summary>
    class IDTech_device
    {
        /// <summary>
        /// Pulls a value out of JSON text without a parser by splitting it on double quotes. The
        /// first segment whose upper-cased text starts with the upper-cased tag marks the key, and
        /// the next segment that does not start with ':', ',' or a space is returned. Example:
        /// {"Result":"OK"} splits into {, Result, :, OK, }, so tag Result yields OK. Returns null
        /// for a null or empty json or tag, or when nothing qualifying follows the match.
        /// </summary>
        private static string getJsonValue(string json, string tag)
        {
            if (json == null || json.Length == 0)
                return null;

            if (tag == null || tag.Length == 0)
                return null;

            // Only quoted values can be found. For {"Code":12,"X":"y"} the segment after Code is
            // :12, which starts with ':' and is skipped, so tag Code returns X, the next quoted
            // token.
            string[] jsons = json.Split('"');
            bool found = false;

            foreach (string s in jsons)
            {
                // This runs before the key test, so once the key has matched, each later segment
                // is checked as a candidate value and separator segments such as : and , are
                // passed over.
                if (found && !s.StartsWith(":") && !s.StartsWith(",") && !s.StartsWith(" "))
                    return s;

                // The match is a case-insensitive prefix test on any quoted token, key or value,
                // so tag Command also matches a segment named Command4. The first matching token
                // in the text wins, and later matches are not looked at once found is set.
                if (!found && s.ToUpper().StartsWith(tag.ToUpper()))
                    found = true;
            }

            return null;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of text with SHA-256 and renders the 32-byte digest as 64
        /// lowercase hex characters. A null text makes Encoding.GetBytes throw
        /// ArgumentNullException.
        /// </summary>
        public static String getHashSha256(string text)
        {
            string hash = "";
            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text);
            var sha256 = new SHA256Managed();
            byte[] hashValue = sha256.ComputeHash(textBytes);

            foreach (byte x in hashValue)
            {
                // The {0:x2} format pads every byte to exactly two lowercase digits, so byte 0x0A
                // becomes 0a rather than a, and the result length is always twice the digest
                // length.
                hash += String.Format("{0:x2}", x);
            }

            return hash;
        }

        /// <summary>
        /// Reads the product name and file version from the version resource of the assembly this
        /// code is running in and formats them as "&lt;product&gt;, Version &lt;version&gt;"
        /// followed by CRLF. If the resource lacks either field, FileVersionInfo returns null and
        /// string.Format leaves that slot empty.
        /// </summary>
        public static string DLL_Version()
        {
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return string.Format("{0}, Version {1}\r\n", productName, version);
        }

        public static IDTechSDK.RETURN_CODE device_getBootloaderVersion(ref string version)
        {
            bool checkResponse = false;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 1500);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            IDTechSDK.Common.pause(2000);

            return device_getFirmwareVersion(ref version);
        }

        /// <summary>
        /// Sends the fixed bytes 784601 with reply checking on and a 1500 ms timeout, then returns
        /// every byte after the leading ACK as ASCII text in version. version is written only on
        /// success; on any failure the caller's value is left as it was. updateFirmwareNGA sends
        /// the same 784601 bytes and reads fields at fixed offsets of that reply.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getFirmwareVersion(ref string version)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("784601");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 1500);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // Success needs ACK as the first byte plus at least one data byte. The first byte is
            // read before the length is tested, so this relies on sendCommand handing back a
            // non-empty array whenever it reports success.
            if (response[0] != IDTechSDK.Common.ACK || response.Length < 2)
            {
                // A NAK reply of 3 or 6 bytes carries a 16-bit code in bytes 1 and 2, high byte
                // first. For example, NAK 0x01 0x02 becomes code 0x0102, which is 258. The extra
                // bytes of a 6-byte reply are ignored.
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                // A 2-byte NAK reply carries a one-byte UART error that is added to
                // IDG_UART_ERROR_CODE. Any other non-success shape, including a bare one-byte ACK,
                // falls through to DEVICE_RESPONSE_NULL.
                if (response.Length == 2 && response[0] == IDTechSDK.Common.NAK)
                {
                    return (IDTechSDK.RETURN_CODE)(IDTechSDK.Common.IDG_UART_ERROR_CODE + response[1]);
                }
                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            // Copies bytes 1 through Length-1, dropping only the ACK. An ACK followed by five
            // bytes gives a five-character string, and Encoding.ASCII turns any byte above 0x7F
            // into '?'.
            byte[] value = new byte[response.Length - 1];
            for (int i = 0; i < response.Length - 1; i++)
            {
                value[i] = response[i + 1];
            }
            version = Encoding.ASCII.GetString(value);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;


            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL)
        {
            // Only indexes 1 through 6 inclusive pass; 0 and 7 both return INVALID_DATA. A null or
            // empty merchantID is rejected the same way, and both checks run before any command
            // work.
            if (index < 1 || index > 6)
            {
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            }
            if (merchantID == null || merchantID.Length == 0)
            {
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            }
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_getMerchantRecord(int index, ref byte[] record)
        {
            // Uses the same 1 through 6 index range as device_setMerchantRecord and rejects
            // anything else with INVALID_DATA.
            if (index < 1 || index > 6)
            {
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            }
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            record = new byte[response[13]];
            Array.Copy(response, 14, record, 0, record.Length);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_getTransactionResults(ref IDTechSDK.IDTTransactionData results)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            if (IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true) == RETURN_CODE.RETURN_CODE_DO_SUCCESS && response[11] == 0x0B)
            {
                cmd = IDTechSDK.Common.grsiP2Command(0x03, 0x00);
                IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);
            }

            if (response.Length == 1 && response[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;

            if (response[11] != IDTechSDK.Common.SUCCESS && response[11] != 0x23)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            if (response[12] == 0 && response[13] == 0)
                return IDTechSDK.RETURN_CODE.NO_TRANSACTION_FOUND;

            if (response[14] == 0 || (response[14] > 0 && response[15] == 'B'))
            {
                byte[] result = new byte[response[12] * 256 + response[13]];
                Array.Copy(response, 14, result, 0, result.Length);
                int index = 0;


                int length = result[index++];

                results.msr_track1Length = length;
                if (length > 0)
                {
                    char[] track1 = new char[length];
                    System.Array.Copy(result, index, track1, 0, track1.Length);
                    index += length;
                    results.msr_track1 = new string(track1);
                }

                length = result[index++];
                results.msr_track2Length = length;
                if (length > 0)
                {
                    char[] track2 = new char[length];
                    System.Array.Copy(result, index, track2, 0, track2.Length);
                    index += length;
                    results.msr_track2 = new string(track2);
                }


                if (result[index++] > 0)
                {
                    byte[] tlv = new byte[result.Length - index - 2];
                    Array.Copy(result, index, tlv, 0, tlv.Length);
                    IDTechSDK.Common.processTLVStream(tlv, ref results);
                }
            }
            else
            {
                byte[] result = new byte[response[12] * 256 + response[13] - 1];
                Array.Copy(response, 15, result, 0, result.Length);
                IDTechSDK.IDTTransactionData.setTransactionAttributes(response[14], ref results);
                IDTechSDK.Common.processTLVStream(result, ref results);
            }

            results.Event = IDTechSDK.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA;
            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public static IDTechSDK.RETURN_CODE device_setBurstMode(byte mode)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType());
            if (comm != null)
            {
                if (comm.burstMode && comm.autoPoll && mode == 0)
                {
                    IDTechSDK.Profile.pauseListen();
                    comm.burstMode = false;
                    IDTechSDK.Profile.resumeListen();
                    return rt;
                }
                else if (!comm.burstMode && comm.autoPoll && mode == 1)
                {
                    IDTechSDK.Profile.pauseListen();
                    comm.burstMode = true;
                    IDTechSDK.Profile.resumeListen();
                    return rt;
                }
                else
                {
                    if (mode == 1)
                        comm.burstMode = true;
                    else
                        comm.burstMode = false;
                }
            }

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_setPollMode(byte mode)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType());
            if (comm != null)
            {
                if (comm.burstMode && comm.autoPoll && mode == 1)
                {
                    IDTechSDK.Profile.pauseListen();
                    comm.autoPoll = false;
                    IDTechSDK.Profile.resumeListen();
                    return rt;
                }
                else if (comm.burstMode && !comm.autoPoll && mode == 0)
                {
                    IDTechSDK.Profile.pauseListen();
                    comm.autoPoll = true;
                    IDTechSDK.Profile.resumeListen();
                    return rt;
                }
                else
                {
                    if (mode == 0)
                        comm.autoPoll = true;
                    else
                        comm.autoPoll = false;
                }
            }

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_sendBeep(int time)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, time*100+1000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                if (response.Length == 2 && response[0] == IDTechSDK.Common.NAK)
                {
                    return (IDTechSDK.RETURN_CODE)(IDTechSDK.Common.IDG_UART_ERROR_CODE + response[1]);
                }
                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_getVersion(byte version, ref string response)
        {
            byte[] response1 = new byte[1];
            byte[] cmd = new byte[1];
            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response1, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response1[0] != IDTechSDK.Common.ACK || response1.Length < 2)
            {
                if (response1.Length == 3 || response1.Length == 6)
                {
                    if (response1[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response1[1] << 8) + response1[2]);
                    }
                }
                if (response1.Length == 2 && response1[0] == IDTechSDK.Common.NAK)
                {
                    return (IDTechSDK.RETURN_CODE)(IDTechSDK.Common.IDG_UART_ERROR_CODE + response1[1]);
                }
                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            byte[] value = new byte[response1.Length - 1];
            for (int i = 0; i < response1.Length - 1; i++)
            {
                value[i] = response1[i + 1];
            }
            response = Encoding.ASCII.GetString(value);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_setUID(string UID, int keyType, ref IDTechSDK.SpectrumInfo info)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            // UID must be exactly 16 characters and keyType must be 0, 1 or 2, or INVALID_DATA is
            // returned. A null UID throws NullReferenceException on .Length before any check can
            // return.
            if (UID.Length != 16)
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            if (keyType < 0 || keyType > 2)
                return IDTechSDK.RETURN_CODE.INVALID_DATA;

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);
            return rt;
        }

        static string deviceType = "";
        /// <summary>
        /// Firmware image shared between device_updateDeviceFirmware, which stores a private copy
        /// here, and the background updateFirmwareNGA task. That task reads header fields and block
        /// data from this array at fixed offsets. Because the field is static, a later call
        /// replaces the array while an earlier task may still be reading it.
        /// </summary>
        private static byte[] firmwareFile = null;
        private static void updateFirmwareIDG()
        {
            int pass = 0;
            string[] firmwareDelimiters = { "\r\n", "\n" };
            string[] firmwareArray = System.Text.Encoding.UTF8.GetString(firmwareFile).Split(firmwareDelimiters, StringSplitOptions.None);

            foreach (var s in firmwareArray)
            {
                if (s.StartsWith("SEND:025669564F746563683200C714"))
                {
                    pass++;
                }
            }

            bool hasChecksum = true;
            int checkSum = 0;
            if (pass == 0)
            {
                foreach (var s in firmwareArray)
                {
                    if (s.StartsWith("SEND:5669564F746563683200C714"))
                    {
                        pass++;
                    }
                }

                if (pass > 0)
                {
                    hasChecksum = false;
                    checkSum = 1;
                }
            }

            if (pass == 0)
            {
                //send notification to user of bad .bin file
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_Device._deviceType, null, RETURN_CODE.INVALID_BIN_FILE);
                return;
            }

            byte[][] plainArray = new byte[pass][];
            byte[] auth = null;
            byte[] mac = null;
            byte[] password = null;
            string tempString;
            byte[] tempByte;
            int tempInt;
            int index = 0;

            for (int x = 0; x < firmwareArray.Length; x++)
            {
                if (firmwareArray[x].StartsWith("SEND:025669564F746563683200C714") || firmwareArray[x].StartsWith("SEND:5669564F746563683200C714"))
                {
                    tempString = firmwareArray[x].Substring(5);
                    tempByte = IDTechSDK.Common.getByteArray(tempString);
                    tempInt = tempByte[13] * 256 + tempByte[14];
                    plainArray[index] = new byte[2 + tempInt + 14];
                    if (hasChecksum)
                    {
                        int j = 0;
                        int i = 1;
                        while (j < plainArray[index].Length)
                        {
                            if (i % 64 != 0)
                                plainArray[index][j++] = tempByte[i];
                            i++;
                        }
                    }
                    else
                    {
                        Array.Copy(tempByte, plainArray[index], plainArray[index].Length);
                    }

                    index++;
                }
                else if (firmwareArray[x].StartsWith("SEND:025669564F746563683200C713") || firmwareArray[x].StartsWith("SEND:5669564F746563683200C713"))
                {
                    tempString = firmwareArray[x].Substring(5);
                    tempByte = IDTechSDK.Common.getByteArray(tempString);
                    tempInt = tempByte[13] * 256 + tempByte[14];
                    auth = new byte[2 + tempInt + 14];
                    if (hasChecksum)
                    {
                        int j = 0;
                        int i = 1;
                        while (j < auth.Length)
                        {
                            if (i % 64 != 0)
                                auth[j++] = tempByte[i];
                            i++;
                        }
                    }
                    else
                    {
                        Array.Copy(tempByte, auth, auth.Length);
                    }
                }
                else if (firmwareArray[x].StartsWith("SEND:015669564F746563683200C712") || firmwareArray[x].StartsWith("SEND:5669564F746563683200C712"))
                {
                    tempString = firmwareArray[x].Substring(5);
                    tempByte = IDTechSDK.Common.getByteArray(tempString);
                    tempInt = tempByte[13] * 256 + tempByte[14];
                    mac = new byte[2 + tempInt + 14];
                    Array.Copy(tempByte, 1 - checkSum, mac, 0, mac.Length);
                }
                else if (firmwareArray[x].StartsWith("SEND:015669564F746563683200C715") || firmwareArray[x].StartsWith("SEND:5669564F746563683200C715"))
                {
                    tempString = firmwareArray[x].Substring(5);
                    tempByte = IDTechSDK.Common.getByteArray(tempString);
                    tempInt = tempByte[13] * 256 + tempByte[14];
                    password = new byte[2 + tempInt + 14];
                    Array.Copy(tempByte, 1 - checkSum, password, 0, password.Length);

                }
            }

            byte[] notificationCallback = { 0, 0, (byte)((plainArray.Length - 2 >> 8) & 0xFF), (byte)((plainArray.Length - 2) & 0xFF) };

            RETURN_CODE rt = RETURN_CODE.INVALID_BIN_FILE;

            IDT_DEVICE_Types type = IDT_Device._deviceType;
            DEVICE_INTERFACE_Types connection = IDT_Device._connectionType;

            byte[] result = null;
            if (plainArray.Length > 1)
            {
                IDTechSDK.IDT_Device.firmwareUpdate = true;
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, RETURN_CODE.FIRMWARE_LOADING);
                rt = device_sendVivoCommandP2(0xC7, 0x41, null, ref result);

                switch (rt)
                {
                    case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                    case RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH:
                    case RETURN_CODE.DEVICE_IN_BOOTLOADER:

                        IDT_DEVICE_Types type1 = IDT_Device.getDeviceType();
                        DEVICE_INTERFACE_Types connection1 = IDT_Device.getConnectionType();
                        DEVICE_PROTOCOL_Types protocol1 = IDT_Device.getProtocolType();
                        IDTechSDK.Profile.closeAllDevices();
                        System.Threading.Thread.Sleep(8000);
                        IDTechSDK.Profile.discoverDevice();
                        System.Threading.Thread.Sleep(2000);
                        IDTechSDK.IDT_Device.setDeviceType(type1, connection1, protocol1);

                        rt = device_sendVivoCommandP2(0xC7, 0x11, null, ref result);

                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDTechSDK.IDT_Device.firmwareUpdate = false;
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, rt);
                            return;
                        }
                        System.Threading.Thread.Sleep(500);

                        rt = device_sendDataCommand(IDTechSDK.Common.getHexStringFromBytes(mac), false, ref result);
                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDTechSDK.IDT_Device.firmwareUpdate = false;
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, rt);
                            return;
                        }
                        System.Threading.Thread.Sleep(500);

                        rt = device_sendDataCommand(IDTechSDK.Common.getHexStringFromBytes(auth), false, ref result);
                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDTechSDK.IDT_Device.firmwareUpdate = false;
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, rt);
                            return;
                        }
                        System.Threading.Thread.Sleep(500);

                        for (int i = 0; i < plainArray.Length; i++)
                        {
                            notificationCallback[0] = (byte)((i >> 8) & 0xFF);
                            notificationCallback[1] = (byte)((i) & 0xFF);
                            rt = device_sendDataCommand(IDTechSDK.Common.getHexStringFromBytes(plainArray[i]), false, ref result);
                            if (rt == RETURN_CODE.FIRMWARE_CHECK_FAILED)
                            {
                                System.Threading.Thread.Sleep(250);
                                rt = device_sendDataCommand(IDTechSDK.Common.getHexStringFromBytes(plainArray[i]), false, ref result);
                            }
                            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                IDTechSDK.IDT_Device.firmwareUpdate = false;
                                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, rt);
                                //close all devices to refresh
                                IDTechSDK.Profile.closeAllDevices();
                                System.Threading.Thread.Sleep(2000);
                                IDTechSDK.Profile.discoverDevice();
                                System.Threading.Thread.Sleep(2000);
                                IDTechSDK.IDT_Device.setDeviceType(type1, connection1, protocol1);
                                return;
                            }
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, RETURN_CODE.FIRMWARE_UPDATE_LOADING); //progress based on loop
                            System.Threading.Thread.Sleep(250);
                        }

                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, RETURN_CODE.FIRMWARE_CLOSING);

                        rt = device_sendDataCommand(IDTechSDK.Common.getHexStringFromBytes(password), false, ref result);
                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDTechSDK.IDT_Device.firmwareUpdate = false;
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, rt);
                            //close all devices to refresh
                            IDTechSDK.Profile.closeAllDevices();
                            System.Threading.Thread.Sleep(2000);
                            IDTechSDK.Profile.discoverDevice();
                            System.Threading.Thread.Sleep(2000);
                            IDTechSDK.IDT_Device.setDeviceType(type1, connection1, protocol1);
                            return;
                        }
                        System.Threading.Thread.Sleep(500);

                        rt = device_sendVivoCommandP2(0xc7, 0x16, null, ref result);
                        System.Threading.Thread.Sleep(5000);

                        IDTechSDK.IDT_Device.setDeviceType(type, connection, DEVICE_PROTOCOL_Types.PROTOCOL_SDI012_V2);

                        IDT_DEVICE_Types type2 = IDT_Device.getDeviceType();
                        DEVICE_INTERFACE_Types connection2 = IDT_Device.getConnectionType();
                        DEVICE_PROTOCOL_Types protocol2 = IDT_Device.getProtocolType();
                        IDTechSDK.Profile.closeAllDevices();
                        System.Threading.Thread.Sleep(8000);
                        IDTechSDK.Profile.discoverDevice();
                        System.Threading.Thread.Sleep(2000);
                        IDTechSDK.IDT_Device.setDeviceType(type2, connection2, protocol2);

                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                }

                IDTechSDK.IDT_Device.firmwareUpdate = false;
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, rt);
                return;
            }

            IDTechSDK.IDT_Device.firmwareUpdate = false;
            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(type, notificationCallback, rt);
        }

        /// <summary>
        /// Runs the whole firmware load on a background task and returns nothing. It first sends a
        /// probe, then checks the image's block count and major-version rule against the 784601
        /// reply. It then sends two 261-byte header frames, imageBlockNo cipher frames and one
        /// closing frame, each as raw bytes through IDTechComm.sendCommand. Progress and the
        /// outcome are reported only through IDT_Device.sendFirmwareUpdateCallback tagged
        /// CARDSCAN_US. notificationCallback holds frames done in bytes 0-1 and the total frame
        /// count in bytes 2-3, both high byte first.
        /// </summary>
        private static void updateFirmwareNGA()
        {
            byte[] result = new byte[1];
            byte[] value = new byte[1];
            IDTechSDK.IDT_Device.firmwareUpdate = true;
            // Image bytes 16 and 17 hold the frame count low byte first (see imageBlockNo), so
            // placing byte 17 before byte 16 here makes it high byte first. For example, byte 16 =
            // 0x2C and byte 17 = 0x01 give total bytes 01 2C, which is 300.
            byte[] notificationCallback = { 0, 0, firmwareFile[17], firmwareFile[16] };
            // Fixed probe command sent before anything else. Its reply decides whether the update
            // goes on, reconnects first, or stops.
            value = IDTechSDK.Common.getByteArray("78467A495246570000000000000000");
            if (value.Length < 2)
                return;

            RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(value, ref result, true);

            // A transport failure of the probe ends the update before any image data is sent,
            // reporting sendCommand's own code.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }

            // An ACK reply is reported as DEVICE_IN_UPDATE_MODE_ERROR but does not end the update.
            // On a COM-port link, the connection is then closed, rediscovered after fixed waits of
            // 8 s and 2 s, and set back to the device type, interface and protocol read
            // beforehand.
            if (result[0] == Common.ACK)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, RETURN_CODE.DEVICE_IN_UPDATE_MODE_ERROR);

                if (IDTechSDK.IDT_Device._connectionType == DEVICE_INTERFACE_Types.INTERFACE_TYPE_COM_PORT)
                {
                    // These three values are read before closeAllDevices so that setDeviceType can
                    // reapply them once discoverDevice has run.
                    IDT_DEVICE_Types type = IDT_Device.getDeviceType();
                    DEVICE_INTERFACE_Types connection = IDT_Device.getConnectionType();
                    DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

                    IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType());
                    IDTechSDK.Profile.closeAllDevices();
                    System.Threading.Thread.Sleep(8000);
                    IDTechSDK.Profile.discoverDevice();
                    System.Threading.Thread.Sleep(2000);
                    IDTechSDK.IDT_Device.setDeviceType(type, connection, protocol);
                }
            }
            else if (result[0] == Common.NAK && (result[1] != 0x50 || result[2] != 0x32))
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }

            // Same 784601 request that device_getFirmwareVersion sends. Its reply supplies byte
            // 15, tested for the major-version rule, and byte 24, compared with the image's block
            // count.
            value = IDTechSDK.Common.getByteArray("784601");

            rt = IDTechSDK.IDTechComm.sendCommand(value, ref result, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }


            // The same NAK pattern follows every frame below. A NAK with bytes 0x50 0x32 earns
            // exactly one resend after 100 ms. A second NAK, or any other NAK, ends the update
            // with the code from bytes 1 and 2, and firmwareUpdate is cleared.
            if (result[0] == Common.NAK)
            {
                if (result[1] == 0x50 && result[2] == 0x32)
                {
                    System.Threading.Thread.Sleep(100);
                    rt = IDTechSDK.IDTechComm.sendCommand(value, ref result, true);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }

                    if (result[0] == Common.NAK)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }
                }
                else
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                    IDTechSDK.IDT_Device.firmwareUpdate = false;
                    return;
                }
            }

            // Image byte 15 serves two purposes: it is the count compared with reply byte 24, and,
            // once multiplied by 256 further down, it is the number of image bytes carried in each
            // cipher frame.
            int numBlocks = firmwareFile[15];
            //for even minor it check firmware's major, for odd minor it can be update to anywhere.
            bool changeMajorVersion = (result[15] & 0x01) == 0;

            // A mismatch between reply byte 24 and image byte 15 stops the update with
            // FIRMWARE_BLOCK_COUNT_ERROR before any header or cipher frame is sent.
            if (result[24] != numBlocks)
            {
                //number of blocks incorrect
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, RETURN_CODE.FIRMWARE_BLOCK_COUNT_ERROR);
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }

            // When reply byte 15 is even, the image must start with 0x50, otherwise the update
            // stops with MAJOR_FIRMWAVE_VERSION_ERROR. When byte 15 is odd, the first image byte
            // is not checked. For example, reply byte 15 = 0x04 with image byte 0 = 0x51 stops
            // here, while 0x05 with the same image goes on.
            if (changeMajorVersion && firmwareFile[0] != 0x50)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, RETURN_CODE.MAJOR_FIRMWAVE_VERSION_ERROR);
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }

            IDTechSDK.IDT_Device.firmwareUpdate = false;

            // A header frame is a 5-byte prefix followed by 256 image bytes, 261 bytes in all. The
            // prefix is a first byte of 66 (0x42) and then a four-byte block number. Cipher frames
            // use the same first byte and the same 5-byte prefix in front of a larger body.
            byte[] headerBlock = new byte[261];
            // Sized as image byte 15 times 256 body bytes plus the 5-byte prefix. This exactly
            // fits the copy length used for each cipher frame, so the buffer is reused for every
            // frame without resizing.
            byte[] cipher = new byte[numBlocks * 256 + 5];
            // Number of cipher frames to send, built from image bytes 16 (low) and 17 (high); for
            // example, 0x2C and 0x01 give 300 frames.
            int imageBlockNo = (firmwareFile[16] + firmwareFile[17] * 256);

            // address walks through the image. The first 64 bytes are never sent and only supply
            // the fields read above. Bytes 64-319 form the first header body and 320-575 the
            // second, followed by the cipher bodies and then the 256 bytes of the closing frame.
            int address = 64;//IMAGE_HEADER_ADDRESS;
            headerBlock[0] = (byte)66;
            headerBlock[1] = (byte)0x00; //header block no
            headerBlock[2] = (byte)0x00;
            headerBlock[3] = (byte)0x00;
            headerBlock[4] = (byte)0x00;
            Array.Copy(firmwareFile, address, headerBlock, 5, 256);
            // address is now 320, the offset of the second header body.
            address += 256;
            //send first header block
            rt = IDTechSDK.IDTechComm.sendCommand(headerBlock, ref result, true);
            // A transport failure on any header, cipher or closing send reports sendCommand's code
            // through the callback and clears firmwareUpdate.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }

            if (result[0] == Common.NAK)
            {
                if (result[1] == 0x50 && result[2] == 0x32)
                {
                    System.Threading.Thread.Sleep(100);
                    rt = IDTechSDK.IDTechComm.sendCommand(headerBlock, ref result, true);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }

                    if (result[0] == Common.NAK)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }
                }
                else
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                    IDTechSDK.IDT_Device.firmwareUpdate = false;
                    return;
                }
            }
            //now send 2nd block
            headerBlock[1] = (byte)0x01; //header block no
            // Only byte 1 of the prefix differs from the first header frame; bytes 2-4 stay zero,
            // so the block number reads as 1. The body comes from image offset 320.
            Array.Copy(firmwareFile, address, headerBlock, 5, 256);
            address += 256;
            rt = IDTechSDK.IDTechComm.sendCommand(headerBlock, ref result, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }

            if (result[0] == Common.NAK)
            {
                if (result[1] == 0x50 && result[2] == 0x32)
                {
                    System.Threading.Thread.Sleep(100);
                    rt = IDTechSDK.IDTechComm.sendCommand(headerBlock, ref result, true);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }

                    if (result[0] == Common.NAK)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }
                }
                else
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                    IDTechSDK.IDT_Device.firmwareUpdate = false;
                    return;
                }
            }

            //now send cipher blocks
            numBlocks = firmwareFile[15] * 256;
            // Start address of the cipher data, stored in image bytes 18-21 high byte first; for
            // example, 00 01 00 00 gives 65536.
            int enc_address = ((firmwareFile[18] * 256 * 256 * 256) + (firmwareFile[19] * 256 * 256) +
                               (firmwareFile[20] * 256) + firmwareFile[21]);
            // Sends one frame per cipher block. After each accepted frame, address (the read
            // position in the image) and enc_address (the target address sent to the device) both
            // advance by the body size, and progress i+1 is reported.
            for (int i = 0; i < imageBlockNo; i++)
            {
                IDTechSDK.IDT_Device.firmwareUpdate = true;
                cipher[0] = 0x42; //cipher block
                // The target address goes out low byte first in prefix bytes 1-4, the reverse of
                // its order in the image. For example, 65536 (0x00010000) is sent as 00 00 01 00.
                cipher[1] = (byte)((enc_address) & 0xFF);
                cipher[2] = (byte)((enc_address >> 8) & 0xFF);
                cipher[3] = (byte)((enc_address >> 16) & 0xFF);
                cipher[4] = (byte)((enc_address >> 24) & 0xFF);
                // Copies exactly image byte 15 times 256 bytes into bytes 5 onward of the reused
                // buffer, so each frame overwrites the previous body completely.
                Array.Copy(firmwareFile, address, cipher, 5, numBlocks);
                rt = IDTechSDK.IDTechComm.sendCommand(cipher, ref result, true);
                // A transport failure here triggers a reconnection: close all devices, wait 2 s,
                // discover, wait 2 s, and restore the saved device type. The same frame is then
                // resent once, and the checks below apply to that resend's result.
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Read before closeAllDevices so that setDeviceType can restore them after
                    // rediscovery.
                    IDT_DEVICE_Types type = IDT_Device.getDeviceType();
                    DEVICE_INTERFACE_Types connection = IDT_Device.getConnectionType();
                    DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

                    IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType());
                    IDTechSDK.Profile.closeAllDevices();
                    System.Threading.Thread.Sleep(2000);
                    IDTechSDK.Profile.discoverDevice();
                    System.Threading.Thread.Sleep(2000);
                    IDTechSDK.IDT_Device.setDeviceType(type, connection, protocol);
                    rt = IDTechSDK.IDTechComm.sendCommand(cipher, ref result, true);

                    if (result[0] == Common.NAK)
                    {
                        if (result[1] == 0x50 && result[2] == 0x32)
                        {
                            System.Threading.Thread.Sleep(100);
                            rt = IDTechSDK.IDTechComm.sendCommand(cipher, ref result, true);
                            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                                IDTechSDK.IDT_Device.firmwareUpdate = false;
                                return;
                            }

                            if (result[0] == Common.NAK)
                            {
                                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                                IDTechSDK.IDT_Device.firmwareUpdate = false;
                                return;
                            }
                        }
                        else
                        {
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                            IDTechSDK.IDT_Device.firmwareUpdate = false;
                            return;
                        }
                    }
                }
                // Reached after a first-time success and after the reconnection resend alike, so a
                // resend that also fails ends the update here.
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                    IDTechSDK.IDT_Device.firmwareUpdate = false;
                    return;
                }

                if (result[0] == Common.NAK)
                {
                    if (result[1] == 0x50 && result[2] == 0x32)
                    {
                        System.Threading.Thread.Sleep(100);
                        rt = IDTechSDK.IDTechComm.sendCommand(cipher, ref result, true);
                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                            IDTechSDK.IDT_Device.firmwareUpdate = false;
                            return;
                        }

                        if (result[0] == Common.NAK)
                        {
                            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                            IDTechSDK.IDT_Device.firmwareUpdate = false;
                            return;
                        }
                    }
                    else
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }
                }

                //increment address for next block
                address += numBlocks;
                // Both offsets move by the body size. With image byte 15 = 2, each frame advances
                // them by 512.
                enc_address += numBlocks;
                // Progress counts completed frames, high byte first in bytes 0-1, next to the
                // total taken from image bytes 16-17.
                notificationCallback[0] = (byte)(((i + 1) >> 8) & 0xFF);
                notificationCallback[1] = (byte)((i + 1) & 0xFF);
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, RETURN_CODE.FIRMWARE_UPDATE_LOADING);
            }
            // The closing frame reuses the header buffer with block number FF FF FF FF and the 256
            // image bytes that follow the last cipher body.
            headerBlock[1] = (byte)0xFF;
            headerBlock[2] = (byte)0xFF;
            headerBlock[3] = (byte)0xFF;
            headerBlock[4] = (byte)0xFF;
            Array.Copy(firmwareFile, address, headerBlock, 5, 256);

            // FIRMWARE_CLOSING is reported, and a 1 s pause comes before the closing frame is
            // sent.
            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, RETURN_CODE.FIRMWARE_CLOSING);
            System.Threading.Thread.Sleep(1000);

            rt = IDTechSDK.IDTechComm.sendCommand(headerBlock, ref result, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                IDTechSDK.IDT_Device.firmwareUpdate = false;
                return;
            }

            if (result[0] == Common.NAK)
            {
                if (result[1] == 0x50 && result[2] == 0x32)
                {
                    System.Threading.Thread.Sleep(100);
                    rt = IDTechSDK.IDTechComm.sendCommand(headerBlock, ref result, true);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, rt);
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }

                    if (result[0] == Common.NAK)
                    {
                        IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                        IDTechSDK.IDT_Device.firmwareUpdate = false;
                        return;
                    }
                }
                else
                {
                    IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, (RETURN_CODE)((result[1] << 8) + result[2]));
                    IDTechSDK.IDT_Device.firmwareUpdate = false;
                    return;
                }
            }

            // After the closing frame, a COM-port link is reopened the same way as after the
            // probe, but with a 4 s wait instead of 8 s, before the final callback.
            if (IDTechSDK.IDT_Device._connectionType == DEVICE_INTERFACE_Types.INTERFACE_TYPE_COM_PORT)
            {
                IDT_DEVICE_Types type = IDT_Device.getDeviceType();
                DEVICE_INTERFACE_Types connection = IDT_Device.getConnectionType();
                DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

                IDTechSDK.Profile.closeAllDevices();
                System.Threading.Thread.Sleep(4000);
                IDTechSDK.Profile.discoverDevice();
                System.Threading.Thread.Sleep(2000);
                IDTechSDK.IDT_Device.setDeviceType(type, connection, protocol);
            }

            // Final callback with RETURN_CODE_DO_SUCCESS; notificationCallback still holds the
            // last progress count and the total frame count.
            IDTechSDK.IDT_Device.sendFirmwareUpdateCallback(IDT_DEVICE_Types.CARDSCAN_US, notificationCallback, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            IDTechSDK.IDT_Device.firmwareUpdate = false;
        }

        /// <summary>
        /// Entry point for the background task started by device_updateDeviceFirmware; it runs only
        /// the updateFirmwareNGA sequence.
        /// </summary>
        private static void updateFirmware()
        {
            updateFirmwareNGA();
        }

        /// <summary>
        /// Rejects a null image or one shorter than 10 bytes with INVALID_DATA, stores a private
        /// copy in firmwareFile, and starts updateFirmware on a task. The RETURN_CODE_DO_SUCCESS
        /// returned here only means the task was started. The real outcome and progress arrive
        /// later through IDT_Device.sendFirmwareUpdateCallback, and IDT_Device.firmwareUpdate shows
        /// whether a load is in progress.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData)
        {
            if (firmwareData == null || firmwareData.Length < 10)
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            // Array.Copy into a new array means the caller may reuse or change its own array as
            // soon as this method returns.
            firmwareFile = new Byte[firmwareData.Length];
            Array.Copy(firmwareData, firmwareFile, firmwareFile.Length);

            // The task is not awaited, so this method never sees exceptions thrown inside it; they
            // stay on the unobserved Task object.
            System.Threading.Tasks.Task.Factory.StartNew(() => updateFirmware());
            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public static IDTechSDK.RETURN_CODE device_updateFirmware(byte[] firmwareData, string firmwareName,
                                                                  int encryptionType, byte[] keyBlob)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            firmwareFile = new Byte[firmwareData.Length];
            Array.Copy(firmwareData, firmwareFile, firmwareFile.Length);

            System.Threading.Tasks.Task.Factory.StartNew(() => updateFirmware());
            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_getSpectrumProKSN(int type, ref byte[] KSN)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            KSN = new byte[response[4]];

            if (KSN.Length != 0)
            {
                Array.Copy(response, 6, KSN, 0, KSN.Length);

                // Get SN of encryptor from KSN
                if (type == 5)
                {
                    int snEnOfKSN = (KSN[7] & 0x1F) << 16 | (KSN[8] << 8) | KSN[9];

                    KSN[7] &= 0xE0;
                    KSN[7] |= (byte)((snEnOfKSN >> 16) & 0xFF);
                    KSN[8] = (byte)((snEnOfKSN >> 8) & 0xFF);
                    KSN[9] = (byte)(snEnOfKSN & 0xFF);
                }
            }

            return rt;
        }

        /// <summary>
        /// Builds the request from type and slot and sends it with reply checking on. On an ACK
        /// reply it returns a 10-byte KSN copied from reply offset 6. NAK replies of 3 or 6 bytes
        /// give their code as in device_getFirmwareVersion, but a 2-byte NAK falls through to
        /// DEVICE_RESPONSE_NULL here.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getMAC_KSN(int type, int slot, ref byte[] KSN)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            // With slot above 0, the request is 78463E0400, type, 0100, slot; otherwise it is
            // 78463E0300, type, 0000. Type 5 with slot 3 gives 78463E040005010003, and type 5 with
            // slot 0 gives 78463E0300050000. The byte after 3E (04 or 03) matches how many bytes
            // are appended after that byte and the following 00. X2 prints values above 255 with
            // more than two digits, which would lengthen the frame, so type and slot must stay
            // within 0 to 255.
            if (slot > 0)
                cmd = IDTechSDK.Common.getByteArray("78463E0400" + type.ToString("X2") + "0100" + slot.ToString("X2"));
            else
                cmd = IDTechSDK.Common.getByteArray("78463E0300" + type.ToString("X2") + "0000");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse);
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            // The KSN is always 10 bytes taken from reply offset 6 onward; the six leading reply
            // bytes, ACK included, are not returned.
            KSN = new byte[10];
            Array.Copy(response, 6, KSN, 0, 10);

            // Get SN of encryptor from KSN
            if (type == 5)
            {
                int snEnOfKSN = (KSN[7] & 0x1F) << 16 | (KSN[8] << 8) | KSN[9];

                KSN[7] &= 0xE0;
                KSN[7] |= (byte)((snEnOfKSN >> 16) & 0xFF);
                KSN[8] = (byte)((snEnOfKSN >> 8) & 0xFF);
                KSN[9] = (byte)(snEnOfKSN & 0xFF);
            }

            return rt;
        }

        /// <summary>
        /// Sends the fixed bytes 75460DFF55 with reply checking on and, on an ACK reply with data,
        /// returns every byte after the ACK in codeDRS. For example, an ACK followed by 4 bytes
        /// gives a 4-byte array.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getDRS(ref byte[] codeDRS)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("75460DFF55");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            // valueEnd is the payload length, not an index: Length - 1 bytes are copied starting
            // at reply offset 1.
            int valueEnd = response.Length - 1;

            codeDRS = new byte[valueEnd];
            Array.Copy(response, 1, codeDRS, 0, valueEnd);

            return rt;
        }

        /// <summary>
        /// Sends 7846500100 with a 3000 ms timeout and needs only ACK as the first byte, so a bare
        /// ACK counts as success. NAK replies of 3 or 6 bytes give their code, while a 2-byte NAK,
        /// unlike in device_getFirmwareVersion, falls through to DEVICE_RESPONSE_NULL.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_selfCheck()
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("7846500100");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 3000);
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        /// <summary>
        /// Sends one fixed command built only from constant bytes, with no caller input, using the
        /// sendCommand overload without a timeout. It reports success on an ACK first byte, with
        /// the same NAK handling as device_selfCheck.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_verifyBackdoorKey()
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("784D0155555555AAAAAAAA");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse);
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_getNonce(byte[] hostnonce, ref byte[] devicenonce)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            devicenonce = new byte[16];
            Array.Copy(response, 8, devicenonce, 0, 16);

            return rt;
        }

        /// <summary>
        /// Issues an HTTP GET through WebClient.DownloadString and returns the response body as a
        /// string. Nothing here catches errors, so a failed request reaches the caller as a
        /// WebException.
        /// </summary>
        static string postURL(string url)
        {
            WebClient webClient = new WebClient();

            return webClient.DownloadString(url);
        }

        /// <summary>
        /// Runs a four-request exchange with a remote key server: authorize, then step1, step2 and
        /// step3. Each of the first three replies carries a command (Command, Command4, Command5)
        /// that is sent to the device, and the device's reply, hex-encoded, is passed in the next
        /// request. Any server Result starting with FAIL stops the run with the server's Error
        /// Code, and a failed device exchange returns its own RETURN_CODE.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_startRKI()
        {
            string version = null;
            byte[] response = null;

            // version receives a string, but the serial used below is the hex of
            // IDTechComm._lastResponse, the raw bytes of the last exchange. It therefore has to be
            // read straight after this call, before anything else sends a command.
            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDT_Device.sharedController.config_getSerialNumber(ref version);
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return IDTechSDK.RETURN_CODE.CC_GET_SERIAL_NUMBER_FAIL;

            // The serial goes into the authorize and step2 and step3 requests as uppercase or
            // lowercase hex, whichever getHexStringFromBytes produces.
            string serial = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);

            rt = IDTechSDK.IDT_Device.sharedController.device_getFirmwareVersion(ref version);
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return IDTechSDK.RETURN_CODE.CC_GET_FIRMWARE_VERSION_FAIL;

            // Like serial, this is the hex of the raw reply to the firmware-version request, taken
            // from _lastResponse immediately after the call.
            string fwVersion = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);

            string json = postURL("https://rki.keyserver.example:8443/RKS_WebService/rest/rki/authorize/" + serial + "/" + fwVersion);

            // A Result starting with FAIL (any case) turns Error Code into a RETURN_CODE by
            // parsing it as hex; for example, "0A01" becomes 2561.
            if (getJsonValue(json, "Result").ToUpper().StartsWith("FAIL"))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(json, "Error Code"), 16);

            // inRKI switches device_sendDataCommand_ext to its RKI reply rules, which expect the
            // ACK or NAK at byte 3. It is cleared straight after each send so other commands keep
            // the normal rules.
            IDTechSDK.IDTechComm.inRKI = true;
            // calcLRC false means sendCommand is called with response checking off for these
            // server-supplied commands.
            rt = device_sendDataCommand(getJsonValue(json, "Command"), false, ref response);
            IDTechSDK.IDTechComm.inRKI = false;
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // In RKI mode device_sendDataCommand_ext leaves response unassigned, so the device's
            // answer to the authorize command is read from _lastResponse and passed to step1.
            string hostNo = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);

            json = postURL("https://rki.keyserver.example:8443/RKS_WebService/rest/rki/step1/" +  hostNo);

            if (getJsonValue(json, "Result").ToUpper().StartsWith("FAIL"))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(json, "Error Code"), 16);

            IDTechSDK.IDTechComm.inRKI = true;
            rt = device_sendDataCommand(getJsonValue(json, "Command4"), false, ref response);
            IDTechSDK.IDTechComm.inRKI = false;
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // The device's answer to Command4 becomes deviceNo, which is sent with serial to
            // step2.
            string deviceNo = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);

            json = postURL("https://rki.keyserver.example:8443/RKS_WebService/rest/rki/step2/" + serial + "/" + deviceNo );

            if (getJsonValue(json, "Result").ToUpper().StartsWith("FAIL"))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(json, "Error Code"), 16);

            IDTechSDK.IDTechComm.inRKI = true;
            rt = device_sendDataCommand(getJsonValue(json, "Command5"), false, ref response);
            IDTechSDK.IDTechComm.inRKI = false;
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // The device's answer to Command5 becomes deviceSecret, which is sent with serial to
            // step3.
            string deviceSecret = IDTechSDK.Common.getHexStringFromBytes(IDTechSDK.IDTechComm._lastResponse);
                        
            json = postURL("https://rki.keyserver.example:8443/RKS_WebService/rest/rki/step3/" + serial + "/" + deviceSecret);

            if (getJsonValue(json, "Result").ToUpper().StartsWith("FAIL"))
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(json, "Error Code"), 16);

            // No device command follows step3; success here means only that the server's last
            // Result did not start with FAIL.
            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public static IDTechSDK.RETURN_CODE device_pollCardReader(ref byte[] status)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK || response.Length < 7)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            status = new byte[6];

            Array.Copy(response, 6, status, 0, 6);

            return rt;
        }

        /// <summary>
        /// Sends 784605 and, on an ACK reply with at least one data byte, decodes the data bytes as
        /// UTF-8 text only when there are exactly four of them. Any other payload length still
        /// returns success but sets voltage to an empty string.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getBatteryVoltage(ref string voltage)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("784605");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            byte[] value = new byte[response.Length - 1];

            for (int i = 0; i < response.Length - 1; i++)
            {
                value[i] = response[i + 1];
            }

            // For example, an ACK plus 4 bytes gives a 4-character voltage, while an ACK plus 3 or
            // 5 bytes gives "".
            if (value.Length == 4)
                voltage = Encoding.UTF8.GetString(value);
            else
                voltage = "";

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_getDateTime(ref byte[] dateTime)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            dateTime = new byte[6];

            Array.Copy(response, 5, dateTime, 0, 6);

            return rt;

        }

        /// <summary>
        /// Sets the device clock from the host's local time (DateTime.Now) as six two-digit pairs.
        /// SRED devices get a different command prefix and no trailing 00. Only an ACK first byte
        /// counts as success; NAK replies of 3 or 6 bytes give their code.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_setDateTime()
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            string dateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            // Drops the first two year digits, so the 14-digit yyyyMMddHHmmss becomes the 12-digit
            // yyMMddHHmmss. These six two-digit pairs match the 06 placed just before them in the
            // command.
            dateTime = dateTime.Substring(2, 12);

            string cmdString = ("7853015008" + "06" + dateTime + "00");
            cmd = IDTechSDK.Common.getByteArray(cmdString);

            // isSRED is read from the comm object for the current device type and interface; a
            // non-SRED device keeps the command built above.
            if(IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).isSRED) {
                cmdString = ("7853015026" + "06" + dateTime);
                if (cmdString.Length < 1)
                    return IDTechSDK.RETURN_CODE.SRED_DEVICE_FAIL_SYNC_TIME;

                cmd = IDTechSDK.Common.getByteArray(cmdString);
            }

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        /// <summary>
        /// Blocks the calling thread while a card is reported in the ICC reader, driven by
        /// IDT_Device._ledStatus. A status of 0 returns at once. A status of 1 is moved to 2 after
        /// starting ICC LED mode 2 with interval 500. While it stays 2, the loop beeps (index 1,
        /// 4000 Hz, duration 500) and polls icc_getICCReaderStatus about every 500 ms. A reader
        /// status of 0 turns the ICC LED off and sets _ledStatus to 0, which ends the loop.
        /// </summary>
        public static void device_listenForCardRemoval()
        {
            byte status = 0;

            if (IDT_Device._ledStatus == 0)
                return;

            // The pause comes before _ledStatus is read again, so a value set by another thread
            // during those 500 ms decides what happens next.
            IDTechSDK.Common.pause(500);

            if (IDT_Device._ledStatus == 1)
            {
                IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                IDT_Device._ledStatus = 2;
            }

            // The loop has no count or time limit of its own; it ends only when _ledStatus leaves
            // 2, either through the status check below or through another thread.
            while (IDT_Device._ledStatus == 2)
            {
                IDT_Device.SharedController.device_controlBeep(1, 4000, 500);
                IDT_Device.sharedController.icc_getICCReaderStatus(ref status);
                if (status == 0)
                {
                    IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                    IDT_Device._ledStatus = 0;
                }
                IDTechSDK.Common.pause(500);
            }
        }

        public static IDTechSDK.RETURN_CODE device_pingDevice()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] == IDTechSDK.Common.SUCCESS || response[11] == 0x63)
                rt = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            else
                return RETURN_CODE.DEVICE_RESPONSE_NULL;

            return rt;
        }

        /// <summary>
        /// Builds 784606 followed by the LED index and the control byte. The on and off intervals
        /// are appended as four hex digits each only when control has bit 0x02 set. The command is
        /// sent through the listening comm object or directly, and only an ACK first byte counts as
        /// success.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500)
        {
            byte[] response = { indexLED, control };
            byte[] cmd = new byte[1];
            // X4 gives exactly four digits only for values from 0 to 65535. Larger values add
            // digits, and negative ones print as eight (-1 becomes FFFFFFFF). For example, on 500
            // and off 250 give 01F400FA.
            string intervals = intervalOn.ToString("X4") + intervalOff.ToString("X4");

            // Index 1 with control 0x03 and the default 500/500 intervals gives 78460601 03
            // 01F401F4. Control 0x01 has bit 0x02 clear, so the same index sends just 7846060101.
            if ((control & 0x02) == 0x02)
                cmd = IDTechSDK.Common.getByteArray("784606" + indexLED.ToString("X2") + control.ToString("X2") + intervals);
            else
                cmd = IDTechSDK.Common.getByteArray("784606" + indexLED.ToString("X2") + control.ToString("X2"));

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // While the comm object for the current device and interface is listening for EMV
            // data, the command goes through its insertCommand instead of a direct sendCommand.
            // device_controlBeep and device_controlLED_ICC make the same choice.
            if (IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).isListeningForEMV())
                rt = IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).insertCommand(cmd, ref response, true);
            else
                rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_controlIndicator(int indicator, bool enable)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_deleteFile(string filename)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_deleteDirectory(string filename)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_listDirectory(string directoryName, bool recursive, bool onSD, ref string directory)
        {
            if (directoryName == null)
                directoryName = "";

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            byte[] result = new byte[response[12] * 256 + response[13]];
            if (result.Length == 0)
            {
                directory = "{EMPTY}";
                return rt;
            }

            Array.Copy(response, 14, result, 0, result.Length);
            directory = Encoding.ASCII.GetString(result).TrimEnd('\0');

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_createDirectory(string directoryName)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        /// <summary>
        /// File contents copied by device_transferFile for transferFile to send, with _fileName
        /// holding the name. Both are static and therefore shared by every call.
        /// </summary>
        private static byte[] _file = null;
        private static string _fileName = "";
        private static void transferFile()
        {
            int segment = 2000;
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            int length = 0;
            byte[] fileHeader = null;
            byte[] cmdParameters = null;
            string last = null;
            int total = _file.Length / segment;
            byte[] progress = { 0, 0, 0, (byte)((total >> 16) & 0xFF), (byte)((total >> 8) & 0xFF), (byte)(total & 0xFF) };
            int currentProgress = 0;

            IDT_Device.fileTransfer = true;

            if (cmd.Length < 2)
            {
                IDT_Device.fileTransfer = false;
                IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, RETURN_CODE.BYTE_ARRAY_EMPTY);
                return;
            }

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, 2000);
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.fileTransfer = false;
                IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, rt);
                return;
            }

            if (response[11] != IDTechSDK.Common.SUCCESS)
            {
                IDT_Device.fileTransfer = false;
                IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, IDTechSDK.Common.getIDGError(response[9], response[11]));
                return;
            }

            currentProgress++;
            progress[2] = 1;
            IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, RETURN_CODE.COMMAND_SUCCESS_ON_DEVICE);

            bool isLast = false;
            if (_file.Length > 0)
            {
                do
                {
                    last = "1";
                    isLast = true;
                    if (_file.Length - length > segment)
                    {
                        last = "0";
                        isLast = false;
                    }

                    fileHeader = IDTechSDK.Common.EncodeStringToBytes(_fileName + "\0" + Convert.ToString(_file.Length) + "\0" + last + "\0");
                    if (_file.Length - length > segment)
                    {
                        cmdParameters = new byte[fileHeader.Length + segment];
                        Array.Copy(fileHeader, cmdParameters, fileHeader.Length);
                        Array.Copy(_file, length, cmdParameters, fileHeader.Length, segment);
                        length = length + segment;
                    }
                    else
                    {
                        cmdParameters = new byte[fileHeader.Length + _file.Length - length];
                        Array.Copy(fileHeader, cmdParameters, fileHeader.Length);
                        Array.Copy(_file, length, cmdParameters, fileHeader.Length, _file.Length - length);
                        length = -1;
                    }

                    cmd = IDTechSDK.Common.grsiP2Command(0x83, 0x24, cmdParameters);

                    rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true, 2000);
                    if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        IDT_Device.fileTransfer = false;
                        IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, rt);
                        return;
                    }

                    if (response[11] != IDTechSDK.Common.SUCCESS)
                    {
                        IDT_Device.fileTransfer = false;
                        IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, IDTechSDK.Common.getIDGError(response[9], response[11]));
                        return;
                    }

                    currentProgress++;
                    progress[0] = (byte)((currentProgress >> 16) & 0xFF);
                    progress[1] = (byte)((currentProgress >> 8) & 0xFF);
                    progress[2] = (byte)(currentProgress & 0xFF);
                    IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, RETURN_CODE.FIRMWARE_UPDATE_LOADING);

                } while (!isLast);
            }

            currentProgress++;
            progress[0] = (byte)((currentProgress >> 16) & 0xFF);
            progress[1] = (byte)((currentProgress >> 8) & 0xFF);
            progress[2] = (byte)(currentProgress & 0xFF);
            IDT_Device.sendFileTransferCallback(IDT_DEVICE_Types.VP3000, progress, RETURN_CODE.COMMAND_SUCCESS_ON_DEVICE_DONE);

            IDT_Device.fileTransfer = false;
        }

        public static IDTechSDK.RETURN_CODE device_transferFile(string fileName, byte[] file)
        {
            // A null or empty file name or file array is rejected with INVALID_DATA before the
            // device is queried for free space.
            if (fileName == null)
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            if (fileName.Length == 0)
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            if (file == null)
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            if (file.Length == 0)
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            int free = 0;
            int used = 0;
            // free and used are filled only when device_getDriveFreeSpace succeeds, and any
            // failure code from it is returned unchanged.
            RETURN_CODE rt = device_getDriveFreeSpace(ref free, ref used);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // The byte count is compared directly with free, so a file exactly equal to free is
            // accepted.
            if (file.Length > free)
                return IDTechSDK.RETURN_CODE.FILE_TOO_BIG;

            _fileName = fileName;
            _file = new Byte[file.Length];
            Array.Copy(file, _file, _file.Length);

            System.Threading.Tasks.Task.Factory.StartNew(() => transferFile());

            return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public static IDTechSDK.RETURN_CODE device_getDriveFreeSpace(ref int free, ref int used)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            byte[] result = new byte[response[12] * 256 + response[13]];
            Array.Copy(response, 14, result, 0, result.Length);
            string sector = "";
            int index = 0;
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] != 0)
                {
                    sector += ((char)result[i]).ToString();
                    index = i;
                }
                else
                    break;
            }
            free = Convert.ToInt32(sector);

            index = index + 2;
            sector = "";
            for (int i = index; i < result.Length; i++)
            {
                if (result[i] != 0)
                {
                    sector += ((char)result[i]).ToString();
                }
                else
                    break;
            }
            used = Convert.ToInt32(sector);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_setBuzzerLED(byte buzzer, byte led, bool ledON)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_buzzer()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response.Length == 1 && response[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_controlUserInterface(byte[] values)
        {
            bool checkResponse = true;

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 2000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(response[9], response[11]);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return device_sendVivoCommandP2_ext(command, subCommand, data, ref response, 0, false);
        }

        public static IDTechSDK.RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data,
                                                                         ref byte[] response, int timeout, bool noResponse)
        {
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            if (noResponse)
                IDTechSDK.IDTechComm.noResponse();

            RETURN_CODE rt = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            if (timeout > 0)
                rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref data, true, timeout);
            else
                rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref data, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (data.Length == 1 && data[0] == 0x00)
                return IDTechSDK.RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH;

            if (data[11] != IDTechSDK.Common.SUCCESS)
                return IDTechSDK.Common.getIDGError(data[9], data[11]);

            response = new byte[data.Length - 14];
            Array.Copy(data, 14, response, 0, response.Length);

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_controlBeeperEnable(bool turnOn)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        /// <summary>
        /// Rejects frequency outside 1000 to 20000 and duration outside 1 to 65525 with
        /// INVALID_DATA. It then encodes both as big-endian 2-byte hex after the index byte and
        /// sends 784604 plus those fields, through the listening comm object when it is listening
        /// for EMV data. index is cast to byte, so only its low 8 bits are sent (257 becomes 01).
        /// Only an ACK first byte counts as success.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_controlBeep(int index, int frequency, int duration)
        {
            if (frequency < 1000 || frequency > 20000)
            {
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            }
            if (duration < 1 || duration > 65525)
            {
                return IDTechSDK.RETURN_CODE.INVALID_DATA;
            }
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            byte indexByte = (byte)index;
            byte[] frequencyBytes = new byte[2];
            byte[] durationBytes = new byte[2];
            // For example, 4000 Hz is 15*256 + 160, so bytes 0F A0, and 500 is 1*256 + 244, so 01
            // F4; with index 1 the fields read 01 0FA0 01F4.
            frequencyBytes[1] = (byte)(frequency % 256);
            frequencyBytes[0] = (byte)(frequency / 256);
            durationBytes[1] = (byte)((duration) % 256);
            durationBytes[0] = (byte)((duration) / 256);
            var freq = IDTechSDK.Common.getHexStringFromBytes(frequencyBytes);
            var dur = IDTechSDK.Common.getHexStringFromBytes(durationBytes);
            freq += dur;
            
            cmd = IDTechSDK.Common.getByteArray("784604 " + indexByte.ToString("X2") + freq);

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).isListeningForEMV())
                rt = IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).insertCommand(cmd, ref response, true);
            else
                rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        /// <summary>
        /// Sends 724620 followed by the control mode as two hex digits and the interval as four,
        /// only an ACK counting as success. Mode 2 with interval 500 gives 7246200201F4, and mode 0
        /// with interval 0 gives 724620000000; device_listenForCardRemoval uses these two settings.
        /// Values outside 0 to 255 for the mode or 0 to 65535 for the interval print extra digits.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            
            var interStr = interval.ToString("X4");

            cmd = IDTechSDK.Common.getByteArray("724620" + controlMode.ToString("X2") + interStr);
            
            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).isListeningForEMV())
                rt = IDTechSDK.Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).insertCommand(cmd, ref response, true);
            else
                rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        /// <summary>
        /// Sends 784630 and returns six bytes from reply offset 1, right after the ACK. If byte 3
        /// of that copy is 1, IDT_Device.isCheckDataKeyExist is set; any other value clears it, so
        /// the flag is updated on every successful call.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getKeyStatus(ref byte[] status)
        {
            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("784630");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            status = new byte[6];
            Array.Copy(response, 1, status, 0, 6);
            if(status[3] == 1)
                IDT_Device.isCheckDataKeyExist = true;
            else
                IDT_Device.isCheckDataKeyExist = false;

            return rt;
        }

        /// <summary>
        /// Sends 784625 and returns the whole payload after the ACK. The payload starts with a
        /// little-endian entry count in bytes 0-1, followed by 4-byte entries made of a type byte,
        /// a little-endian key number and a state byte. The entry with type 0x05 and key 0x0010
        /// sets IDT_Device.isCheckDataKeyExist to true when its state is 0x01 and to false
        /// otherwise; without such an entry the flag keeps its previous value.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_getKeyStatus_new(ref byte[] status)
        {
            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("784625");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            status = new byte[response.Length - 1];
            Array.Copy(response, 1, status, 0, response.Length - 1);

            // For example, a payload of 02 00 05 10 00 01 ... gives a count of 2; the first entry
            // is type 05, key 0x0010, state 01, so the flag becomes true.
            Int16 status_num = status[1];
            // The count is held in an Int16, so a count of 0x8000 or more becomes negative and the
            // loop body does not run at all.
            status_num = (Int16)((status_num << 8) & 0xFF00 | status[0]);

            for (int i = 0; i < status_num; i++)
            {
                // Entry i starts at payload offset 2 + 4*i, and within it the key number is at +1
                // (low) and +2 (high) and the state at +3.
                if (status[2 + i * 4] == 0x05)
                {
                    Int16 status_key = (Int16)((status[2 + i * 4 + 2] << 8) & 0xFF00 | (status[2 + i * 4 + 1]));

                    if (status_key == 0x0010)
                    {
                        if (status[2 + i * 4 + 3] == 0x01)
                            IDT_Device.isCheckDataKeyExist = true;
                        else
                            IDT_Device.isCheckDataKeyExist = false;
                    }
                }
            }

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_enterStopMode()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_setSleepModeTime(int time)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        /// <summary>
        /// Sends 784649 and reports success on an ACK first byte, with NAK replies of 3 or 6 bytes
        /// giving their code. No reconnection follows here, unlike the firmware path.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_rebootDevice()
        {
            byte[] response = new byte[1];
            byte[] cmd = IDTechSDK.Common.getByteArray("784649");

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, true);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (response[0] != IDTechSDK.Common.ACK)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            return rt;
        }

        /// <summary>
        /// Sends with no timeout override and with normal reply waiting; device_startRKI calls it
        /// with calcLRC false.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return device_sendDataCommand_ext(cmd, calcLRC, ref response, 0, false);
        }

        /// <summary>
        /// Converts the hex command text with getByteArray and sends it, with response checking
        /// taken from calcLRC and timeout used only when above 0. How the reply is read depends on
        /// IDTechComm.inRKI. Outside RKI, a reply led by ACK or 0x02 is accepted and handed back
        /// whole through response. In RKI mode the ACK or NAK is expected at byte 3 and response is
        /// not assigned. With noResponse set, IDTechComm.noResponse() is called first and success
        /// is returned whatever sendCommand gave.
        /// </summary>
        public static IDTechSDK.RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC,
                                                                       ref byte[] response, int timeout,
                                                                       bool noResponse)
        {
            byte[] result = new byte[1];
            byte[] value = new byte[1];

            bool checkResponse = calcLRC;

            // A null or empty command returns DEVICE_RESPONSE_NULL rather than INVALID_DATA,
            // before any conversion is attempted.
            if (cmd == null || cmd.Length == 0)
                return IDTechSDK.RETURN_CODE.DEVICE_RESPONSE_NULL;

            value = IDTechSDK.Common.getByteArray(cmd);

            // Only an empty conversion result is rejected, so a single-byte command passes here,
            // unlike the two-byte minimum applied to the fixed commands above.
            if (value.Length < 1)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            if (noResponse)
                IDTechSDK.IDTechComm.noResponse();

            RETURN_CODE rt = IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            if (timeout > 0)
                rt = IDTechSDK.IDTechComm.sendCommand(value, ref result, checkResponse, timeout);
            else
                rt = IDTechSDK.IDTechComm.sendCommand(value, ref result, checkResponse);

            // This sits before the rt test, so a send that failed still reports success when
            // noResponse is set.
            if (noResponse)
                return IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // In RKI mode, a 3-byte NAK gives its code in bytes 1-2; otherwise byte 3 must be ACK.
            // A 6-byte reply with NAK at byte 3 gives the code in bytes 4-5, a 2-byte NAK gives
            // IDG_UART_ERROR_CODE plus byte 1, and anything else gives DEVICE_RESPONSE_NULL. For
            // example, a 6-byte reply with NAK at byte 3 and bytes 4-5 of 0x01 0x05 gives code
            // 0x0105, which is 261.
            if (IDTechSDK.IDTechComm.inRKI)
            {
                if (result.Length == 3 && result[0] == IDTechSDK.Common.NAK)
                {
                    return (IDTechSDK.RETURN_CODE)((result[1] << 8) + result[2]);
                }
                if (result.Length < 4 || result[3] != IDTechSDK.Common.ACK)
                {
                    if (result.Length == 6)
                    {
                        if (result[3] == IDTechSDK.Common.NAK)
                        {
                            return (IDTechSDK.RETURN_CODE)((result[4] << 8) + result[5]);
                        }
                    }
                    if (result.Length == 2 && result[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)(IDTechSDK.Common.IDG_UART_ERROR_CODE + result[1]);
                    }
                    return RETURN_CODE.DEVICE_RESPONSE_NULL;
                }
                // Returns before response is assigned, which is why device_startRKI reads
                // IDTechComm._lastResponse instead.
                return rt;
            }
            else
            {
                // Outside RKI mode, a first byte of ACK or 0x02 counts as success; the NAK
                // mappings then match device_getFirmwareVersion.
                if (result[0] != IDTechSDK.Common.ACK && result[0] != 0x02)
                {
                    if (result.Length == 3 || result.Length == 6)
                    {
                        if (result[0] == IDTechSDK.Common.NAK)
                        {
                            return (IDTechSDK.RETURN_CODE)((result[1] << 8) + result[2]);
                        }
                    }

                    if (result.Length == 2 && result[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)(IDTechSDK.Common.IDG_UART_ERROR_CODE + result[1]);
                    }
                    return RETURN_CODE.DEVICE_RESPONSE_NULL;
                }
            }

            // The whole reply, leading byte included, is handed back; no framing is stripped here.
            response = result;

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_sendMacDataCommand(byte taskID, byte[] functionID, byte[] data, bool macData, ref byte[] response)
        {
            bool checkResponse = true;

            byte[] result = new byte[1];
            byte[] value = new byte[1];

            byte[] valueCommand = new byte[2 + functionID.Length];
            valueCommand[0] = taskID;
            valueCommand[1] = 0x46;
            Array.Copy(functionID, 0, valueCommand, 2, functionID.Length);

            if (value.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            IDTechSDK.RETURN_CODE rt = IDTechSDK.IDTechComm.sendCommand(value, ref result, checkResponse, 10000);

            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            if (result[0] != IDTechSDK.Common.ACK)
            {
                if (result.Length == 3 || result.Length == 6)
                {
                    if (result[0] == IDTechSDK.Common.NAK)
                    {
                        return (IDTechSDK.RETURN_CODE)((result[1] << 8) + result[2]);
                    }
                }

                if (result.Length == 2 && result[0] == IDTechSDK.Common.NAK)
                {
                    return (IDTechSDK.RETURN_CODE)(IDTechSDK.Common.IDG_UART_ERROR_CODE + result[1]);
                }

                return RETURN_CODE.DEVICE_RESPONSE_NULL;
            }

            response = result;

            return rt;
        }

        public static IDTechSDK.RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, byte[] options)
        {
            // options must be exactly 4 bytes. A null array or any other length returns
            // INVALID_OPTION before any state is touched.
            if (options == null)
                return  RETURN_CODE.INVALID_OPTION;
            if (options.Length != 4)
                return RETURN_CODE.INVALID_OPTION;

            // The tag queue in IDT_Device is cleared before the command is attempted, so a queue
            // left from an earlier transaction is gone even if this call then returns an error.
            IDT_Device._tagQueue = null;
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            bool checkResponse = false;
            IDTechSDK.RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;

            rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 500);

            if (rt == RETURN_CODE.DEVICE_NOT_ENABLE_PASSTHROUGH)
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (response.Length > 11 && response[11] != IDTechSDK.Common.SUCCESS)
            {		
                IDTechSDK.IDTechComm.cancelWaitForAdditionalData();
                return IDTechSDK.Common.getIDGError(response[9], response[11]);
            }
            if (rt != IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            IDT_Device.emvEvent = true;
            return rt;
        }

        public static IDTechSDK.RETURN_CODE ctls_cancelTransaction()
        {
            // Cancels through IDTechComm first, then clears IDT_Device.emvEvent, the flag
            // device_startTransaction sets once a start succeeds.
            IDTechSDK.IDTechComm.transactionCancel();

            if (IDT_Device.emvEvent)
                IDT_Device.emvEvent = false;

            IDTechSDK.Profile.pauseListen();

            byte[] cmd = new byte[1];
            byte[] response = new byte[1];
            bool checkResponse = false;
            IDTechSDK.RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (cmd.Length < 2)
                return IDTechSDK.RETURN_CODE.BYTE_ARRAY_EMPTY;
            rt = IDTechSDK.IDTechComm.sendCommand(cmd, ref response, checkResponse, 500);
            if (response.Length > 11 && response[11] != IDTechSDK.Common.SUCCESS)
            {
                IDTechSDK.IDTechComm.cancelWaitForAdditionalData();
                return IDTechSDK.Common.getIDGError(response[9], response[11]);
            }

            IDTechSDK.IDT_Device.sendCallback(DeviceState.TRANSACTION_TERMINATED, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);


            IDTechSDK.Profile.resumeListen();

            return rt;
        }
    }
}
