using System;
using System.Collections.Generic;
using Melmevo.WebData;
using Melmevo.WebData.DataAccess;
using Xunit;

namespace Melmevo.Tests.WebData
{
    public class ExtensionMethodsTests
    {
        public ExtensionMethodsTests()
        {
            KnownIPAddressService.ApplyFakeIPAddresses(new List<string> { "127.0.0.2", "::1" });
        }

        [Fact]
        public void AnonymizeIP_ZeroesLastByteUnlessKnown()
        {
            Assert.Equal("127.0.0.0", "127.0.0.1".AnonymizeIP());
            Assert.Equal("127.0.0.2", "127.0.0.2".AnonymizeIP());
            Assert.Equal("::1", "::1".AnonymizeIP());
        }

        [Fact]
        public void AnonymizeIP_UnknownIPv6_Throws()
        {
            Assert.Throws<InvalidCastException>(() => "fe80::1".AnonymizeIP());
        }
    }
}
