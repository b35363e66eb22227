using System.IO;
using Melmevo.Permissions;
using Xunit;
using Permission = Melmevo.Permissions.SupportedPermissions.Permission;

namespace Melmevo.Tests.Permissions
{
    public class PermissionsTests
    {
        [Fact]
        public void PermissionFlagsAndCheckBoxesFollowEachOther()
        {
            var permissions = new SupportedPermissions { Permissions = Permission.Production | Permission.Testing };
            Assert.True(permissions.ProductionChecked);
            Assert.False(permissions.SupportChecked);

            permissions.TestingChecked = false;
            permissions.DevelopmentChecked = true;
            Assert.Equal(Permission.Production | Permission.Development, permissions.Permissions);
        }

        [Fact]
        public void MissingPermissionFilesGiveNoPermissions()
        {
            Assert.Equal(Permission.None, PermissionsFile.LoadPermissionFile(typeof(PermissionsTests).Assembly));
            PermissionsFile.LoadPermissionFromFiles(Path.Combine(Path.GetTempPath(), "no-such-melmevo-folder"), "Suite", out int[] functions);
            Assert.Empty(functions);
        }

        [Fact]
        public void NoDocumentIsNotVerified()
        {
            Assert.False(PermissionsFile.VerifyPermissionsFile((System.Xml.XmlDocument)null));
        }

        [Fact]
        public void UserNamesCompareWithoutSpacesOrCase()
        {
            Assert.Equal("johnsmith", PermissionsFile.RemoveSpaces("John  Smith"));
        }
    }
}
