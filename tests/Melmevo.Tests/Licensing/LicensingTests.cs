using System;
using Melmevo.Licensing;
using Melmevo.Licensing.Exceptions;
using Xunit;

namespace Melmevo.Tests.Licensing
{
    public class LicensingTests
    {
        [Fact]
        public void DongleFeature_WithoutDongle_IsRefused()
        {
            Assert.False(HaspManager.CheckFeature(1));
        }

        [Fact]
        public void OnlineActivation_IsRefused()
        {
            var data = new ActivationChallengeData { LicenceKey = "0123456789ABCDEF0123456789ABCDEF", UserName = "Test", EmailAddress = "test@example.com" };

            Assert.Throws<ActivationFailedException>(() => LicenseManager.MyLicenseManager.ActivateKey(data));
        }

        [Fact]
        public void KeyThatDoesNotDecrypt_IsRefusedAsMismatch()
        {
            var error = Assert.Throws<LicenseKeyProductMismatchException>(() => LicenseManager.MyLicenseManager.ValidateLicense("0123456789ABCDEF", "ABC", null));

            Assert.Contains("0123456789ABCDEF", error.Message);
        }

        [Fact]
        public void LicenceText_GivesProductOrderAndExpiry()
        {
            var licence = new LicenseData("ABC1234565000", false, null);

            Assert.Equal("ABC", licence.ProductId);
            Assert.Equal("123456", licence.SalesOrderId);
            Assert.Equal(new DateTime(2010, 1, 1).AddDays(5000), licence.ExpiryDate);
            Assert.Equal("ABC1234565000", licence.ToString());
        }

        [Fact]
        public void LicenceWithoutExpiry_NeverExpiresButIsInactiveUntilActivated()
        {
            var licence = new LicenseData("ABC123456-1", false, null);

            Assert.Null(licence.ExpiryDate);
            Assert.False(licence.IsExpired);
            Assert.False(licence.IsActive);
        }

        [Fact]
        public void PastExpiry_IsExpiredAndInactive()
        {
            var licence = new LicenseData("ABC1234561", false, null);

            Assert.True(licence.IsExpired);
            Assert.False(licence.IsActive);
        }

        [Fact]
        public void ProductIdOfWrongLength_IsRejected()
        {
            Assert.Throws<ArgumentException>(() => new LicenseData("ABCD", "123456", null));
        }
    }
}
