/*
 * Records command-line flags and is reset from Main before the app runs; Option1 counts as given
 * only when an argument matches it exactly, case included.
 */
using System;

namespace PowerPointConverter4Quamefen
{
    public class AppOptions
    {
        public static AppOptions Instance { get; } = new AppOptions();

        public bool IsOption1Specified { get; private set; }

        public static readonly string Option1 = "/Option1";

        public AppOptions Reset(string[] args)
        {
            IsOption1Specified = Array.FindIndex(args, a => a == Option1) >= 0;

            return this;
        }
    }
}
