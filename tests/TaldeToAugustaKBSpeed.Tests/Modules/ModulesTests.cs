using System.Reflection;
using IDTechSDK;
using Xunit;
using Config = Augusta_config.IDTech_config;
using Device = Augusta_device.IDTech_device;
using Icc = Augusta_icc.IDTech_icc;
using KbConfig = Augusta_KB_config.IDTech_config;
using Msr = Augusta_KB_msr.IDTech_msr;

namespace TaldeToAugustaKBSpeed.Tests.Modules
{
    // The Augusta modules' functions on the simulated reader, opened as the SDK host opens it.
    public class ModulesTests
    {
        const RETURN_CODE Success = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        /// <summary>
        /// Unlike EmvTests, no callback is registered here unless a test sets one.
        /// </summary>
        static void Open()
        {
            AugustaReader.PowerUp();
            Assert.True(Profile.discoverDevice());
        }

        // Model and serial number; a serial written by Augusta_config is what both modules read; settings written then read;
        // a serial number reply whose lengths disagree is a parse error.
        [Fact]
        public void Config_NumbersAndSettings()
        {
            Open();
            string model = null, serial = null;
            Assert.Equal(Success, KbConfig.config_getModelNumber(ref model));
            Assert.Equal(AugustaReader.ModelNumber, model);
            Assert.Equal(Success, KbConfig.config_getSerialNumber(ref serial));
            Assert.Equal("AK1234567", serial);

            // config_setSerialNumber is not public, so it is reached by reflection; Invoke returns
            // the boxed RETURN_CODE.
            MethodInfo setSerial = typeof(Config).GetMethod("config_setSerialNumber", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(Success, setSerial.Invoke(null, new object[] { "AK7654321" }));
            Assert.Equal(Success, Config.config_getSerialNumber(ref serial));
            Assert.Equal("AK7654321", serial);
            Assert.Equal(Success, KbConfig.config_getSerialNumber(ref serial));
            Assert.Equal("AK7654321", serial);

            bool msr = false, icc = true;
            Assert.Equal(Success, Config.config_setEncryptionControl(true, false));
            Assert.Equal(Success, Config.config_getEncryptionControl(ref msr, ref icc));
            Assert.True(msr);
            Assert.False(icc);
            Assert.Equal(Success, Config.config_setLEDController(false, true));
            Assert.Equal(Success, Config.config_getLEDController(ref msr, ref icc));
            Assert.False(msr);
            Assert.True(icc);
            Assert.True(IDT_Device.softwareControlMSRLED);

            // The stored serial claims a length of 5 but holds only 2 bytes, so the reply's
            // lengths disagree.
            AugustaReader.SetSetting(AugustaReader.SERIAL_NUMBER, 5, (byte)'A', (byte)'K');
            Assert.Equal(RETURN_CODE.PARSING_RESPONSE_ERROR, KbConfig.config_getSerialNumber(ref serial));
        }

        // A swipe started arms the reader in buffered mode, cancelled disarms it; settings set and got; the white list;
        // the MSR data of a swipe read from the reader, then cleared; the switch to USB keyboard mode.
        [Fact]
        public void Msr_SwipeAndSettings()
        {
            Open();
            Assert.Equal(Success, Msr.msr_startMSRSwipe(5));
            Assert.True(AugustaReader.MsrArmed);
            Assert.True(IDT_Device.cardSwiped);
            bool enabled = false, buffered = false, notify = false;
            Assert.Equal(Success, Msr.msr_getFunctionStatus(ref enabled, ref buffered, ref notify));
            Assert.True(enabled && buffered);
            Assert.Equal(Success, Msr.msr_cancelMSRSwipe());
            Assert.False(AugustaReader.MsrArmed);
            Assert.False(IDT_Device.cardSwiped);

            byte encryption = 0;
            Assert.Equal(Success, Msr.msr_setSwipeEncryption(2));
            Assert.Equal(Success, Msr.msr_getSwipeEncryption(ref encryption));
            // The encryption type is kept as an ASCII digit: 2 reads back as 0x32.
            Assert.Equal(0x32, encryption);
            byte[] value = null;
            Assert.Equal(Success, Msr.msr_setSetting(0x60, new byte[] { 1, 2, 3 }));
            Assert.Equal(Success, Msr.msr_getSetting(0x60, ref value));
            Assert.Equal(new byte[] { 1, 2, 3 }, value);

            byte[] list = { 0x41, 0x42, 0x43, 0x44 };
            Assert.Equal(Success, Msr.msr_setWhiteList(list, null));
            Assert.Equal(Success, Msr.msr_RetrieveWhiteList(ref value));
            Assert.Equal(list, value);

            // the MSR data of a swipe given to the armed reader reaches the host's callback; the swipe disarms it
            IDTTransactionData swiped = null;
            // "?? swiped" keeps the last card data, so a later callback with no card does not
            // erase it.
            IDT_Device.setCallback((state, data, card, emv, rt) => swiped = card ?? swiped);
            Assert.Equal(Success, Msr.msr_startMSRSwipe(5));
            AugustaReader.Swipe(System.Text.Encoding.ASCII.GetBytes("%B4111111111111111^TEST/CARD^2512101?;4111111111111111=2512101?"));
            // Unregistered before the asserts, so later reader events don't reach this lambda.
            IDT_Device.setCallback(null);
            Assert.False(AugustaReader.MsrArmed);
            // MSR data from the armed reader keeps the '?', and its length counts it, unlike the
            // plaintext path in EmvTests.
            Assert.Equal(";411111******1111=2512101?", swiped.msr_track2);
            Assert.Equal(swiped.msr_track2.Length, swiped.msr_track2Length);

            IDTTransactionData read = null;
            Assert.Equal(Success, Msr.msr_getMSRData(ref read));
            Assert.Equal(swiped.msr_track2, read.msr_track2);
            Assert.Equal(Success, Msr.msr_clearMSRData());
            // Once cleared, the data is gone, and the reader's not-found code comes back.
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NOT_FOUND, Msr.msr_getMSRData(ref read));

            Assert.Equal(Success, Msr.msr_switchUSBInterfaceMode(true));
            Assert.Equal(new byte[] { 0x31 }, AugustaReader.GetSetting(0x23));
        }

