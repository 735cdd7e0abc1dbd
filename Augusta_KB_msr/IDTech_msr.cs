/*
 * Static wrappers that drive a magnetic stripe reader through the IDTechSDK communication layer.
 * Each method builds a hex command string, turns it into bytes with Common.getByteArray, sends it
 * with IDTechComm.sendCommand and reads the reply array that call hands back by ref. Writes share
 * one shape: 0x53, a setting byte, a length byte and the value. Reads send 0x52 and a setting
 * byte, then take the value from the third reply byte. Most setters accept a reply whose first
 * byte is ACK and turn a three- or six-byte NACK into a RETURN_CODE. The swipe methods also share
 * SDK state: msr_startMSRSwipe sets IDT_Device.cardSwiped, arms a wait for extra data and raises a
 * SWIPE callback, and msr_cancelMSRSwipe undoes these before sending its own command.
 */
using System;
using System.IO.Ports;

namespace Augusta_KB_msr
{
    /// <summary>
    /// Has no fields; every member is static, so any state involved lives in the IDTechSDK classes
    /// these methods call.
    /// </summary>
    internal class IDTech_msr
    {

        /// <summary>
        /// Returns the executing assembly's product name and file version as "name, Version
        /// version" followed by CRLF.
        /// </summary>
        public static string DLL_Version()
        {
            // Location is the path of the loaded assembly file; its version resource is read once
            // for each of the two fields.
            string name = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

            return string.Format("{0}, Version {1}\r\n", name, version);
        }


        /// <summary>
        /// Puts the reader into buffered capture and then arms a swipe wait. timeout is in seconds
        /// and becomes the SDK listen timeout in milliseconds, so 30 becomes 30000. Only the
        /// sendCommand return codes are checked here; unlike msr_captureMode, the reply bytes are
        /// never tested for ACK or NACK.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            bool withResponse = false;

            // Set before either send, so both commands below wait for a reply.
            withResponse = true;

            IDTechSDK.IDTechComm.setListenTimeout(timeout * 1000);

            // Same bytes as msr_captureMode(true, false): a write of setting 0x1A with the one
            // value byte 0x32, which msr_getFunctionStatus reads back as enabled, buffered and
            // without notification.
            sendBuffer = IDTechSDK.Common.getByteArray("531A0132");

            // rStatus is passed by ref; every check in this class reads whatever array sendCommand
            // leaves there, not the one-byte array created above.
            IDTechSDK.RETURN_CODE returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;


            // Pauses 200 ms after the mode change and marks cardSwiped before the second command.
            // The flag is set again after the callback, and msr_cancelMSRSwipe clears it.
            IDTechSDK.Common.pause(200);
            IDTechSDK.IDT_Device.cardSwiped = true;

            sendBuffer = IDTechSDK.Common.getByteArray("500130");

            // Arms the SDK to keep waiting for data after the reply. msr_cancelMSRSwipe ends this
            // wait with cancelWaitForAdditionalData.
            IDTechSDK.IDTechComm.waitForAdditionalData(true);

            // This guard comes before every send in this class: a buffer shorter than two bytes is
            // reported as MP_ERROR_INVALID_COMMAND_BYTE without contacting the device.
            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            // On success, listeners get a SWIPE callback whose payload is the single byte of
            // CARD_ACTION.Collecting.
            var cardAction = IDTechSDK.CARD_ACTION.Collecting;
            IDTechSDK.IDT_Device.sendCallback(IDTechSDK.DeviceState.SWIPE, new byte[] { (byte)cardAction });
            IDTechSDK.IDT_Device.cardSwiped = true;

            return returnCode;
        }

        /// <summary>
        /// Writes setting 0x1A. A false isBufferMode writes 0x31. A true isBufferMode writes 0x32,
        /// or 0x33 when withNotification is also true. withNotification has no effect outside
        /// buffer mode. msr_getFunctionStatus decodes these values, and msr_disable writes 0x30.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            if (isBufferMode)
            {
                sendBuffer = IDTechSDK.Common.getByteArray(withNotification ? "531A0133" : "531A0132");
            }
            else
            {
                sendBuffer = IDTechSDK.Common.getByteArray("531A0131");
            }

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            // Must be sent with a response, because the check below reads rStatus[0].
            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            // Reply handling shared by most setters here. ACK in the first byte passes returnCode
            // through. A three- or six-byte reply starting with NACK becomes a code built from
            // bytes 1 and 2, so NACK 0x60 0x01 gives 0x6001. Any other reply gives
            // MP_ERROR_GENERAL.
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Writes 0x30 to setting 0x1A, the value msr_getFunctionStatus reads as disabled, and
        /// checks the reply like msr_captureMode.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_disable()
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("531A0130");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Reads setting 0x1A and maps its value back onto three ref flags. The flags are assigned
        /// only for the values 0x30 to 0x33. A short reply, a non-matching one or any other value
        /// leaves them as the caller passed them, and the sendCommand code is still returned.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;
            byte functionStatus;

