namespace VALNEVIK.Huxley.ClientApplicationServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource1 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VALNEVIK.Huxley.ClientApplicationServices.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string STA_AO_FileName {
            get {
                return ResourceManager.GetString("STA_AO_FileName", resourceCulture);
            }
        }
        
        internal static string STA_AOLink_FolderName {
            get {
                return ResourceManager.GetString("STA_AOLink_FolderName", resourceCulture);
            }
        }
        
        internal static string STA_BASLink_FileName {
            get {
                return ResourceManager.GetString("STA_BASLink_FileName", resourceCulture);
            }
        }
        
        internal static string STA_Extract_FileName {
            get {
                return ResourceManager.GetString("STA_Extract_FileName", resourceCulture);
            }
        }
    }
}
