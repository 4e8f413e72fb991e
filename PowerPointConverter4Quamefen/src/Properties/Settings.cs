/*
 * Typed access to application settings through a single synchronized instance. It exposes a
 * read-only, application-scoped server base URI and several user-scoped, writable values: logon
 * account, logon password, auth retry limit and log retention days. Each property reads and writes
 * the settings store under a key equal to its name.
 */
namespace PowerPointConverter4Quamefen.Properties {
    

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so access from several threads is serialized, and
        /// Default returns this same instance every time.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application-scoped, so it has only a getter and its value comes from the application
        /// configuration or the attribute default.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://service.example/")]
        public string ServerBaseUri {
            get {
                return ((string)(this["ServerBaseUri"]));
            }
        }
        
        /// <summary>
        /// User-scoped values like this one can be changed at run time; the empty default means
        /// nothing is stored until a value is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogonAccount {
            get {
                return ((string)(this["LogonAccount"]));
            }
            set {
                this["LogonAccount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogonPassword {
            get {
                return ((string)(this["LogonPassword"]));
            }
            set {
                this["LogonPassword"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 3; the getter casts the stored object to uint, so a value of another type
        /// stored under this key would fail the cast.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public uint MaxAuthRetryCount {
            get {
                return ((uint)(this["MaxAuthRetryCount"]));
            }
            set {
                this["MaxAuthRetryCount"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 1 and is read through the same uint cast as MaxAuthRetryCount.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public uint MaxDaysForKeepingLogs {
            get {
                return ((uint)(this["MaxDaysForKeepingLogs"]));
            }
            set {
                this["MaxDaysForKeepingLogs"] = value;
            }
        }
    }
}
