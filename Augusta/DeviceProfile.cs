/*
 * Flags which reader features a device offers (MSR, PIN, ICC, contactless, and EMV L2 for ICC and
 * contactless) and which virtual LCD, MSR and PIN devices it needs.
 */
using System;

namespace Augusta
{
    class DeviceProfile
    {
        public Boolean supportMSR = false;
        public Boolean supportPIN = false;
        public Boolean supportICC = false;
        public Boolean supportCTL = false;

        public Boolean supportICCEMVL2 = false;
        public Boolean supportCTLSEMVL2 = false;

        public Boolean needVirtualDeviceLCD = false;
        public Boolean needVirtualDeviceMSR = false;
        public Boolean needVirtualDevicePIN = false;

        /// <summary>
        /// Resets all nine flags to false, their initial values, so one profile can be refilled for
        /// another device.
        /// </summary>
        public void defaultSet()
        {
            supportMSR = false;
            supportPIN = false;
            supportICC = false;
            supportCTL = false;

            supportICCEMVL2 = false;
            supportCTLSEMVL2 = false;

            needVirtualDeviceLCD = false;
            needVirtualDeviceMSR = false;
            needVirtualDevicePIN = false;
        }
    }
}
