namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Python
{
    using QuaneniaSoftware.Products;

    public sealed class AssemblyInfo : QuaneniaSoftware.Products.AssemblyInfo
    {
        private static AssemblyInfo instance;

        private AssemblyInfo()
        {
        }

        public static AssemblyInfo Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AssemblyInfo();
                }
                return instance;
            }
        }

        public override AssemblyPlatform Platform
        {
            get
            {
                return AssemblyPlatform.WPF;
            }
        }

        public sealed override string ProductCode
        {
            get
            {
                return "SPa";
            }
        }

        public sealed override int ProductId
        {
            get
            {
                return 0x10000;
            }
        }

        public override AssemblyLicenseType LicenseType
        {
            get
            {
                return AssemblyLicenseType.Subscription;
            }
        }
    }
}
