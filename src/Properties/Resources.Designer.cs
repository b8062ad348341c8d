namespace JetBrains.dotMemoryUnit.Properties {
    using System.Diagnostics;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("JetBrains.dotMemoryUnit.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AssertTraffic_Attribute_EmptyNamespacesArray {
            get {
                return ResourceManager.GetString("AssertTraffic_Attribute_EmptyNamespacesArray", resourceCulture);
            }
        }
        
        public static string AssertTraffic_Attribute_EmptyNamespaceString {
            get {
                return ResourceManager.GetString("AssertTraffic_Attribute_EmptyNamespaceString", resourceCulture);
            }
        }
        
        public static string CheckIsIgnored_Template {
            get {
                return ResourceManager.GetString("CheckIsIgnored_Template", resourceCulture);
            }
        }
        
        public static string DotMemoryUnitAttribute_Invalid_Template {
            get {
                return ResourceManager.GetString("DotMemoryUnitAttribute_Invalid_Template", resourceCulture);
            }
        }
        
        public static string DotMemoryUnitAttribute_SavingStrategy_NotSet {
            get {
                return ResourceManager.GetString("DotMemoryUnitAttribute_SavingStrategy_NotSet", resourceCulture);
            }
        }
        
        public static string DotMemoryUnitException_DefaultMessage {
            get {
                return ResourceManager.GetString("DotMemoryUnitException_DefaultMessage", resourceCulture);
            }
        }
        
        public static string HelpLink_Template {
            get {
                return ResourceManager.GetString("HelpLink_Template", resourceCulture);
            }
        }
        
        public static string InProcessServer_InitializationFailed {
            get {
                return ResourceManager.GetString("InProcessServer_InitializationFailed", resourceCulture);
            }
        }
        
        public static string InProcessServer_InvalidFactoryMethod {
            get {
                return ResourceManager.GetString("InProcessServer_InvalidFactoryMethod", resourceCulture);
            }
        }
        
        public static string InProcessServer_InvalidFormat {
            get {
                return ResourceManager.GetString("InProcessServer_InvalidFormat", resourceCulture);
            }
        }
        
        public static string InterfaceProperty_InvalidTypeException {
            get {
                return ResourceManager.GetString("InterfaceProperty_InvalidTypeException", resourceCulture);
            }
        }
        
        public static string NotInsideTest_Error_Template {
            get {
                return ResourceManager.GetString("NotInsideTest_Error_Template", resourceCulture);
            }
        }
        
        public static string ParallelRunning_Error {
            get {
                return ResourceManager.GetString("ParallelRunning_Error", resourceCulture);
            }
        }
        
        public static string QuerySet_Exception {
            get {
                return ResourceManager.GetString("QuerySet_Exception", resourceCulture);
            }
        }
        
        public static string RunNotUnderDmu_Exception_Template {
            get {
                return ResourceManager.GetString("RunNotUnderDmu_Exception_Template", resourceCulture);
            }
        }
        
        public static string TestOutput_Prefix {
            get {
                return ResourceManager.GetString("TestOutput_Prefix", resourceCulture);
            }
        }
        
        public static string TypeProperty_NotTypeException {
            get {
                return ResourceManager.GetString("TypeProperty_NotTypeException", resourceCulture);
            }
        }
        
        public static string xUnitOutput_Exception_Template {
            get {
                return ResourceManager.GetString("xUnitOutput_Exception_Template", resourceCulture);
            }
        }
    }
}
