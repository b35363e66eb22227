/*
 * Reads permission, customer and licence-generator settings from signed XML files and turns them
 * into permission flags, a customer name, function identifiers or a file location. Public loaders
 * choose a file (the per-program data folder first, then the assembly's own folder) and hand it to
 * Load. Load accepts a document only after a signature check, then tests the Assembly, Version and
 * UserName nodes in that order before it reads the requested node. The signature check first tries
 * an XML-DSig signature against this library's strong-name key, then a hex signature in the raw
 * file text against a key held in resources. SupportedPermissions exposes a Permission flag set
 * both as one value and as one bool per flag, and the signing methods append enveloped XML-DSig
 * signatures to a document's root.
 */
namespace Melmevo.Permissions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Enum type converter that passes the enum type and this library's resource manager to the
    /// GlobalisedEnumConverter base; it adds no behaviour of its own.
    /// </summary>
    public class LocalisedEnumeration : Melmevo.Core.GlobalisedEnumConverter
    {
        public LocalisedEnumeration(Type type) : base(type, Melmevo.Permissions.Properties.Resources.ResourceManager)
        { }
    }

    /// <summary>
    /// Holds a Permission flag set and mirrors each flag into a bool property, so a view can bind
    /// one checkbox per permission. The single enum field is the store that both the whole-value
    /// property and every bool property write to.
    /// </summary>
    public class SupportedPermissions : INotifyPropertyChanged
    {
        /// <summary>
        /// Each member is a distinct bit, so values combine with | and are tested with &amp;. None
        /// (0) means no permission, and LoadPermissionFile builds values of this type from file
        /// entries given as names or numbers.
        /// </summary>
        [Flags]
        public enum Permission
        {
            None = 0,
            Production = 0x01,
            Testing = 0x02,
            Support = 0x04,
            Development = 0x08,
            TheDeveloper = 0x10
        };
        /// <summary>
        /// Backing field shared by Permissions and every ...Checked setter; the bool setters write
        /// into it directly and never go through the Permissions setter.
        /// </summary>
        Permission permissions;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged and then, only for "Permissions", pushes each bit out to its bool
        /// property. Those setters notify under their own names, so the resync does not recurse.
        /// For example, Permissions = Production | Support (0x05) sets ProductionChecked and
        /// SupportChecked true and the other three false, and each setter re-applies its own bit,
        /// leaving 0x05.
        /// </summary>
        private void OnNotify(string PropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
            // Only a whole-value change needs the bools refreshed; a single bool change has
            // already updated its own bit in the shared field.
            if (PropertyName == "Permissions")
            {
                ProductionChecked = (this.Permissions & Permission.Production) == Permission.Production;
                SupportChecked = (this.Permissions & Permission.Support) == Permission.Support;
                TestingChecked = (this.Permissions & Permission.Testing) == Permission.Testing;
                DevelopmentChecked = (this.Permissions & Permission.Development) == Permission.Development;
                TheDeveloperChecked = (this.Permissions & Permission.TheDeveloper) == Permission.TheDeveloper;
            }
        }

        /// <summary>
        /// Replaces all flags at once and, through OnNotify, refreshes every bool property. There
        /// is no validation, so a bit with no named member, such as 0x20, is stored but has no bool
        /// to show it.
        /// </summary>
        public Permission Permissions
        {
            get { return permissions; }
            set 
            {
                permissions = value;
                OnNotify("Permissions");
            }
        }
        
        #region Boolean flags

        bool productionChecked;
        /// <summary>
        /// Setting true ORs the Production bit into the shared field, and setting false clears it
        /// with &amp; ~, leaving the other bits untouched. Only "ProductionChecked" is raised, not
        /// "Permissions"; the four properties below follow the same pattern for their own bits.
        /// </summary>
        public bool ProductionChecked
        {
            get { return productionChecked; }
            set
            {
                productionChecked = value;
                if (value)
                {
                    permissions |= Permission.Production;
                }
                else
                {
                    permissions &= ~Permission.Production;
                }
                OnNotify("ProductionChecked");
            }
        }
    
        bool supportChecked;
        public bool SupportChecked
        {
            get { return supportChecked; }
            set
            {
                supportChecked = value;
                if (value)
                {
                    permissions |= Permission.Support;
                }
                else
                {
                    permissions &= ~Permission.Support;
                }
                OnNotify("SupportChecked");
            }
        }
    
        bool testingChecked;
        public bool TestingChecked
        {
            get { return testingChecked; }
            set
            {
                testingChecked = value;
                if (value)
                {
                    permissions |= Permission.Testing;
                }
                else
                {
                    permissions &= ~Permission.Testing;
                }
                OnNotify("TestingChecked");
            }
        }
    
        bool developmentChecked;
        public bool DevelopmentChecked
        {
            get { return developmentChecked; }
            set
            {
                developmentChecked = value;
                if (value)
                {
                    permissions |= Permission.Development;
                }
                else
                {
                    permissions &= ~Permission.Development;
                }
                OnNotify("DevelopmentChecked");
            }
        }

        bool theDeveloperChecked;
        /// <summary>
        /// Same pattern for the TheDeveloper bit (0x10).
        /// </summary>
        public bool TheDeveloperChecked
        {
            get { return theDeveloperChecked; }
            set
            {
                theDeveloperChecked = value;
                if (value)
                {
                    permissions |= Permission.TheDeveloper;
                }
                else
                {
                    permissions &= ~Permission.TheDeveloper;
                }
                OnNotify("TheDeveloperChecked");
            }
        }

        #endregion
    }

    /// <summary>
    /// Static loaders, verifiers and signers for the permission XML files. No state is kept between
    /// calls, so every call reads and verifies the files again.
    /// </summary>
    public static class PermissionsFile
    {
        /// <summary>
        /// Joins all space-separated pieces and lower-cases the result with the current culture, so
        /// user names compare regardless of spaces and case: "John Smith" and "johnsmith" both
        /// become "johnsmith". An empty string returns empty; null throws because Split is called
        /// on it.
        /// </summary>
        public static string RemoveSpaces(string userName)
        {
            string[] parts = userName.Split(' ');
            for (int i = 1; i < parts.Length; i++)
            {
                parts[0] += parts[i];
            }
            return parts[0].ToLower();
        }

        /// <summary>
        /// Collects function identifiers from every XML file in folder that is written for
        /// softwareName.
        /// </summary>
        private static void ReadPermissions(string folder, string softwareName, out int[] permissions)
        {
            List<string> files = GetListOfPermissionFiles(folder);
            GetPermissions(files, softwareName, out permissions);
        }

        /// <summary>
        /// Same as the folder overload, but uses the directory holding the assembly file and the
        /// assembly's simple name.
        /// </summary>
        private static void ReadPermissions(Assembly assembly, out int[] permissions)
        {
            FileInfo fileInfo = new FileInfo(assembly.Location);
            List<string> files = GetListOfPermissionFiles(fileInfo.DirectoryName);
            GetPermissions(files, assembly.GetName().Name, out permissions);
        }

        /// <summary>
        /// Returns every *.xml path at the top level of folder only; a missing folder gives an
        /// empty list instead of an exception.
        /// </summary>
        private static List<string> GetListOfPermissionFiles(string folder)
        {
            List<string> fileNames = new List<string>();
            if (Directory.Exists(folder))
            {

                IEnumerable<string> files = Directory.EnumerateFiles(folder, "*.xml");
                foreach (string file in files)
                {
                    fileNames.Add(file);
                }
            }
            return fileNames;
        }

        /// <summary>
        /// Concatenates the identifiers from each file in enumeration order and keeps duplicates,
        /// so files giving [3,5] and [5] produce [3,5,5]. A file that fails to load or verify adds
        /// nothing, because LoadPermissionFile leaves its output empty.
        /// </summary>
        private static void GetPermissions(List<string> files, string softwareName, out int[] permissions)
        {
            List<int> supportedFunctions = new List<int>();
            foreach (string file in files)
            {
                int[] tempSupportedFunctions = new int[0];
                LoadPermissionFile(file, softwareName, out tempSupportedFunctions);
                foreach (int r in tempSupportedFunctions)
                {
                    supportedFunctions.Add(r);
                }
            }
            permissions = new int[supportedFunctions.Count];
            for (int i = 0; i < supportedFunctions.Count; i++)
            {
                permissions[i] = supportedFunctions[i];
            }
        }

        /// <summary>
        /// Yields identifiers from one file only if it verifies, its Assembly node names exactly
        /// softwareName, its UserName list holds the current Environment.UserName (compared through
        /// RemoveSpaces) and it has a CustomerFile node; otherwise the output keeps the empty array
        /// set first.
        /// </summary>
        private static void LoadPermissionFile(
           string inFile,
           string softwareName,
           out int[] permissions)
        {
            string[] enabledFeature = null;

            // Set first so every early exit hands back an empty array, never null.
            permissions = new int[0];
            XmlDocument xmlDocument = new XmlDocument();
            // Whitespace is kept because the signature digest covers the document as loaded;
            // dropping whitespace would change what is hashed.
            xmlDocument.PreserveWhitespace = true;
            bool documentLoaded = false;
            try
            {
                // Load errors are swallowed; documentLoaded stays false and nothing below reads
                // the document.
                xmlDocument.Load(inFile);
                documentLoaded = true;
            }
            catch
            {
                //Document not created
            }

            // The XML-DSig check runs first, and the raw-text hex format is tried only when it
            // fails.
            bool verified = VerifyPermissionsFile(xmlDocument);
            if (!verified)
            {
                verified = VerifyPermissionsFile(inFile);
            }

            if ((documentLoaded) && (verified))
            {
                // Values come from the node's last child's text; splitting on commas and requiring
                // one entry means the file must name exactly one program.
                XmlNode singleNode = xmlDocument.DocumentElement.SelectSingleNode("descendant::Assembly");
                if (singleNode != null)
                {
                    //Check we're enabling the permissions for the correct software
                    enabledFeature = singleNode.LastChild.InnerText.Split(',');
                    // Ordinal, case-sensitive comparison with the requested software name.
                    if ((enabledFeature.Length == 1) && (string.Equals(enabledFeature[0], softwareName)))
                    {
                        enabledFeature = null;
                        singleNode = xmlDocument.DocumentElement.SelectSingleNode("descendant::UserName");
                        if (singleNode != null)
                        {
                            enabledFeature = singleNode.LastChild.InnerText.Split(',');
                            foreach (string userName in enabledFeature)
                            {
                                // Each matching entry reads SupportedFunctions again, so a user
                                // listed twice repeats the same work with the same result.
                                if (string.Equals(RemoveSpaces(userName), RemoveSpaces(Environment.UserName)))
                                {
                                    singleNode = xmlDocument.DocumentElement.SelectSingleNode(string.Format("descendant::{0}", "CustomerFile"));
                                    if (singleNode != null)
                                    {
                                        string[] permissionsTaken = singleNode.LastChild.InnerText.Split(',');
                                        try
                                        {
                                            //Read out supported functions.
                                            List<int> supported = new List<int>();
                                            // A missing SupportedFunctions node makes the loop
                                            // throw, and the catch leaves permissions empty; a
                                            // non-numeric Identifier also discards the whole list,
                                            // since the array is assigned only after the loop.
                                            singleNode = xmlDocument.DocumentElement.SelectSingleNode("descendant::SupportedFunctions");
                                            foreach (XmlElement element in singleNode.ChildNodes)
                                            {
                                                if (element.Name == "Identifier")
                                                {
                                                    supported.Add(int.Parse(element.LastChild.InnerText));
                                                }
                                            }
                                            permissions = supported.ToArray();
                                        }
                                        catch
                                        {
                                            //Supported functions could not be read
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                xmlDocument = null;
            }
        }

        private static void LoadPermissionFile(
            string inFile,
            string softwareName,
            string nodeName,
            string userName,
            out int[] permissions)
        {
            permissions = null;
        }

        /// <summary>
        /// Shared loader behind the permission, customer and licence-generator lookups. It returns
        /// the requested node's comma-separated values, or null when any gate fails or nodeName is
        /// "LicenceGenerator", whose text goes to fileLocation instead. supportedFunctions is
        /// filled from SupportedFunctions/Identifier only for other node names.
        /// </summary>
        private static string[] Load(Assembly assembly, string inFile, string nodeName, string userName, out int[] supportedFunctions, out string fileLocation)
        {
            string[] enabledFeature = null;
            string[] permissionsTaken = null;
            // Outputs start empty so that every early exit returns defined values.
            supportedFunctions = new int[0];
            fileLocation = string.Empty;
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = true;
            bool documentLoaded = false;
            try
            {
                xmlDocument.Load(inFile);
                documentLoaded = true;
            }
            catch
            {
                //Document not created
                try
                {
                    // Only licence-generator lookups try decryption; for any other node a plain
                    // load failure leaves documentLoaded false.
                    if (string.Equals(nodeName, "LicenceGenerator"))
                    {
                        Core.TripleDESEncryption t = new Core.TripleDESEncryption();
                        MemoryStream decryptedStream = new MemoryStream();
                        t.Decrypt(inFile, decryptedStream);
                        // Rewinds the stream that Decrypt wrote into, so XmlDocument reads it from
                        // the start.
                        decryptedStream.Position = 0;
                        xmlDocument.Load(decryptedStream);
                        decryptedStream = null;
                        documentLoaded = true;
                    }
                }
                catch
                {
                    //Problem decrypting
                }
            }

            // A decrypted document is checked as XML-DSig; the raw-text fallback reads inFile as
            // it is on disk.
            bool verified = VerifyPermissionsFile(xmlDocument);
            if (!verified)
            {
                verified = VerifyPermissionsFile(inFile);
            }
            
            if ((documentLoaded) && (verified))
            {
                XmlNode singleNode = xmlDocument.DocumentElement.SelectSingleNode("descendant::Assembly");
                if (singleNode != null)
                {
                    //Check we're enabling the permissions for the correct software
                    enabledFeature = singleNode.LastChild.InnerText.Split(',');
                    // The single Assembly entry must equal the assembly's simple name exactly.
                    if ((enabledFeature.Length == 1) && (string.Equals(enabledFeature[0], assembly.GetName().Name)))
                    {
                        // A file with no Version node, or with more than one Version value, is
                        // accepted for any assembly version.
                        bool validVersion = true;
                        singleNode = xmlDocument.DocumentElement.SelectSingleNode("descendant::Version");
                        if (singleNode != null)
                        {
                            enabledFeature = singleNode.LastChild.InnerText.Split(',');
                            if (enabledFeature.Length == 1)
                            {
                                // Only major numbers are compared, and the file's value is an
                                // upper bound: assembly 3.2 with Version "4.0" passes, while 5.0
                                // with "4.0" fails.
                                validVersion = (assembly.GetName().Version.Major <= Version.Parse(enabledFeature[0]).Major);
                            }
                        }
                        if (validVersion)
                        {
                            enabledFeature = null;
                            singleNode = xmlDocument.DocumentElement.SelectSingleNode("descendant::UserName");
                            if (singleNode != null)
                            {
                                enabledFeature = singleNode.LastChild.InnerText.Split(',');
                                bool foundUser = false;
                                foreach (string tempUserName in enabledFeature)
                                {
                                    if (string.Equals(RemoveSpaces(tempUserName), RemoveSpaces(userName)))
                                    {
                                        foundUser = true;
                                        break;
                                    }
                                    else if ((string.Equals(userName, "All Users")) && (string.Equals(nodeName, "LicenceGenerator")))
                                    {
                                        foundUser = true;
                                        break;
                                    }
                                }

                                if(foundUser)
                                {
                                    // Takes the first descendant element named nodeName anywhere
                                    // in the document.
                                    singleNode = xmlDocument.DocumentElement.SelectSingleNode(string.Format("descendant::{0}", nodeName));
                                    if (singleNode != null)
                                    {
                                        if (string.Equals(nodeName, "LicenceGenerator"))
                                        {
                                            // The licence-generator node's last child text is
                                            // returned whole as a path, without splitting.
                                            fileLocation = singleNode.LastChild.InnerText;
                                        }
                                        else
                                        {
                                            // "Production,Support" becomes
                                            // ["Production","Support"]; this array is the method's
                                            // return value.
                                            permissionsTaken = singleNode.LastChild.InnerText.Split(',');
                                            try
                                            {
                                                //Read out supported functions.
                                                List<int> supported = new List<int>();
                                                singleNode = xmlDocument.DocumentElement.SelectSingleNode("descendant::SupportedFunctions");
                                                foreach (XmlElement element in singleNode.ChildNodes)
                                                {
                                                    if (element.Name == "Identifier")
                                                    {
                                                        supported.Add(int.Parse(element.LastChild.InnerText));
                                                    }
                                                }
                                                supportedFunctions = supported.ToArray();
                                            }
                                            catch
                                            {
                                                //Supported functions could not be read
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                xmlDocument = null;
            }
            return permissionsTaken;
        }

        /// <summary>
        /// Turns the Permissions node's entries into flags. Enum.TryParse accepts member names
        /// (case-sensitive) or numbers, and entries it cannot parse are skipped:
        /// "Production,Support,Bogus" gives Production | Support (0x05). A failed gate leaves None.
        /// </summary>
        private static SupportedPermissions.Permission LoadPermissionFile(Assembly assembly, string inFile, string userName)
        {
            SupportedPermissions.Permission permissions = SupportedPermissions.Permission.None;
            int[] sf;
            string s;
            string[] permissionsTaken = Load(assembly, inFile, "Permissions", userName, out sf, out s);

            if (permissionsTaken != null)
            {
                SupportedPermissions.Permission permission;
                foreach (string p in permissionsTaken)
                {
                    if (Enum.TryParse(p, out permission))
                    {
                        permissions |= permission;
                    }
                }
            }
            return permissions;
        }

        /// <summary>
        /// Reads the customer name and its identifiers, then, if asked, appends identifiers from
        /// the XML files beside the assembly. The name is kept only when the Customer node has
        /// exactly one entry. Customer identifiers [1,2] plus plugin identifiers [7] give [1,2,7].
        /// </summary>
        private static string LoadCustomerFile(Assembly assembly, string inFile, string userName, out int[] supportedFunctions, bool readExtraFunctions)
        {
            string customer = string.Empty;
            int[] sfTemp = new int[0];
            int[] sfPlugin = new int[0];
           
            // When the file is missing, customer stays empty and only plugin identifiers can be
            // returned.
            if(File.Exists(inFile))
            {
                string s;
                string[] customers = Load(assembly, inFile, "Customer", userName, out sfTemp, out s);

                if ((customers != null) && (customers.Length == 1))
                {
                    customer = customers[0];
                }
                else
                {
                    supportedFunctions = new int[0];
                }
            }

            if(readExtraFunctions)
            {
                // Scans every XML file in the assembly's folder that names this assembly and lists
                // the current user.
                ReadPermissions(assembly, out sfPlugin);
            }

            // Customer identifiers come first, then the plugin ones, in a freshly sized array.
            supportedFunctions = new int[sfTemp.Length + sfPlugin.Length];
            for (int i = 0; i < sfTemp.Length; i++)
            {
                supportedFunctions[i] = sfTemp[i];
            } 
            
            for (int i = 0; i < sfPlugin.Length; i++)
            {
                supportedFunctions[i + sfTemp.Length] = sfPlugin[i];
            }
            return customer;
        }

        /// <summary>
        /// Prefers permissions.xml in the per-program data folder. If it is absent, the path beside
        /// the assembly is returned whether or not it exists, and the caller checks existence.
        /// </summary>
        private static string GetPermissionsFileName(Assembly assembly)
        {
            string permissionsFileName = Path.Combine(GetFileFolder(assembly), "permissions.xml");
            if (!File.Exists(permissionsFileName))
            {
                //Try the old location as a backup - we don't want to re-write the file if found though as that should
                //be a one time event done in the loading of the permissions file.
                permissionsFileName = GetOldPermissionsFileName(assembly);
            }
            return permissionsFileName;
        }

        /// <summary>
        /// Same lookup order for customer.xml: data folder first, then the folder beside the
        /// assembly, unchecked.
        /// </summary>
        private static string GetCustomerFileName(Assembly assembly)
        {
            string customerFileName = Path.Combine(GetFileFolder(assembly), "customer.xml");
            if (!File.Exists(customerFileName))
            {
                //Try the old location as a backup - we don't want to re-write the file if found though as that should
                //be a one time event done in the laoding of the customer file,
                customerFileName = GetOldCustomerFileName(assembly);
            }
            return customerFileName;
        }

        /// <summary>
        /// For an executable, the file name up to ".exe" (in any case) names a folder under
        /// CommonApplicationData that ends in Plugins, so "Tool.EXE" gives a path ending in
        /// Tool\Plugins. For any other file it returns empty, and Path.Combine then yields a bare
        /// file name relative to the current directory.
        /// </summary>
        private static string GetFileFolder(Assembly assembly)
        {
            FileInfo fileDetails = new FileInfo(assembly.Location);
            string softwareName = fileDetails.Name;
            if (softwareName.ToLower().Contains(".exe"))
            {
                softwareName = softwareName.Remove(softwareName.IndexOf(".exe", StringComparison.OrdinalIgnoreCase));
                //Only the data folder has the correct access rights for permissions at the moment and is exactly the same
                //for all products.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("Melmevo\\{0}\\Plugins", softwareName));
            }
            else
            {
                return string.Empty;
            }
        }

        private static string GetOldPermissionsFileName(Assembly assembly)
        {
            // The assembly's own directory is the fallback location.
            FileInfo fileDetails = new FileInfo(assembly.Location);
            return Path.Combine(fileDetails.DirectoryName, "permissions.xml");
        }

        private static string GetOldCustomerFileName(Assembly assembly)
        {
            FileInfo fileDetails = new FileInfo(assembly.Location);
            return Path.Combine(fileDetails.DirectoryName, "customer.xml");
        }

        /// <summary>
        /// Uses "All Users", so only a file listing "All Users" in UserName grants flags; returns
        /// None when no file is found. When assembly is omitted, the calling assembly supplies the
        /// name, version and folders.
        /// </summary>
        public static SupportedPermissions.Permission LoadPermissionFile(Assembly assembly = null)
        {
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }
            string permissionsFileName = GetPermissionsFileName(assembly);
            if (!File.Exists(permissionsFileName))
            {
                return SupportedPermissions.Permission.None;
            }
            return LoadPermissionFile(assembly, permissionsFileName, "All Users");
        }

        /// <summary>
        /// Like the overload above, but grants flags to the named user, with names compared
        /// ignoring spaces and case.
        /// </summary>
        public static SupportedPermissions.Permission LoadPermissionFile(string userName, Assembly assembly = null) 
        {
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }
            string permissionsFileName = GetPermissionsFileName(assembly);
            if (!File.Exists(permissionsFileName))
            {
                return SupportedPermissions.Permission.None;
            }
            return LoadPermissionFile(assembly, permissionsFileName, userName);
        }

        public static string LoadCustomerFile(Assembly assembly = null)
        {
            int[] supportedFunctions;
            // Forwards the call without plugin identifiers and discards them.
            return LoadCustomerFile(out supportedFunctions, false, assembly);
        }

        public static string LoadCustomerFile(out int[] supportedFunctions, Assembly assembly = null)
        {
            return LoadCustomerFile(out supportedFunctions, false, assembly);
        }

        public static string LoadCustomerFile(out int[] supportedFunctions, bool readExtraFunctions, Assembly assembly = null)
        {
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }
            string customerFileName = GetCustomerFileName(assembly);
            supportedFunctions = new int[0];
            // Returns early only when there is neither a customer file nor a request for plugin
            // identifiers; otherwise it loads as "All Users".
            if (!(File.Exists(customerFileName) || readExtraFunctions))
            {
                return string.Empty;
            }
            return LoadCustomerFile(assembly, customerFileName, "All Users", out supportedFunctions, readExtraFunctions);
        }

        public static string LoadCustomerFile(string userName, Assembly assembly = null)
        {
            int[] supportedFunctions;
            // Forwards the call without plugin identifiers and discards them.
            return LoadCustomerFile(userName, out supportedFunctions, false, assembly);
        }

        public static string LoadCustomerFile(string userName, out int[] supportedFunctions, bool readExtraFunctions, Assembly assembly = null)
        {
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }
            string customerFileName = GetCustomerFileName(assembly);
            supportedFunctions = new int[0];
            // Same early exit as the "All Users" overload, then loads for the named user.
            if (!(File.Exists(customerFileName) || readExtraFunctions))
            {
                return string.Empty;
            }
            return LoadCustomerFile(assembly, customerFileName, userName, out supportedFunctions, readExtraFunctions);
        }

        /// <summary>
        /// Scans the *.xml files beside the calling assembly and returns the first non-empty
        /// LicenceGenerator location, or empty when no file qualifies. An empty userName becomes
        /// "All Users", which matches any file naming at least one user.
        /// </summary>
        public static string LoadLicenceGeneratorFile(string userName = "")
        {
            string fileLocation = string.Empty;
            Assembly assembly = Assembly.GetCallingAssembly();

            int[] supportedFunctions = new int[0];
            IEnumerable<string> files = Directory.EnumerateFiles(new FileInfo(assembly.Location).DirectoryName, "*.xml");
            foreach (string file in files)
            {
                // Files are tried in enumeration order, so which file wins depends on that order.
                Load(assembly, file, "LicenceGenerator", String.IsNullOrEmpty(userName) ? "All Users" : userName, out supportedFunctions, out fileLocation);
                if (!string.IsNullOrEmpty(fileLocation))
                {
                    break;
                }
            }
            
            return fileLocation;
        }

        public static void LoadPermissionFromFiles(string folder, string softwareName, out int[] permissions)
        {
            // A missing folder leaves the empty array rather than null.
            permissions = new int[0];
            if (Directory.Exists(folder))
            {
                ReadPermissions(folder, softwareName, out permissions);
            }
        }

        public static void SignPermissionsFile(XmlDocument xmlDoc, RSA key)
        {
            // Appends a signature made by SignXml with a certificate loaded from a fixed .pfx
            // file; this runs before the argument checks below.
            SignXml(xmlDoc, new X509Certificate2(@"D:\Melmevo\Subversion\Binaries\Melmevo.pfx", "<pfx-password>"));
            // Check arguments.
            if (xmlDoc == null)
                throw new ArgumentException("xmlDoc");
            if (key == null)
                throw new ArgumentException("Key");

            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(xmlDoc);

            // Describe the signing certificate.
            KeyInfo keyInfo = new KeyInfo();

            // The KeyInfo embeds the certificate from the same file, so the signature carries it
            // for whoever checks it.
            KeyInfoX509Data data = new KeyInfoX509Data(new X509Certificate2(@"D:\Melmevo\Subversion\Binaries\Melmevo.pfx", "<pfx-password>"));
            keyInfo.AddClause(data);

            signedXml.KeyInfo = keyInfo;
            Reference reference = new Reference();
            // An empty Uri references the whole document, and the enveloped transform removes the
            // Signature element from what is digested, so appending it afterwards does not change
            // the digest.
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            if (xmlDoc.DocumentElement != null)
            {
                // Appended under the root so that the signature sits inside the document it
                // covers, as the enveloped transform expects.
                xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            }
        }

        /// <summary>
        /// Signs the whole document with the certificate's private key, appends the Signature
        /// element under the root and returns the resulting XML text. The document needs a root
        /// element and the certificate needs a private key.
        /// </summary>
        public static string SignXml(XmlDocument Document, X509Certificate2 cert)
        {
            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(Document);
            signedXml.SigningKey = cert.PrivateKey;
            // Create a reference object and and set Uri as empty to define complete file should for signing.
            Reference reference = new Reference();
            reference.Uri = "";
            // Create XmlDsigEnvelopedSignatureTransform object and add it to the reference object.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform(true);
            reference.AddTransform(env);
            XmlDsigC14NTransform c = new XmlDsigC14NTransform();
            reference.AddTransform(c);

            // Add RSAKeyValue/DSAKeyValue/X509Data clause depends on certificate usage.
            KeyInfo keyInfo = new KeyInfo();
            // Create KeyInfoX509Data object and add our certificate object to this object.
            KeyInfoX509Data kx = new KeyInfoX509Data(cert);
            // Create KeyInfoName object explicity to set Public key defination.
            KeyInfoName kn = new KeyInfoName();
            kn.Value = "Public key of certificate"; // It's an arbitrary string; Can add any string based on your logic.
            // Create RSAKeyValue object to embed RSA key as part of signature block
            RSAKeyValue rv = new RSAKeyValue((RSACryptoServiceProvider)cert.PublicKey.Key);
            
            // KeyInfo clauses are emitted in this order: name, RSA key value, then certificate.
            keyInfo.AddClause(kn);
            keyInfo.AddClause(rv);
            keyInfo.AddClause(kx);
            

            // Set KeyInfo object in signedXml object which help to verify signature.
            signedXml.KeyInfo = keyInfo;
            
            // Add referece object to signedXml object.
            signedXml.AddReference(reference);
         
            // Compute sign the XML, it will create signature value in signedXml object.
            signedXml.ComputeSignature();
            // Get the XML representation of the signature and save 
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document. 
            Document.DocumentElement.AppendChild(Document.ImportNode(xmlDigitalSignature, true));
            // Return full signed XML
            return Document.OuterXml;

        }

        /// <summary>
        /// Checks the raw-text format: a hex signature between the literal tags &lt;Signature&gt;
        /// and &lt;/Signature&gt;, covering every character before &lt;Signature&gt;, verified as
        /// RSA with SHA-1 against the public key in resources. It returns false when either tag is
        /// missing.
        /// </summary>
        internal static bool VerifyPermissionsFile(string fileName)
        {
            bool verified = false;
            //Get the xml from the file
            using (TextReader textReader = new StreamReader(fileName))
            {
                string xml = textReader.ReadToEnd();
                //Check that the file still contains the signature tags
                if (xml.Contains("<Signature>") && xml.Contains("</Signature>"))
                {
                    //Get the signature
                    string signature = xml.Remove(xml.IndexOf("</Signature>")).Remove(0, xml.IndexOf("<Signature>") + 11);
                    //Get the message with the removed signature
                    xml = xml.Remove(xml.IndexOf("<Signature>"));
                    // ASCII encoding turns each non-ASCII character into '?', so the signer must
                    // have hashed the same bytes.
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    Byte[] message = encoding.GetBytes(xml);

                    //Convert the string signature into a byte array
                    byte[] signatureBytes = new byte[signature.Length / 2];
                    verified = true;
                    byte tempByte;
                    for (int i = 0, sigIndex = 0; i < signature.Length; i = i + 2, sigIndex++)
                    {
                        if (byte.TryParse(signature.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tempByte))
                        {
                            signatureBytes[sigIndex] = tempByte;
                        }
                        else
                        {
                            // One bad hex pair fails the whole check.
                            verified = false;
                            break;
                        }
                    }

                    //Check that the signature for the message is correct using the public key
                    RSACryptoServiceProvider RSACrypto = new RSACryptoServiceProvider();
                    RSACrypto.FromXmlString(Properties.Resources.publicKey);
                    // With &&, VerifyData runs only when every hex pair parsed.
                    verified = verified && RSACrypto.VerifyData(message, CryptoConfig.MapNameToOID("SHA1"), signatureBytes);
                }
            }
            return verified;
        }

        /// <summary>
        /// Verify the XML against the public key of the assembly
        /// </summary>
        /// <returns></returns>
        public static bool VerifyPermissionsFile(XmlDocument xmlDoc)
        {
            // Check arguments.
            bool verified = true;
            if (xmlDoc == null)
            {
                return false;
            }
            // The key is this library's strong-name key; if it is null the check fails, but the
            // method still runs to the end.
            AsymmetricAlgorithm publicKey = GetPublicKeyFromAssembly();
            if (publicKey == null)
            {
                verified = false;
            }

            // Create a new SignedXml object and pass it
            // the XML document class.
            SignedXml signedXml = new SignedXml(xmlDoc);

            // Find the "Signature" node and create a new
            // XmlNodeList object.
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

            // Not verified if no signature was found.
            if (nodeList.Count < 1)
            {
                verified = false;
            }

            // Not verified if multiple signatures are found
            if (nodeList.Count > 1)
            {
                verified = false;
            }

            // The signature is checked only when a key exists and exactly one Signature element is
            // present anywhere in the document. A malformed signature or any exception from
            // CheckSignature gives false.
            if(verified)
            {
                // Load the signature node.
                try
                {
                    signedXml.LoadXml((XmlElement)nodeList[0]);
                    verified = signedXml.CheckSignature(publicKey);
                }
                catch
                {
                    verified = false;
                }
            }

            return verified;
        }

        /// <summary>
        /// Reads the strong-name public key of this library and imports it as an RSA key for
        /// verifying XML-DSig signatures.
        /// </summary>
        public static RSA GetPublicKeyFromAssembly()
        {
            //Get the public key from the assembly
            byte[] publicKeyBytes = Assembly.GetExecutingAssembly().GetName().GetPublicKey();

            //The Cryptographic Service provider doesn't handle the additional info required when getting
            //the public key from the assembly blob so remove this
            int trimmedLength = publicKeyBytes.Length - 12;
            // The first 12 bytes of the strong-name blob are its header (signature algorithm, hash
            // algorithm and key length); the rest is the CSP public-key blob, so a key of n bytes
            // yields n - 12.
            byte[] trimmedPublicKeyBytes = new byte[trimmedLength];
            Buffer.BlockCopy(publicKeyBytes, 12, trimmedPublicKeyBytes, 0, trimmedLength);

            //Create a new Cryptographic Service Provider and import the trimmed key blob.
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            // The returned provider holds only the public key, so it can verify signatures but not
            // create them.
            RSA.ImportCspBlob(trimmedPublicKeyBytes);
            return RSA;
        }
    }
}
