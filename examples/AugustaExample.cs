using System;

namespace Example
{
    static class AugustaExample
    {
        public static void Run()
        {
        }
    }
}
