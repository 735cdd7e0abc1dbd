/*
 * Drives the IDTech SDK's EMV and MSR functions against the simulated AugustaReader, checking both
 * their return codes and what reaches the SDK callback. The constructor powers up and opens the
 * reader the way the SDK host does. It then registers a callback that appends each event's state,
 * card data and return code to the calls list under a lock, and Dispose unregisters it. Swipe
 * feeds ASCII track text to the reader. WaitForCard polls the list for up to five seconds for
 * results that arrive on another thread. xUnit builds a new instance per test, so each test starts
 * with an empty list and a freshly opened reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IDTechSDK;
using Xunit;
using EmvModule = Augusta_emv.IDTech_emv;
using Msr = Augusta_KB_msr.IDTech_msr;

namespace TaldeToAugustaKBSpeed.Tests.Emv
{
    // The EMV module (Augusta_emv) and the parser (Augusta_parse) on the simulated reader, opened as the SDK host opens it; what the
    // reader sends reaches the callback a caller registers.
    public class EmvTests : IDisposable
    {
        const RETURN_CODE Success = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        /// <summary>
        /// Tracks carry their start and end sentinels. The plaintext parse expects each track
        /// without its trailing '?' and one character shorter, while the encrypted format keeps the
        /// full length.
        /// </summary>
        const string Track1 = "%B4111111111111111^DOE/JOHN^2512101000000000?";
        const string Track2 = ";4111111111111111=25121010000000000?";
        const string Track3 = ";011234567890123456=7247241000000000?";
        /// <summary>
        /// These TLV byte strings are handed to the reader and expected back byte for byte from the
        /// matching retrieve calls.
        /// </summary>
        static readonly byte[] Terminal = Common.getByteArray("9F1C085445524D303030319F1A0208405F2A020840");
        static readonly byte[] Aid = Common.getByteArray("A0000000031010");
        static readonly byte[] AidTlv = Common.getByteArray("9F0902008C9F1B0400003A985F360102");

        /// <summary>
        /// One callback event. Data holds the callback's card argument; the data and emv arguments
        /// are not kept.
        /// </summary>
        class Call
        {
            public DeviceState State;
            public IDTTransactionData Data;
            public RETURN_CODE Rt;
        }

        /// <summary>
        /// Written by the callback on the SDK's thread and read by the tests, so the callback and
        /// WaitForCard take its lock.
        /// </summary>
        readonly List<Call> calls = new List<Call>();

        public EmvTests()
        {
            // The reader is powered up and the SDK's listening and status reset before discovery,
            // so the test works from an opened device; the assert fails the test if discovery does
            // not find it.
            AugustaReader.PowerUp();
            Profile.resumeListen();
            IDT_Device.resetSDKStatus();
            Assert.True(Profile.discoverDevice());
            // Registered after discovery, so only events from this test's own commands and swipes
            // are recorded.
            IDT_Device.setCallback((state, data, card, emv, rt) => { lock (calls) calls.Add(new Call { State = state, Data = card, Rt = rt }); });
        }

        public void Dispose()
        {
            // Unregistering keeps later tests' events out of this instance's list.
            IDT_Device.setCallback(null);
        }

        static byte[] Swipe(string card)
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes(card);
            AugustaReader.Swipe(data);
            return data;
        }

        // what the reader sends after a reply reaches the callback on another thread
        IDTTransactionData WaitForCard(Func<IDTTransactionData, bool> match)
        {
            IDTTransactionData found = null;
            // Under the lock, takes the latest non-null card data that satisfies match. found is
            // assigned inside the lambda so the hit survives the wait. SpinUntil retries for up to
            // 5000 ms, and the assert fails the test on timeout.
            Assert.True(SpinWait.SpinUntil(() => { lock (calls) return (found = calls.Select(c => c.Data).LastOrDefault(d => d != null && match(d))) != null; }, 5000));
            return found;
        }

        // Terminal data, its terminal ID and an AID set are what is retrieved, then removed; the major configuration
        // set and got; a transaction started (its key check agrees with Augusta_device's: the data key is out), then cancelled.
        [Fact]
        public void Emv_TerminalDataAndAid_SetRetrievedRemoved_TransactionStartedAndCancelled()
        {
            byte[] tlv = null;
            Assert.Equal(Success, EmvModule.emv_setTerminalData(Terminal));
            Assert.Equal(Success, EmvModule.emv_retrieveTerminalData(ref tlv));
            Assert.Equal(Terminal, tlv);
            string id = null;
            Assert.Equal(Success, EmvModule.emv_setTerminalID("TERM0002"));
            Assert.Equal(Success, EmvModule.emv_getTerminalID(ref id));
            Assert.Equal("TERM0002", id);
            int configuration = 0;
            Assert.Equal(Success, EmvModule.emv_setTerminalMajorConfiguration(5));
            Assert.Equal(Success, EmvModule.emv_getTerminalMajorConfiguration(ref configuration));
            Assert.Equal(5, configuration);

            byte[][] aids = null;
            Assert.Equal(Success, EmvModule.emv_setApplicationData(Aid, AidTlv));
            Assert.Equal(Success, EmvModule.emv_retrieveAIDList(ref aids));
            Assert.Equal(new[] { Aid }, aids);
            Assert.Equal(Success, EmvModule.emv_retrieveApplicationData(Aid, ref tlv));
            Assert.Equal(AidTlv, tlv);

            Assert.Equal(Success, EmvModule.emv_removeApplicationData(Aid));
            // Once removed, the retrieve returns the reader's not-found error, cast from the
            // simulator's constant to RETURN_CODE.
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NOT_FOUND, EmvModule.emv_retrieveApplicationData(Aid, ref tlv));
            Assert.Equal(Success, EmvModule.emv_removeTerminalData());
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NOT_FOUND, EmvModule.emv_retrieveTerminalData(ref tlv));

            // With no data key loaded, the start still succeeds and only clears the SDK's data-key
            // flag.
            AugustaReader.DataKeyLoaded = false;
            Assert.Equal(Success, EmvModule.emv_startTransaction(1.23, 0, 2, 0, 30, null, false));
            Assert.False(IDT_Device.isCheckDataKeyExist);
            Assert.True(AugustaReader.TransactionStarted);
            // An amount of 1.23 reaches the reader as tag 9F02 with value "000000000123", meaning
            // 123 minor units zero-padded to twelve digits.
            Assert.Equal("000000000123", AugustaReader.TransactionTags["9F02"]);
            // emvEvent is set while a transaction is open and is cleared again by the cancel.
            Assert.True(IDT_Device.emvEvent);
            Assert.Equal(Success, EmvModule.emv_cancelTransaction());
            Assert.False(AugustaReader.TransactionStarted);
            Assert.False(IDT_Device.emvEvent);
            Assert.Contains(calls, c => c.State == DeviceState.ExchangeTxnData);
        }

        // A swipe in the reader's plaintext and encrypted formats, a notification and an unknown frame reach the
        // callback as IDTTransactionData.
        [Fact]
        public void Parse_Swipes_Notification_UnknownFrame_ReachTheCallback()
        {
            // Encryption 0 selects the plaintext format. calls.Single also proves that this one
            // swipe produced exactly one callback event.
            Assert.Equal(Success, Msr.msr_setSwipeEncryption(0));
            Swipe(Track1 + Track2);
            IDTTransactionData plain = calls.Single().Data;
            Assert.Equal(DeviceState.IDT_Device_StartTransaction, calls.Single().State);
            Assert.Equal(EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR, plain.Event);
            Assert.Equal(Track1.TrimEnd('?'), plain.msr_track1);
            Assert.Equal(Track1.Length - 1, plain.msr_track1Length);
            Assert.Equal(Track2.TrimEnd('?'), plain.msr_track2);
            Assert.Equal(Track2.Length - 1, plain.msr_track2Length);

            // With encryption 1 the tracks come back masked. For the sixteen-digit PAN the first
            // six and last four digits are kept, and for track 3 the first six and last four of
            // its eighteen digits are kept.
            Assert.Equal(Success, Msr.msr_setSwipeEncryption(1));
            Swipe(Track1 + Track2 + Track3);
            IDTTransactionData enc = calls.Last().Data;
            Assert.Equal(EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR, enc.Event);
            Assert.Equal("%B411111******1111^DOE/JOHN^2512101000000000?", enc.msr_track1);
            Assert.Equal(";411111******1111=25121010000000000?", enc.msr_track2);
            Assert.Equal(";011234********3456=7247241000000000?", enc.msr_track3);
            // The lengths reported here are the unmasked tracks' full lengths including '?',
            // unlike the plaintext case above.
            Assert.Equal(new[] { Track1.Length, Track2.Length, Track3.Length }, new[] { enc.msr_track1Length, enc.msr_track2Length, enc.msr_track3Length });
            Assert.Equal(48, enc.msr_encTrack1.Length);
            Assert.Equal(20, enc.msr_hashTrack3.Length);
            Assert.Equal(10, enc.msr_KSN.Length);
            Assert.Equal(CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_BDK, enc.captureEncryptType);

            // Cancelling a started transaction makes the last event a cancel notification instead
            // of card data.
            Assert.Equal(Success, EmvModule.emv_startTransaction(5, 0, 2, 0, 30, null, false));
            Assert.Equal(Success, EmvModule.emv_cancelTransaction());
            Call note = calls.Last();
            Assert.Equal(DeviceState.IDT_Device_NotificationReceived, note.State);
            Assert.Equal(EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_CANCEL_TRANSACTION, note.Data.Notification);

            // A frame the parser does not recognise still reaches the callback, as an UNKNOWN
            // event with no track data.
            AugustaReader.Send(new byte[] { 0x02, 0x3F, 0x03 });
            IDTTransactionData unknown = calls.Last().Data;
            Assert.Equal(EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_UNKNOWN, unknown.Event);
            Assert.Null(unknown.msr_track1);
        }

        // A transaction authenticated, its cardholder verification result sent, answered to a callback and completed
        // with the host's answer, which the reader's final result gives, and a swipe after it reaches the callback; a card
        // swiped during another ends it with its tracks and tags, which the transaction result then gives until the
        // transaction log is cleared.
        [Fact]
        public void Transaction_CompletedByTheHost_OrEndedByASwipe()
        {
            Assert.Equal(Success, EmvModule.emv_startTransaction(2.5, 0, 2, 0, 30, Common.getByteArray("9F3303E0F8C8"), false));
            Assert.Equal(Success, EmvModule.emv_authenticateTransaction(null));
            Assert.Equal(Success, EmvModule.emv_continueTransactionForCV(0, null));
            Assert.True(IDT_Device.emvEvent);
            Assert.Equal(Success, EmvModule.emv_callbackResponseMSR(Common.getByteArray("3B34")));
            // Completing with the host's answer bytes closes the transaction at once. Those bytes
            // come back as tag 8A in the final EMV result, which arrives asynchronously and so is
            // awaited with WaitForCard.
            Assert.Equal(Success, EmvModule.emv_completeTransaction(false, Common.getByteArray("3030"), null, null, null));
            Assert.False(AugustaReader.TransactionStarted);
            IDTTransactionData final = WaitForCard(d => d.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV);
            Assert.Equal(EMV_RESULT_CODE.EMV_RESULT_ONL_APPROVED_BYTERMINAL_ONL, final.emv_resultCode);
            Assert.Equal("3030", Common.processTLVUnencrypted(final.emv_unencryptedTags)["8A"]);
            Assert.False(IDT_Device.emvEvent);
            // After completion a swipe is reported as plain MSR data again.
            Swipe(Track1 + Track2);
            Assert.Equal(EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR, calls.Last().Data.Event);

            Assert.Equal(Success, EmvModule.emv_startTransaction(7, 0, 2, 0, 30, null, false));
            // A swipe while a transaction is open ends that transaction as an MSD success. It
            // carries track 2 complete with its sentinel, and tag 9F02 holds 7 as "000000000700".
            Swipe(Track1 + Track2);
            IDTTransactionData result = calls.Last().Data;
            Assert.Equal(EMV_RESULT_CODE.EMV_RESULT_MSD_SUCCESSFULL, result.emv_resultCode);
            Assert.Equal(Track2, result.msr_track2);
            Assert.Equal("000000000700", Common.processTLVUnencrypted(result.emv_unencryptedTags)["9F02"]);

            IDTTransactionData tags = null;
            // The requested tags come back in the order asked for, with tag 5A holding the swiped
            // PAN unmasked.
            Assert.Equal(Success, EmvModule.emv_retrieveTransactionResult(Common.getByteArray("9F025A9F03"), ref tags));
            Dictionary<string, string> read = Common.processTLVUnencrypted(tags.emv_unencryptedTags);
            Assert.Equal(new[] { "9F02", "5A", "9F03" }, read.Keys);
            Assert.Equal("4111111111111111", read["5A"]);
            Assert.Equal(Success, EmvModule.emv_clearTransactionLog());
            // Clearing the log leaves nothing to retrieve, so the reader answers with its
            // no-transaction error.
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NO_TRANSACTION, EmvModule.emv_retrieveTransactionResult(Common.getByteArray("9F02"), ref tags));
        }

        // Other readers' results: a UniPay III fallback reply marking a retap, a fallback result reported once, a
        // result whose reversal flag is in its high byte; an ORIGA online approval with issuer advice.
        [Fact]
        public void Parse_OtherReadersResults()
        {
            // The device type is switched so that frames handed to processReceivedData are parsed
            // as that reader's format.
            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
            byte[] track = System.Text.Encoding.ASCII.GetBytes(";411111******1111=2512?");
            // The card block embeds the track's own length, so the masked track 2 is parsed back
            // out exactly.
            byte[] card = Common.combineByteArrays(new byte[] { 0x80, 0x02, 0x00, (byte)track.Length, 0x00, 0x02, 0x00 }, track);
            IDT_Device.processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII,
                Common.combineByteArrays(Common.combineByteArrays(Common.getByteArray("0200000000110601"), card), new byte[3]));
            IDTTransactionData retap = calls.Last(c => c.State == DeviceState.IDT_Device_StartTransaction).Data;
            Assert.Equal(EMV_RESULT_CODE.EMV_RESULT_CHIP_RETAP, retap.emv_resultCode);
            Assert.Equal(";411111******1111=2512?", retap.msr_track2);

            // Clearing the list lets Single check that the fallback result is reported once.
            calls.Clear();
            IDT_Device.processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, Common.getByteArray("02000000000A01" + "9F0206000000000100000000"));
            Assert.Equal(EMV_RESULT_CODE.EMV_RESULT_CHIP_FALLBACK, calls.Single(c => c.State == DeviceState.IDT_Device_StartTransaction).Data.emv_resultCode);
            // This frame's reversal flag sits in the high byte, so reversal is set while advice
            // stays clear.
            IDT_Device.processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_UNIPAYIII, Common.getByteArray("02000000020101" + "9F0206000000000100000000"));
            IDTTransactionData reversal = calls.Last().Data;
            Assert.True(reversal.emv_hasReversal);
            Assert.False(reversal.emv_hasAdvise);

            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_ORIGA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
            // The ORIGA frame starts with an ASCII header that is followed by the result bytes.
            IDT_Device.processReceivedData(IDT_DEVICE_Types.IDT_DEVICE_ORIGA,
                Common.combineByteArrays(System.Text.Encoding.ASCII.GetBytes("ViVOtech2\0"), Common.getByteArray("023300099F02060000000001000000")));
            IDTTransactionData advice = calls.Last().Data;
            Assert.Equal(EMV_RESULT_CODE.EMV_RESULT_ONL_APPROVED_BYISSUER_ONL_ISSUER_ADVICE, advice.emv_resultCode);
            Assert.True(advice.emv_hasAdvise);
        }

        // CAPKs and CRL entries set are what is listed and retrieved, then removed.
        [Fact]
        public void CapksAndCrls_ListedRetrievedRemoved()
        {
            byte[] key = Common.getByteArray("A00000000399010100030100010123456789ABCDEF");
            // The CAPK list and the retrieve and remove calls identify a key by its first six
            // bytes, so the list returns only that identifier.
            byte[] id = key.Take(6).ToArray();
            byte[] got = null;
            Assert.Equal(Success, EmvModule.emv_setCAPK(key));
            Assert.Equal(Success, EmvModule.emv_retrieveCAPKList(ref got));
            Assert.Equal(id, got);
            Assert.Equal(Success, EmvModule.emv_retrieveCAPK(id, ref got));
            Assert.Equal(key, got);
            Assert.Equal(Success, EmvModule.emv_removeCAPK(id));
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NOT_FOUND, EmvModule.emv_retrieveCAPK(id, ref got));

            // Two nine-byte CRL entries. Removing the first leaves only the second in the list,
            // and removing it again returns not found.
            byte[] crl = Common.getByteArray("A00000000399000001A00000000399000002");
            Assert.Equal(Success, EmvModule.emv_setCRL(crl));
            Assert.Equal(Success, EmvModule.emv_removeCRL(crl.Take(9).ToArray()));
            Assert.Equal(Success, EmvModule.emv_retrieveCRLList(ref got));
            Assert.Equal(crl.Skip(9), got);
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NOT_FOUND, EmvModule.emv_removeCRL(crl.Take(9).ToArray()));
            // removeAllCRL empties the list, but retrieving it still succeeds with an empty array.
            Assert.Equal(Success, EmvModule.emv_removeAllCRL());
            Assert.Equal(Success, EmvModule.emv_retrieveCRLList(ref got));
            Assert.Empty(got);
        }

        // The checks the functions rest on: inputs they reject, a transaction command the reader refuses (NAK mapped to
        // RETURN_CODE, reported to the callback; a refused cancel listens again), a closed reader.
        [Fact]
        public void RejectedInputsAndRefusals_MapToReturnCodes()
        {
            // null terminal data and a four-byte fragment are both refused by the library as
            // LIB_PARAM_INVALID.
            Assert.Equal(RETURN_CODE.LIB_PARAM_INVALID, EmvModule.emv_setTerminalData(null));
            Assert.Equal(RETURN_CODE.LIB_PARAM_INVALID, EmvModule.emv_setTerminalData(new byte[] { 0x9F, 0x1C, 0x08, 0x54 }));
            Assert.Equal(RETURN_CODE.LIB_PARAM_INVALID, EmvModule.emv_setApplicationData(Aid, new byte[0]));
            byte[] key = null;
            // A five-byte CAPK identifier is refused, whereas six bytes are accepted in the CAPK
            // test.
            Assert.Equal(RETURN_CODE.LIB_PARAM_INVALID, EmvModule.emv_retrieveCAPK(new byte[5], ref key));
            string id = null;
            // A six-character terminal ID is refused where "TERM0002" was accepted. With no ID set
            // on this freshly opened reader, the get returns not found.
            Assert.Equal(RETURN_CODE.LIB_PARAM_INVALID, EmvModule.emv_setTerminalID("TERM01"));
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NOT_FOUND, EmvModule.emv_getTerminalID(ref id));

            // Authenticating with no open transaction draws a NAK. Its code is both returned and
            // reported to the callback as an EMVError event with that code.
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NO_TRANSACTION, EmvModule.emv_authenticateTransaction(null));
            Assert.Contains(calls, c => c.State == DeviceState.EMVError && c.Rt == (RETURN_CODE)AugustaReader.ERROR_NO_TRANSACTION);
            // The refused cancel still puts the SDK back to listening, which the following swipe
            // reaching the callback shows.
            Assert.Equal((RETURN_CODE)AugustaReader.ERROR_NO_TRANSACTION, EmvModule.emv_cancelTransaction());
            Swipe(Track1 + Track2);
            Assert.Equal(EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR, calls.Last().Data.Event);

            // Once the reader is unplugged, calls return DEVICE_NOT_OPEN_ERROR.
            AugustaReader.Unplug();
            Assert.Equal(RETURN_CODE.DEVICE_NOT_OPEN_ERROR, EmvModule.emv_retrieveTerminalData(ref key));
        }
    }
}