        // Power on gives the card's ATR, which the ICC status gives too; an APDU exchange answers with SW1 SW2 and
        // counts in the KSN; an empty APDU is rejected before it is sent; the reading mode set and got; power off.
        [Fact]
        public void Icc_PowerOnApduAndKsn()
        {
            Open();
            byte[] atr = null, answer = null, ksn = null;
            Assert.Equal(Success, Icc.icc_powerOnICC(ref atr));
            Assert.Equal(AugustaReader.Atr, atr);
            byte status = 0;
            Assert.Equal(Success, Icc.icc_getICCReaderStatus(ref status));
            // Bit 0x02 of the reader status is set while the card is powered and cleared by power
            // off.
            Assert.Equal(0x02, status & 0x02);
            byte[] iccStatus = null;
            Assert.Equal(Success, Icc.icc_getICCStatus(ref iccStatus, ref atr));
            Assert.Equal(new byte[] { status }, iccStatus);
            Assert.Equal(AugustaReader.Atr, atr);

            Assert.Equal(Success, Icc.icc_exchangeAPDU("0084000008", ref answer));
            // The APDU asks for 8 bytes; the answer holds one leading byte, those 8, then SW1 SW2
            // at offset 9.
            Assert.Equal(1 + 8 + 2, answer.Length);
            Assert.Equal(new byte[] { 0x90, 0x00 }, Common.subBytes(answer, 9, 2));
            Assert.Equal(Success, Icc.icc_getAPDU_KSN(ref ksn));
            // The last KSN byte counts exchanges: 1 after the first APDU.
            Assert.Equal(1, ksn[9]);
            // An empty APDU fails without reaching the reader.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_FAIL, Icc.icc_exchangeAPDU("", ref answer));

            byte type = 9;
            Assert.Equal(Success, Icc.icc_setKeyTypeForICCDUKPT(1));
            Assert.Equal(Success, Icc.icc_getKeyTypeForICCDUKPT(ref type));
            Assert.Equal(1, type);
            string mode = null;
            Assert.Equal(Success, Icc.icc_setReadingCharacteristics(1));
            Assert.Equal(Success, Icc.icc_getReadingCharacteristics(ref mode));
            Assert.Equal("1", mode);
            Assert.Equal(Success, Icc.icc_powerOffICC());
            Assert.Equal(Success, Icc.icc_getICCReaderStatus(ref status));
            Assert.Equal(0, status & 0x02);
        }

