using System;

namespace Example
{
    static class TaldeToExample
    {
        public static void Run(string url)
        {
        }
    }
}
