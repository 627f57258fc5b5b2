namespace VPResX {
    
    
    /// <summary>
    ///   Strongly-typed access to the plug-in's texts (VisuPressResX/Talmevio Build/CamExportScreen.resx).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CamExportScreen {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal CamExportScreen() {
        }
        
        /// <summary>
        ///   The ResourceManager of this class; the same resources that CamExportScreen.InitResourceManager loads.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VPP_CamExport.VisuPressResX.Talmevio_Build.CamExportScreen", typeof(CamExportScreen).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
