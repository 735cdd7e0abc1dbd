// The Augusta reader modules run the way ID TECH's SDK hosts them (here its stand-in, stubs/IDTechSDK, with its
// simulated reader): the host opens the reader, then calls the modules' static functions by name (reflection on the
// program's assembly), and prints what they give back.
using System;
using System.Linq;
using System.Reflection;
using IDTechSDK;

namespace Example
{
    public static class AugustaExample
    {
        /// <summary>
        /// Module types are looked up by name in the assembly that holds AugustaSpeedMain, so they
        /// must be compiled into it.
        /// </summary>
        static readonly Assembly modules = typeof(TaldeToAugustaKBSpeed.AugustaSpeedMain).Assembly;

        public static void Run()
        {
            AugustaReader.PowerUp();
            Console.WriteLine("reader opened: " + Profile.discoverDevice());

            // configuration and device (Augusta_KB_config, Augusta_device)
            object[] args = Call("Augusta_KB_config.IDTech_config", "config_getModelNumber", "");
            Console.WriteLine("model number: " + args[0]);
            args = Call("Augusta_KB_config.IDTech_config", "config_getSerialNumber", "");
            Console.WriteLine("serial number: " + args[0]);
            args = Call("Augusta_device.IDTech_device", "device_getFirmwareVersion", "");
            Console.WriteLine("firmware version: " + args[0]);

            // MSR (Augusta_KB_msr): the expiration mask setting (0x50) written, then read back
            Call("Augusta_KB_msr.IDTech_msr", "msr_setExpirationMask", false);
            // The argument's type must match the parameter's exact type, or Invoke throws; hence
            // the byte cast.
            args = Call("Augusta_KB_msr.IDTech_msr", "msr_getExpirationMask", (byte)0);
            Console.WriteLine("expiration mask setting: 0x" + ((byte)args[0]).ToString("X2"));

            // ICC (Augusta_icc)
            args = Call("Augusta_icc.IDTech_icc", "icc_powerOnICC", new byte[0]);
            Console.WriteLine("ATR: " + Common.getHexStringFromBytes((byte[])args[0]));

            // EMV (Augusta_emv) and the parser (Augusta_parse)
            AugustaEmvExample.Run();

            // Closed only after AugustaEmvExample.Run, which uses the same reader.
            Profile.closeAllDevices();
        }

        // calls the module function of that name (as the host does) and prints its return code; gives back the
        // arguments, ref arguments as the function set them
        internal static object[] Call(string module, string function, params object[] args)
        {
            // GetType throws if the module is missing. First throws if no method matches the name
            // and argument count, and picks the first when several do.
            MethodInfo method = modules.GetType(module, true)
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .First(m => m.Name == function && m.GetParameters().Length == args.Length);
            // A null target works only for static functions. Invoke copies ref and out results
            // back into args.
            object rt = method.Invoke(null, args);
            Console.WriteLine(function + ": " + rt);
            return args;
        }
    }
}
