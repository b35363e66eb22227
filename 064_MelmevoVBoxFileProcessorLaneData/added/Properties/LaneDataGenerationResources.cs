namespace Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin.Properties {
    /// <summary>
    /// The plug-in's texts, read from LaneDataGenerationResources.resx (the strongly typed class the plug-in's files use).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class LaneDataGenerationResources {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Melmevo.VBoxFileProcessor.LaneDataGenerationPlugin.Properties.LaneDataGenerationResources", typeof(LaneDataGenerationResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
    }
}
