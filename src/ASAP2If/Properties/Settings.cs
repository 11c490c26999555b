/*
 * Holds per-user display preferences for the bus log views in one shared object, read and written
 * through typed properties that index the base class's value store by key. Every access goes
 * through the static Default instance, which is wrapped for synchronized access, so views on
 * different threads share the same values. Values changed here last only for the running process
 * unless the base class's Save is called; after that they are reloaded on the next start.
 */
namespace bravelia.ASAP2If.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the new instance so that reads and writes of the value store are
        /// serialized. The field is created once, when the class is first used, and every caller
        /// shares it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Callers should always use Default, because a separately constructed Settings would hold
        /// its own in-memory copy and would not see changes made through this one.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CANLogShowCMD {
            get {
                return ((bool)(this["CANLogShowCMD"]));
            }
            set {
                this["CANLogShowCMD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CANLogShowRES {
            get {
                return ((bool)(this["CANLogShowRES"]));
            }
            set {
                this["CANLogShowRES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CANLogGrid {
            get {
                return ((bool)(this["CANLogGrid"]));
            }
            set {
                this["CANLogGrid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::bravelia.Comm.CAN.CANFilterIDs CANIDFilter {
            get {
                return ((global::bravelia.Comm.CAN.CANFilterIDs)(this["CANIDFilter"]));
            }
            set {
                this["CANIDFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::bravelia.Comm.LIN.LINFilterIDs LINIDFilter {
            get {
                return ((global::bravelia.Comm.LIN.LINFilterIDs)(this["LINIDFilter"]));
            }
            set {
                this["LINIDFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool J1939LogShowCMD {
            get {
                return ((bool)(this["J1939LogShowCMD"]));
            }
            set {
                this["J1939LogShowCMD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool J1939LogShowRES {
            get {
                return ((bool)(this["J1939LogShowRES"]));
            }
            set {
                this["J1939LogShowRES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::bravelia.Comm.CAN.CANFilterIDs J1939IDFilter {
            get {
                return ((global::bravelia.Comm.CAN.CANFilterIDs)(this["J1939IDFilter"]));
            }
            set {
                this["J1939IDFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int LogTimeDecimalCount {
            get {
                return ((int)(this["LogTimeDecimalCount"]));
            }
            set {
                this["LogTimeDecimalCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LINLogShowCMD {
            get {
                return ((bool)(this["LINLogShowCMD"]));
            }
            set {
                this["LINLogShowCMD"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LINLogShowRES {
            get {
                return ((bool)(this["LINLogShowRES"]));
            }
            set {
                this["LINLogShowRES"] = value;
            }
        }
    }
}
