/*
 * Connects to an ID TECH Augusta reader through the IDTechSDK, passes raw hex commands to it and
 * disconnects it, returning the results as NorlaZa reply objects. DeviceConnect runs discovery and
 * then asks for the firmware version as a check that the reader answers. Only after that answer
 * does it fill in the make and model. SendCommandPassthrough returns the reply payload as hex, and
 * DeviceDisconnect closes the Augusta KB USB interface. Of these methods, only DeviceConnect calls
 * Profile.discoverDevice.
 */
using System;
using IDTechSDK;
using NorlaZa;

namespace Augusta
{
    public class HALInterface
    {
        public DeviceConnectReply DeviceConnect(DeviceConnectRequest request, DeviceInfo device)
        {
            DeviceConnectReply reply = new DeviceConnectReply();
            string version = "";

            // Open the Augusta in USB keyboard mode and ask it for its firmware version.
            Profile.discoverDevice();
            RETURN_CODE rt = Augusta_device.IDTech_device.device_getFirmwareVersion(ref version);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                reply.response = "ERROR";
                // The failing return code goes out as four upper-case hex digits: a code of 255
                // gives "00FF".
                reply.responsecode = ((int)rt).ToString("X4");
                reply.description = "The Augusta does not answer: " + rt.ToString();
                return reply;
            }

            reply.response = "SUCCESS";
            reply.description = version;
            reply.deviceMake = "ID TECH";
            string model = "";
            // The model is filled only when this call returns RETURN_CODE.SUCCESS. Otherwise
            // deviceModel keeps whatever a new reply holds.
            if (Augusta_KB_config.IDTech_config.config_getModelNumber(ref model) == RETURN_CODE.SUCCESS)
            {
                reply.deviceModel = model;
            }
            // device is optional; a null device skips the connected flag, and the reply still says
            // SUCCESS.
            if (device != null)
            {
                device.setConnected(true);
            }
            return reply;
        }

        public string SendCommandPassthrough(string hexCommand)
        {
            byte[] response = null;
            RETURN_CODE rt = Augusta_device.IDTech_device.device_sendDataCommand(hexCommand, false, ref response);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || response == null)
            {
                // An empty string is the only failure signal here, so callers cannot tell a
                // refused command from a null reply.
                return "";
            }
            // A data reply comes framed: STX data ETX LRC.
            if (response.Length > 3 && response[0] == 0x02 && response[response.Length - 2] == 0x03)
            {
                // A 6-byte reply 02 AA BB CC 03 LRC has Length-3 = 3 data bytes starting after the
                // STX, giving "AABBCC". A reply of 3 bytes or fewer, or one without this framing,
                // is returned whole.
                response = Common.subBytes(response, 1, response.Length - 3);
            }
            return Common.getHexStringFromBytes(response);
        }

        public DeviceDisconnectReply DeviceDisconnect()
        {
            DeviceDisconnectReply reply = new DeviceDisconnectReply();
            // closeDevice's result is not read, so disconnect reports SUCCESS whatever happens.
            Profile.closeDevice(IDT_DEVICE_Types.IDTECH_DEVICE_AUGUSTA_KB, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            reply.response = "SUCCESS";
            return reply;
        }
    }
}
