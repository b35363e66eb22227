#define CODE_ANALYSIS

namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Python
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0"), DebuggerNonUserCode]
    public class Resources
    {
        private static CultureInfo resourceCulture;
        private static ResourceManager resourceManager;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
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

        public static string IntelliPromptCompletionFilterButtonClassesToolTip
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterButtonClassesToolTip", resourceCulture);
            }
        }

        public static string IntelliPromptCompletionFilterButtonFunctionsToolTip
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterButtonFunctionsToolTip", resourceCulture);
            }
        }

        public static string IntelliPromptCompletionFilterButtonKeywordsToolTip
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterButtonKeywordsToolTip", resourceCulture);
            }
        }

        public static string IntelliPromptCompletionFilterButtonModulesToolTip
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterButtonModulesToolTip", resourceCulture);
            }
        }

        public static string IntelliPromptCompletionFilterButtonPackagesToolTip
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterButtonPackagesToolTip", resourceCulture);
            }
        }

        public static string IntelliPromptCompletionFilterButtonVariablesToolTip
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterButtonVariablesToolTip", resourceCulture);
            }
        }

        public static string IntelliPromptCompletionFilterTabAllText
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterTabAllText", resourceCulture);
            }
        }

        public static string IntelliPromptCompletionFilterTabPublicText
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptCompletionFilterTabPublicText", resourceCulture);
            }
        }

        public static string IntelliPromptPopupContentConstantPrefix
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptPopupContentConstantPrefix", resourceCulture);
            }
        }

        public static string IntelliPromptPopupContentParameterPrefix
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptPopupContentParameterPrefix", resourceCulture);
            }
        }

        public static string IntelliPromptPopupContentVariablePrefix
        {
            get
            {
                return ResourceManager.GetString("IntelliPromptPopupContentVariablePrefix", resourceCulture);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("QuaneniaSoftware.Products.SyntaxEditor.Addons.Python.Resources", typeof(Resources).Assembly);
                }
                return resourceManager;
            }
        }
    }
}
