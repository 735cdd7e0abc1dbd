// Stand-in for ID TECH's SDK (IDTechSDK): IDTechComm, the link to the reader. sendCommand hands the module's
// command to the simulated Augusta (AugustaReader) and gives back its reply; the comm object of Profile.getComm
// carries the link's modes (burst, auto-poll, EMV listening).
using System;

namespace IDTechSDK
{
    public partial class IDTechComm
    {
        // the last reply the reader sent, as sendCommand handed it back
        public static byte[] _lastResponse = new byte[0];
        public static bool inRKI = false;

        static bool expectNoResponse = false;
        static bool waitingForData = false;
        static int listenTimeout = 0;

        public bool isSRED = false;
        public bool isAlternate = false;
        public bool autoPoll = false;
        public bool burstMode = false;
        public bool processingEMV = false;
        bool listeningForEMV = false;

        // Sends cmd (the command as the module built it) to the reader and gives back its reply: with checkResponse
        // the frame is checked and removed (the reply's payload), without it the reply as it came over the link.
        public static RETURN_CODE sendCommand(byte[] cmd, ref byte[] response, bool checkResponse, int timeout = 1000)
        {
            if (cmd == null || cmd.Length == 0)
                return RETURN_CODE.BYTE_ARRAY_EMPTY;
            if (!AugustaReader.IsOpen)
                return RETURN_CODE.DEVICE_NOT_OPEN_ERROR;

            byte[] reply = AugustaReader.Answer(cmd);
            if (expectNoResponse)
            {
                expectNoResponse = false;
                response = new byte[] { Common.ACK };  // the link took the command
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (reply == null || reply.Length == 0)
                return RETURN_CODE.DEVICE_ERROR_TIMEOUT;

            response = checkResponse ? reply : AugustaReader.Frame(reply);
            _lastResponse = response;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        // the next command is sent without waiting for a reply
        public static void noResponse()
        {
            expectNoResponse = true;
        }

        public static void setListenTimeout(int milliseconds)
        {
            listenTimeout = milliseconds;
        }

        public static void waitForAdditionalData(bool wait)
        {
            waitingForData = wait;
        }

        public static void cancelWaitForAdditionalData()
        {
            waitingForData = false;
        }

        public static void cancelListenForDataLoop()
        {
            waitingForData = false;
        }

        public static void transactionCancel()
        {
            waitingForData = false;
        }

        // the link's connection state, as the host checks it before and after a long operation
        public static bool checkForConnect()
        {
            return AugustaReader.IsOpen;
        }

        public static bool checkForDisconect()
        {
            return !AugustaReader.IsOpen;
        }

        public bool isListeningForEMV()
        {
            return listeningForEMV;
        }

        public void pauseEMVListen()
        {
            listeningForEMV = false;
        }

        public void resumeEMVListen()
        {
            listeningForEMV = true;
        }

        // a command sent while the host listens for EMV data: it goes to the reader in between
        public RETURN_CODE insertCommand(byte[] cmd, ref byte[] response, bool checkResponse)
        {
            return sendCommand(cmd, ref response, checkResponse);
        }
    }
}
