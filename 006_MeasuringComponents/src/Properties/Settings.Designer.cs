namespace MeasuringComponents.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.3.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public double CellIndiecesFontSize {
            get {
                return ((double)(this["CellIndiecesFontSize"]));
            }
            set {
                this["CellIndiecesFontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int CurrentSensorInterpolationVariant {
            get {
                return ((int)(this["CurrentSensorInterpolationVariant"]));
            }
            set {
                this["CurrentSensorInterpolationVariant"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DoOutputBenchmarkResults {
            get {
                return ((bool)(this["DoOutputBenchmarkResults"]));
            }
            set {
                this["DoOutputBenchmarkResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int FrontCellsStartIndex {
            get {
                return ((int)(this["FrontCellsStartIndex"]));
            }
            set {
                this["FrontCellsStartIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float NeutralValueForPressureAreaCalculation {
            get {
                return ((float)(this["NeutralValueForPressureAreaCalculation"]));
            }
            set {
                this["NeutralValueForPressureAreaCalculation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SerializeRecordsAsBinary {
            get {
                return ((bool)(this["SerializeRecordsAsBinary"]));
            }
            set {
                this["SerializeRecordsAsBinary"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseBorderedZonesFont {
            get {
                return ((bool)(this["UseBorderedZonesFont"]));
            }
            set {
                this["UseBorderedZonesFont"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF000000")]
        public string ZonesFontColorText {
            get {
                return ((string)(this["ZonesFontColorText"]));
            }
            set {
                this["ZonesFontColorText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double ZonesFontSize {
            get {
                return ((double)(this["ZonesFontSize"]));
            }
            set {
                this["ZonesFontSize"] = value;
            }
        }
    }
}