            sendBuffer = IDTechSDK.Common.getByteArray("521A");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS)
                return returnCode;

            // The value is the third reply byte. The reply is accepted when its first byte echoes
            // 0x1A or when it is exactly three bytes long.
            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == 0x1A || rStatus.Length == 3)
                {
                    functionStatus = rStatus[2];

                    // The disabled state clears only enable; isBufferMode and withNotification
                    // keep their incoming values.
                    if (functionStatus == 0x30) //0
                        enable = false;
                    else if (functionStatus == 0x31) //1
                    {
                        enable = true;
                        isBufferMode = false;
                        withNotification = false;
                    }
                    else if (functionStatus == 0x32) //2
                    {
                        enable = true;
                        isBufferMode = true;
                        withNotification = false;
                    }
                    else if (functionStatus == 0x33) //3
                    {
                        enable = true;
                        isBufferMode = true;
                        withNotification = true;
                    }
                }
            }

            return returnCode;
        }

        /// <summary>
        /// false writes 0x30 and true writes 0x31 to setting 0x23. After the reply, whatever it is,
        /// the method sleeps 500 ms, runs the SDK disconnect check, sleeps 500 ms more and runs the
        /// connect check, so each call blocks for at least one second.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = false;

            if (!bIsUSBKeyboardMode)
            {
                sendBuffer = IDTechSDK.Common.getByteArray("53230130"); // USB HID mode
            }
            else
            {
                sendBuffer = IDTechSDK.Common.getByteArray("53230131"); // USB kb mode
            }

            withResponse = true;

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            // A non-ACK reply is not decoded into an error code here. Instead the device is closed
            // on its USB interface, and the method still returns the sendCommand result.
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                IDTechSDK.Profile.closeDevice(IDTechSDK.IDT_DEVICE_Types.IDTECH_DEVICE_AUGUSTA_KB, IDTechSDK.DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            }

            // These waits and checks run after both ACK and non-ACK replies.
            System.Threading.Thread.Sleep(500);
            IDTechSDK.IDTechComm.checkForDisconect();
            System.Threading.Thread.Sleep(500);
            IDTechSDK.IDTechComm.checkForConnect();

            return returnCode;
        }

        /// <summary>
        /// Tears down swipe state in a fixed order before talking to the device. First the
        /// CANCELLED callback, then cardSwiped is cleared, the extra-data wait from
        /// msr_startMSRSwipe is cancelled, a 200 ms pause follows, and the listen loop is
        /// cancelled. Only then are the bytes 0x50 0x01 0x32 sent, with the reply checked like the
        /// setters.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_cancelMSRSwipe()
        {
            // CANCELLED carries a null payload, unlike the one-byte payload of SWIPE.
            IDTechSDK.IDT_Device.sendCallback(IDTechSDK.DeviceState.CANCELLED, null);
            IDTechSDK.IDT_Device.cardSwiped = false;

            IDTechSDK.IDTechComm.cancelWaitForAdditionalData();
            IDTechSDK.Common.pause(200);

            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            bool withResponse = false;

            IDTechSDK.IDTechComm.cancelListenForDataLoop();

            sendBuffer = IDTechSDK.Common.getByteArray("500132");

            withResponse = true;

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else
            {
                // cardSwiped was already cleared at the start; this second clear happens only when
                // the device ACKs.
                IDTechSDK.IDT_Device.cardSwiped = false;
                return returnCode;
            }
        }

        /// <summary>
        /// Sends 0x46 0x4D 0x01 and copies the list out of the reply. The length is read
        /// little-endian from the first two reply bytes, so 0x10 0x00 gives 16, and that many bytes
        /// are copied from index 2 into a new array. A zero length leaves value untouched but still
        /// returns success. A reply under two bytes returns MP_ERROR_GENERAL.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("464D01");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            if (rStatus.Length >= 2)
            {
                int size = rStatus[1] * 0x100 + rStatus[0];
                if (size > 0)
                {
                    value = new byte[size];
                    Buffer.BlockCopy(rStatus, 1 + 1, value, 0, size);
                }
            }
            else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;

            return returnCode;

        }

        /// <summary>
        /// Writes the list as 0x46 0x4D 0x03, then the length field from getDataLength for
        /// val.Length, then val as hex. A null val returns MP_ERROR_INVALID_OPERATION before any
        /// send, and a null MAC is replaced with an empty array.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_setWhiteList(byte[] val, byte[] MAC)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            if (val == null)
            {
                return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_OPERATION;
            }

            if (MAC == null)
            {
                MAC = new byte[0];
            }

            var valLength = val.Length;
            var macLength = MAC.Length;

            // The packet layout depends on the comm profile for the current device type and
            // connection type. When isSRED is set, the packet ends after val; otherwise the bytes
            // 0x00 0x00 follow val.
            if (IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device._deviceType, IDTechSDK.IDT_Device._connectionType).isSRED)
            {
                // PinPad has MAC in the val. No "00 00"
                sendBuffer = IDTechSDK.Common.getByteArray("464D03" + IDTechSDK.Common.getDataLength(valLength) + IDTechSDK.Common.getHexStringFromBytes(val));
            }
            else
            {
                sendBuffer = IDTechSDK.Common.getByteArray("464D03" + IDTechSDK.Common.getDataLength(valLength) + IDTechSDK.Common.getHexStringFromBytes(val) + "0000"); //concat MAC length(0000) to packet
            }

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Generic single-byte read: sends 0x52 followed by the setting as two hex digits. For
        /// example, setting 0x4C gives "524C", the same bytes msr_getSwipeEncryption sends.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("52" + setting.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            // A reply under three bytes leaves value unchanged and still returns success. A longer
            // reply must echo the setting in its first byte, while an exactly three-byte reply is
            // accepted without that echo.
            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == setting || rStatus.Length == 3)
                {
                    value = rStatus[2];
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }

            return returnCode;
        }

        /// <summary>
        /// Variable-length read with the same 0x52 command. It copies data only when byte 1 is
        /// nonzero and equals byte 2 plus one. Byte 2 is the data length, and the data starts at
        /// index 3. For example, the reply S 0x04 0x03 a b c gives value = {a, b, c}.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getSetting(byte setting, ref byte[] value)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("52" + setting.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == setting || rStatus.Length >= 3)
                {
                    // If the two length bytes disagree, value stays as passed in and the method
                    // still returns success.
                    if ((rStatus[1] > 0) && (rStatus[1] == rStatus[2] + 1))
                    {
                        value = new byte[rStatus[2]];
                        Buffer.BlockCopy(rStatus, 2 + 1, value, 0, rStatus[2]);
                    }

                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }

            return returnCode;

        }

        /// <summary>
        /// Works like the single-byte msr_getSetting with the setting fixed at 0x49.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getClearPANID(ref byte value)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("5249");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == 0x49 || rStatus.Length == 3)
                {
                    value = rStatus[2];
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }

            return returnCode;
        }

        /// <summary>
        /// Works like the single-byte msr_getSetting with the setting fixed at 0x50.
        /// msr_setExpirationMask writes 0x30 or 0x31 there, and the raw byte comes back.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getExpirationMask(ref byte value)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("5250");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == 0x50 || rStatus.Length == 3)
                {
                    value = rStatus[2];
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }

            return returnCode;
        }

        /// <summary>
        /// Works like the single-byte msr_getSetting for 0x4C. msr_setSwipeEncryption stores 0x30
        /// plus its argument, and no 0x30 is subtracted here, so a stored 2 reads back as 0x32.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("524C");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == 0x4C || rStatus.Length == 3)
                {
                    encryption = rStatus[2];
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }

            return returnCode;
        }

        /// <summary>
        /// Reads setting 0x84 raw: the track bitmask that msr_setSwipeForcedEncryptionOption
        /// writes.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("5284");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == 0x84 || rStatus.Length == 3)
                {
                    option = rStatus[2];
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }

            return returnCode;
        }

        /// <summary>
        /// Reads setting 0x86 raw: the three-bit track mask that msr_setSwipeMaskOption writes.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getSwipeMaskOption(ref byte option)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("5286");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            if (rStatus.Length >= 3)
            {
                if (rStatus[0] == 0x86 || rStatus.Length == 3)
                {
                    option = rStatus[2];
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }

            return returnCode;
        }

        /// <summary>
        /// Generic single-byte write: 0x53, the setting, length 0x01, then the value. For example,
        /// setting 0x1A with val 0x32 gives "531A0132", the bytes msr_captureMode(true) sends.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_setSetting(byte setting, byte val)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("53" + setting.ToString("X2") + "01" + val.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Array write with two length bytes: the first counts the inner length byte plus the data,
        /// and the second counts the data alone. A 3-byte val for setting S gives 0x53 S 0x04 0x03
        /// followed by the data, the layout the array form of msr_getSetting checks. Both lengths
        /// are written with X2, so the layout holds for val lengths up to 254. A null val returns
        /// MP_ERROR_INVALID_OPERATION.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_setSetting(byte setting, byte[] val)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            if (val == null)
            {
                return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_OPERATION;
            }

            var valLength = val.Length;

            sendBuffer = IDTechSDK.Common.getByteArray("53" + setting.ToString("X2") + (valLength + 1).ToString("X2") + valLength.ToString("X2") + IDTechSDK.Common.getHexStringFromBytes(val));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Same bytes as msr_setSetting(0x49, val), with the same reply handling.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_setClearPANID(byte val)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("534901" + val.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// true sends 0x30 and false sends 0x31 to setting 0x50, so the stored byte is the reverse
        /// of the usual 0/1 order.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_setExpirationMask(bool mask)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            var maskVal = mask ? (byte)0x30 : (byte)0x31;

            sendBuffer = IDTechSDK.Common.getByteArray("535001" + maskVal.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        public static IDTechSDK.RETURN_CODE msr_setSwipeEncryption(byte encryption)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            // Offsets the value into ASCII digits, so encryption 2 gives 0x32 and the command
            // "534C0132". The byte cast wraps, so 0xD0 becomes 0x00.
            var encVal = (byte)(0x30 + encryption);

            sendBuffer = IDTechSDK.Common.getByteArray("534C01" + encVal.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Packs the flags into a bitmask, with track1 in bit 0 up to track3card0 in bit 3. For
        /// example, track1 plus track3 gives 0x05 and the command "53840105".
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            // Each flag sets a different bit, so the additions never carry and the result stays
            // within 0x00 to 0x0F.
            byte encVal = 0x00;
            encVal += (byte)(track1 ? 0x01 : 0x00);
            encVal += (byte)(track2 ? 0x02 : 0x00);
            encVal += (byte)(track3 ? 0x04 : 0x00);
            encVal += (byte)(track3card0 ? 0x08 : 0x00);

            sendBuffer = IDTechSDK.Common.getByteArray("538401" + encVal.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Uses the same packing for three flags, giving 0x00 to 0x07. For example, only track2
        /// gives 0x02 and the command "53860102".
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            byte encVal = 0x00;
            encVal += (byte)(track1 ? 0x01 : 0x00);
            encVal += (byte)(track2 ? 0x02 : 0x00);
            encVal += (byte)(track3 ? 0x04 : 0x00);

            sendBuffer = IDTechSDK.Common.getByteArray("538601" + encVal.ToString("X2"));

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }

        /// <summary>
        /// Sends 0x50 0x01 0x31 and parses the reply into a new IDTTransactionData. Unlike the
        /// setters, only a NACK first byte counts as failure; any other reply, ACK included, goes
        /// to parserEnhancedEncryptionMSRFormat. card is replaced only on that path, so on error
        /// the caller's object is left as it was.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_getMSRData(ref IDTechSDK.IDTTransactionData card)
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("500131");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);

            // A null reply array triggers one resend. A second null returns
            // MP_ERROR_INVALID_INPUT_PARAMETER, and the sendCommand code is checked only after
            // these null checks.
            if (rStatus == null)
            {
                returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            }

            if (rStatus == null)
            {
                return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_INPUT_PARAMETER;
            }

            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;

            // A NACK reply of three or six bytes is decoded into a code as in the setters; a NACK
            // reply of any other length gives MP_ERROR_GENERAL.
            if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else
            {
                card = new IDTechSDK.IDTTransactionData();
                IDTechSDK.Common.parserEnhancedEncryptionMSRFormat(card, rStatus);
                return returnCode;
            }
        }

        /// <summary>
        /// Sends 0x50 0x01 0x33 and applies the setters' ACK and NACK handling to the reply.
        /// </summary>
        public static IDTechSDK.RETURN_CODE msr_clearMSRData()
        {
            byte[] rStatus = new byte[1];
            var sendBuffer = new byte[1];
            var withResponse = true;

            sendBuffer = IDTechSDK.Common.getByteArray("500133");

            if (sendBuffer.Length < 2) return IDTechSDK.RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE;

            var returnCode = IDTechSDK.IDTechComm.sendCommand(sendBuffer, ref rStatus, withResponse);
            if (returnCode != IDTechSDK.RETURN_CODE.MP_SUCCESS) return returnCode;
            if (rStatus[0] != (byte)IDTechSDK.RESPONSE.ACK)
            {
                if (rStatus.Length == 3 || rStatus.Length == 6)
                {
                    if (rStatus[0] == (byte)IDTechSDK.RESPONSE.NACK)
                        return (IDTechSDK.RETURN_CODE)((rStatus[1] << 8) + rStatus[2]);
                    else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
                }
                else return IDTechSDK.RETURN_CODE.MP_ERROR_GENERAL;
            }
            else return returnCode;
        }
    }
}
