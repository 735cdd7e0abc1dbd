/*
 * Runs NorlaZa's Converters on a filled DeviceConnectReply and prints each result. It shows an
 * enum turned into a string, the reply turned into a field dictionary, and a dictionary with keys
 * in differing case applied to a new reply. It ends with serializing the reply.
 */
using System;
using System.Collections.Generic;
using NorlaZa;

namespace Example
{
    static class NorlaZaExample
    {
        public static void Run()
        {
            var reply = new DeviceConnectReply { response = "SUCCESS", deviceMake = "ID TECH", deviceModel = "Augusta KB" };

            Console.WriteLine("FromEnumToString(EntryMode.ChipRead): " + Converters.FromEnumToString(EntryMode.ChipRead));
            foreach (var pair in Converters.FromObjectToDictionary(reply))
                Console.WriteLine("FromObjectToDictionary: " + pair.Key + " = " + pair.Value);
            var copy = (DeviceConnectReply)Converters.FromDictionaryToObject(
                new Dictionary<string, string> { { "RESPONSE", "ERROR" }, { "Description", "no reader" } }, new DeviceConnectReply());
            Console.WriteLine("FromDictionaryToObject: " + copy.response + ", " + copy.description);
            Console.WriteLine("Serialize: " + Converters.Serialize(reply));
        }
    }
}
