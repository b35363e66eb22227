/*
 * Gives static access to this add-on's localized strings by forwarding every call to the SRBase
 * core methods on one lazily created SR instance. Lookups read from Resources.ResourceManager
 * through the ResourceManager override, while the custom-string methods set, test, read and remove
 * per-name values through the base's core methods.
 */
namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Python
{
    using QuaneniaSoftware.Properties;
    using System.Resources;

    public sealed class SR : SRBase
    {
        private static volatile SR instance;

        private SR()
        {
        }

        /// <summary>
        /// Created on first access from any static method; the private constructor stops callers
        /// from making other instances.
        /// </summary>
        private static SR Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SR();
                }
                return instance;
            }
        }

        public static void ClearCustomStrings()
        {
            Instance.ClearCustomStringsCore();
        }

        public static bool ContainsCustomString(string name)
        {
            return Instance.ContainsCustomStringCore(name);
        }

        public static string GetCustomString(string name)
        {
            return Instance.GetCustomStringCore(name);
        }

        public static string GetString(string name)
        {
            return Instance.GetStringCore(name, null);
        }

        /// <summary>
        /// The enum member's name becomes the resource key, so
        /// SRName.IntelliPromptPopupContentParameterPrefix looks up
        /// "IntelliPromptPopupContentParameterPrefix", and each member name must match a key.
        /// </summary>
        public static string GetString(SRName name)
        {
            return GetString(name.ToString());
        }

        public static string GetString(string name, params object[] args)
        {
            return Instance.GetStringCore(name, args);
        }

        public static string GetString(SRName name, params object[] args)
        {
            return GetString(name.ToString(), args);
        }

        public static void RemoveCustomString(string name)
        {
            Instance.RemoveCustomStringCore(name);
        }

        public static void SetCustomString(string name, string value)
        {
            Instance.SetCustomStringCore(name, value);
        }

        public override ResourceManager ResourceManager
        {
            get
            {
                return Resources.ResourceManager;
            }
        }
    }
}
