namespace Melmevo.VBox.Setup.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ADC02_TC8Resources
    {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ADC02_TC8Resources()
        {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Melmevo.VBox.Setup.Properties.ADC02_TC8Resources", typeof(ADC02_TC8Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        
        internal static string DegreesCelsius {
            get {
                return ResourceManager.GetString("DegreesCelsius", resourceCulture);
            }
        }
        
        internal static string DegreesFahrenheit {
            get {
                return ResourceManager.GetString("DegreesFahrenheit", resourceCulture);
            }
        }
        
        internal static string DegreesKelvin {
            get {
                return ResourceManager.GetString("DegreesKelvin", resourceCulture);
            }
        }
        
        internal static string Volts {
            get {
                return ResourceManager.GetString("Volts", resourceCulture);
            }
        }
    }
}
