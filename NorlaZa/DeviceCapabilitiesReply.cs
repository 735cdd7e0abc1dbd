/*
 * Models a device's reply to a capabilities query: three status strings plus a tree of capability
 * groups covering payment types, card entry methods, transaction-flow options and encryption. Each
 * group keeps its values in public underscore fields, which other code fills in, and exposes them
 * through get-only properties of matching names that just return those fields, so a property
 * always shows the field's current value.
 */
namespace NorlaZa
{
    public class DeviceCapabilitiesReply
    {
        /// <summary>
        /// The strings start as empty rather than null and the capability tree is built up front,
        /// so a reply can be read before any data is filled in without null checks on these four
        /// members.
        /// </summary>
        public DeviceCapabilitiesReply()
        {
            response = "";
            responsecode = "";
            description = "";
            capabilities = new DeviceCaps();
        }

        public class DeviceCaps
        {
            /// <summary>
            /// Each group is created along with its DeviceCaps, so callers can set a group's fields
            /// directly without allocating the group first.
            /// </summary>
            public PaymentTypes paymenttypes = new PaymentTypes();
            public EntryTypes entrytypes = new EntryTypes();
            public TransactionFlow transactionflow = new TransactionFlow();
            public Encryption encryption = new Encryption();

            /// <summary>
            /// The lowercase properties have no setters, so values can only be written through the
            /// underscore fields.
            /// </summary>
            public class PaymentTypes
            {
                public OptionState _credit;
                public OptionState _debit;
                public OptionState _gift;
                public OptionState _loyalty;
                public OptionState _checks;
                public OptionState credit { get { return _credit; } }
                public OptionState debit { get { return _debit; } }
                public OptionState gift { get { return _gift; } }
                public OptionState loyalty { get { return _loyalty; } }
                public OptionState checks { get { return _checks; } }
            }
            public class EntryTypes
            {
                public OptionState _keyed;
                public OptionState _swiped;
                public OptionState _emv;
                public OptionState _PIN;
                public OptionState _contactlessmsr;
                public OptionState _contactlessemv;
                public OptionState keyed { get { return _keyed; } }
                public OptionState swiped { get { return _swiped; } }
                public OptionState emv { get { return _emv; } }
                public OptionState PIN { get { return _PIN; } }
                public OptionState contactlessmsr { get { return _contactlessmsr; } }
                public OptionState contactlessemv { get { return _contactlessemv; } }
            }
            public class TransactionFlow
            {
                public OptionState _surcharge;
                public OptionState _tip;
                public OptionState _cashback;
                public OptionState _tax;
                public OptionState _signature;
                public OptionState _receipt;
                public OptionState _customform;
                public OptionState _customprompt;
                public OptionState _customsignature;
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
            /// <summary>
            /// Encryption is a struct, so var e = caps.encryption makes a separate copy, and
            /// setting e._carddata leaves caps.encryption unchanged. Writing
            /// caps.encryption._carddata changes it in place. _carddata starts as null, unlike the
            /// reply's strings.
            /// </summary>
            public struct Encryption
            {
                public string _carddata;
                public string carddata { get { return _carddata; } }
            }
        }

        public string response { get; set; }
        public string responsecode { get; set; }
        public string description { get; set; }
        /// <summary>
        /// The public setter lets callers replace capabilities or set it to null after
        /// construction, overriding the constructor's default.
        /// </summary>
        public DeviceCaps capabilities { get; set; }
    }
}
