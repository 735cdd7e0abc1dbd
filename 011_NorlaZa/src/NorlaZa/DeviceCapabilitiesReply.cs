namespace NorlaZa
{
    public class DeviceCapabilitiesReply
    {
        public DeviceCapabilitiesReply()
        {
            response = "";
            responsecode = "";
            description = "";
            capabilities = new DeviceCaps();
        }

        public class DeviceCaps
        {
            public PaymentTypes paymenttypes = new PaymentTypes();
            public EntryTypes entrytypes = new EntryTypes();
            public TransactionFlow transactionflow = new TransactionFlow();
            public Encryption encryption = new Encryption();

            public static OptionState _credit;
            public static OptionState _debit;
            public static OptionState _gift;
            public static OptionState _loyalty;
            public static OptionState _checks;
            public static OptionState _keyed;
            public static OptionState _swiped;
            public static OptionState _emv;
            public static OptionState _PIN;
            public static OptionState _contactlessmsr;
            public static OptionState _contactlessemv;
            public static OptionState _surcharge;
            public static OptionState _tip;
            public static OptionState _cashback;
            public static OptionState _tax;
            public static OptionState _signature;
            public static OptionState _receipt;
            public static OptionState _customform;
            public static OptionState _customprompt;
            public static OptionState _customsignature;
            public static string _carddata;

            public class PaymentTypes
            {
                public OptionState credit { get { return _credit; } }
                public OptionState debit { get { return _debit; } }
                public OptionState gift { get { return _gift; } }
                public OptionState loyalty { get { return _loyalty; } }
                public OptionState checks { get { return _checks; } }
            }
            public class EntryTypes
            {
                public OptionState keyed { get { return _keyed; } }
                public OptionState swiped { get { return _swiped; } }
                public OptionState emv { get { return _emv; } }
                public OptionState PIN { get { return _PIN; } }
                public OptionState contactlessmsr { get { return _contactlessmsr; } }
                public OptionState contactlessemv { get { return _contactlessemv; } }
            }
            public class TransactionFlow
            {
                public OptionState surcharge { get { return _surcharge; } }
                public OptionState tip { get { return _tip; } }
                public OptionState cashback { get { return _cashback; } }
                public OptionState tax { get { return _tax; } }
                public OptionState signature { get { return _signature; } }
                public OptionState receipt { get { return _receipt; } }
                public OptionState customform { get { return _customform; } }
                public OptionState customprompt { get { return _customprompt; } }
                public OptionState customsignature { get { return _customsignature; } }
            }
            public struct Encryption
            {
                string carddata { get { return _carddata; } }
            }
        }

        public string response { get; set; }
        public string responsecode { get; set; }
        public string description { get; set; }
        public DeviceCaps capabilities { get; set; }
    }
}
