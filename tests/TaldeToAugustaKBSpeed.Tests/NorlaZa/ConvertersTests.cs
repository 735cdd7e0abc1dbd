/*
 * Checks the NorlaZa Converters helpers against fixed inputs: enum values to their description
 * text, objects flattened to string dictionaries, dictionaries written back into objects, and
 * objects serialized to XML elements. Each test builds a reply or request, runs it through one
 * converter, and asserts exact keys, values, counts or element order. ReplyWithExtras stands for a
 * caller's type with a dictionary property. It shows that dictionary entries are spread into
 * top-level keys on the way out, and that keys matching no property are collected on the way in.
 * The tests share no state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NorlaZa;
using Xunit;

namespace TaldeToAugustaKBSpeed.Tests.NorlaZa
{
    public class ConvertersTests
    {
        // A caller's own reply type that carries the leftover keys in a dictionary property.
        public class ReplyWithExtras
        {
            public string response { get; set; } = "";
            public int amount { get; set; }
            /// <summary>
            /// Starts empty, so FromDictionaryToObject has a dictionary ready to take the keys that
            /// match no property.
            /// </summary>
            public Dictionary<string, string> extras { get; set; } = new Dictionary<string, string>();
        }

        [Fact]
        public void FromEnumToString_gives_the_description_not_the_name()
        {
            // The expected text has a space between the words, so the converter must return the
            // description rather than the enum member name.
            Assert.Equal("Chip Read", Converters.FromEnumToString(EntryMode.ChipRead));
            Assert.Equal("Fallback Swiped", Converters.FromEnumToString(EntryMode.FallbackSwiped));
        }

        [Fact]
        public void FromObjectToDictionary_lists_a_reply_and_spreads_a_dictionary_property()
        {
            var reply = new DeviceConnectReply { response = "SUCCESS", deviceModel = "Augusta" };
            var dict = Converters.FromObjectToDictionary(reply);
            Assert.Equal("SUCCESS", dict["response"]);
            Assert.Equal("Augusta", dict["deviceModel"]);
            // The test never sets deviceMake, so "unknown" must be the reply's own default carried
            // into the dictionary.
            Assert.Equal("unknown", dict["deviceMake"]);
            // Five keys, the same five members that the Serialize test lists in order.
            Assert.Equal(5, dict.Count);

            var extra = new ReplyWithExtras { amount = 7 };
            extra.extras.Add("batch", "12");
            var spread = Converters.FromObjectToDictionary(extra);
            // An int property comes out as its decimal text.
            Assert.Equal("7", spread["amount"]);
            Assert.Equal("12", spread["batch"]);
            // Only the dictionary's entries appear, not a key for the dictionary property itself.
            Assert.False(spread.ContainsKey("extras"));

            // a request whose ssl is still unset lists what is set
            var request = Converters.FromObjectToDictionary(new DeviceConnectRequest { commport = "COM3" });
            Assert.Equal("COM3", request["commport"]);
            // baudrate was not set, so the request's default of -1 appears as text.
            Assert.Equal("-1", request["baudrate"]);
            Assert.False(request.ContainsKey("ssl"));
        }

        [Fact]
        public void FromDictionaryToObject_matches_keys_in_any_case_parses_ints_and_keeps_leftovers()
        {
            // None of the keys matches a property name's case, and "Unknown" matches no property
            // at all.
            var dict = new Dictionary<string, string> { { "RESPONSE", "ERROR" }, { "Amount", "42" }, { "Unknown", "x" } };
            var result = (ReplyWithExtras)Converters.FromDictionaryToObject(dict, new ReplyWithExtras());
            Assert.Equal("ERROR", result.response);
            Assert.Equal(42, result.amount);
            Assert.Equal("x", result.extras["Unknown"]);
            // Only the unmatched key ends up in extras, and matched keys are not copied there as
            // well.
            Assert.Single(result.extras);

            var reply = (DeviceConnectReply)Converters.FromDictionaryToObject(
                new Dictionary<string, string> { { "devicemake", "ID TECH" } }, new DeviceConnectReply());
            Assert.Equal("ID TECH", reply.deviceMake);

            var request = (DeviceConnectRequest)Converters.FromDictionaryToObject(
                new Dictionary<string, string> { { "CommPort", "COM3" }, { "baudrate", "9600" } }, new DeviceConnectRequest { commport = null });
            Assert.Equal("COM3", request.commport);
            Assert.Equal(9600, request.baudrate);
        }

        [Fact]
        public void Serialize_writes_members_with_their_types_and_values()
        {
            var xml = Converters.Serialize(new DeviceConnectReply { response = "SUCCESS" });
            Assert.Equal("DeviceConnectReply", xml.Name.LocalName);
            XElement response = xml.Element("response");
            // The Type attribute carries the member's short CLR type name.
            Assert.Equal("String", (string)response.Attribute("Type"));
            Assert.Equal("SUCCESS", response.Value);
            // Elements follow the reply's member order.
            Assert.Equal(new[] { "response", "responsecode", "description", "deviceMake", "deviceModel" },
                xml.Elements().Select(e => e.Name.LocalName).ToArray());

            var list = Converters.Serialize(new ReplyWithExtras { amount = 3 });
            Assert.Equal("3", list.Element("amount").Value);
            Assert.Equal("Int32", (string)list.Element("amount").Attribute("Type"));
            // A generic type's name is spelled with "Of" joining the type and its arguments.
            Assert.Equal("DictionaryOfStringOfString", (string)list.Element("extras").Attribute("Type"));
        }

        // Each capabilities reply keeps its own device's values, the card data encryption among them.
        [Fact]
        public void DeviceCapabilitiesReply_keeps_each_devices_values()
        {
            var augusta = new DeviceCapabilitiesReply();
            var other = new DeviceCapabilitiesReply();
            // The backing fields are set directly, and the credit property at the assertion below
            // reads them back.
            augusta.capabilities.paymenttypes._credit = OptionState.Enabled;
            augusta.capabilities.encryption._carddata = "TDES";
            other.capabilities.paymenttypes._credit = OptionState.NotSupported;
            Assert.Equal(OptionState.Enabled, augusta.capabilities.paymenttypes.credit);
            // The nested capabilities, encryption and carddata members serialize as nested
            // elements down to the value.
            Assert.Equal("TDES", Converters.Serialize(augusta).Element("capabilities").Element("encryption").Element("carddata").Value);
        }
    }
}
