/*
 * Reads the server settings. BaseUri is parsed once, at first use of Instance, and fails if the
 * setting isn't a valid absolute URI. MaxAuthRetryCount is reread from the settings on every
 * access.
 */
using PowerPointConverter4Quamefen.Properties;
using System;

namespace PowerPointConverter4Quamefen
{
    class AppSettings
    {
        public Uri BaseUri { get; }

        public uint MaxAuthRetryCount => Settings.Default.MaxAuthRetryCount;

        private AppSettings()
        {
            BaseUri = new Uri(Settings.Default.ServerBaseUri);
        }

        public static AppSettings Instance { get; } = new AppSettings();
    }
}
