namespace VPResX {
    
    
    /// <summary>
    ///   Strongly-typed access to the plug-in's texts (VisuPressResX/Talmevio Build/PdfOptionsScreen.resx).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class PdfOptionsScreen {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal PdfOptionsScreen() {
        }
        
        /// <summary>
        ///   The ResourceManager of this class; the same resources that PdfOptionsScreen.InitResourceManager loads into the application.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VPP_PdfReport.VisuPressResX.Talmevio_Build.PdfOptionsScreen", typeof(PdfOptionsScreen).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