        // The firmware version through the host's sharedController; a passthrough data command changes what the
        // MSR module reads; a function that builds no command answers BYTE_ARRAY_EMPTY.
        [Fact]
        public void Device_FirmwarePassthroughAndUnsupported()
        {
            Open();
            string version = null;
            Assert.Equal(Success, IDT_Device.sharedController.device_getFirmwareVersion(ref version));
            Assert.Equal(AugustaReader.FirmwareVersion, version);

            byte[] response = null;
            byte mask = 0;
            // The passthrough accepts hex with spaces; the reader ACKs, and the expiration mask
            // the MSR module then reads is the value this command wrote.
            Assert.Equal(Success, Device.device_sendDataCommand("53 50 01 31", true, ref response));
            Assert.Equal(new byte[] { Common.ACK }, response);
            Assert.Equal(Success, Msr.msr_getExpirationMask(ref mask));
            Assert.Equal(0x31, mask);

            // device_getBootloaderVersion builds no command for this reader, so nothing is sent.
            Assert.Equal(RETURN_CODE.BYTE_ARRAY_EMPTY, Device.device_getBootloaderVersion(ref version));
        }

        // A reader's NAK reply becomes the RETURN_CODE of its code, in each module's parse.
        [Fact]
        public void NakReplies_MapToTheirCode()
        {
            Open();
            var noCard = (RETURN_CODE)AugustaReader.ERROR_NO_CARD;
            byte[] answer = null, response = null;
            // The reader's NAK code comes back unchanged as a RETURN_CODE, whichever module parses
            // it.
            Assert.Equal(noCard, Icc.icc_exchangeAPDU("00A4040000", ref answer));
            AugustaReader.CardInserted = false;
            Assert.Equal(noCard, Icc.icc_powerOnICC(ref answer));

            var unknown = (RETURN_CODE)AugustaReader.ERROR_UNKNOWN_COMMAND;
            // Without the serial number setting, the reader answers unknown command.
            AugustaReader.Settings.Remove(AugustaReader.SERIAL_NUMBER);
            string serial = null;
            Assert.Equal(unknown, KbConfig.config_getSerialNumber(ref serial));
            Assert.Equal(unknown, Device.device_sendDataCommand("7846FE", true, ref response));
        }

        // Length checks: a command the module cannot build (a value too long for its length byte, a function with no
        // command) is not sent; a passthrough command that is not hex is empty.
        [Fact]
        public void LengthChecks_StopBeforeSending()
        {
            Open();
            byte[] value = null, response = null;
            // 255 bytes is one too many for the setting's length byte; 254 is accepted and read
            // back whole.
            Assert.Equal(RETURN_CODE.MP_ERROR_INVALID_COMMAND_BYTE, Msr.msr_setSetting(0x61, new byte[255]));
            Assert.Equal(Success, Msr.msr_setSetting(0x61, new byte[254]));
            Assert.Equal(Success, Msr.msr_getSetting(0x61, ref value));
            Assert.Equal(254, value.Length);
            // The KB config module cannot build this command, though Augusta_config's version
            // succeeds.
            Assert.Equal(RETURN_CODE.LENGTH_ERROR, KbConfig.config_setLEDController(true, true));
            // An odd number of hex digits gives no bytes; an empty string gets no response.
            Assert.Equal(RETURN_CODE.BYTE_ARRAY_EMPTY, Device.device_sendDataCommand("784", true, ref response));
            Assert.Equal(RETURN_CODE.DEVICE_RESPONSE_NULL, Device.device_sendDataCommand("", true, ref response));
        }
    }
}
