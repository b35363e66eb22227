using System;
using System.Collections.Generic;
using Melmevo.Web;
using Xunit;

namespace Melmevo.Tests.Web
{
    public class WebTests
    {
        [Fact]
        public void AnonymizeIP_MasksLastFragmentUnlessKnown()
        {
            Assert.Equal("127.0.0.X", "127.0.0.1".AnonymizeIP(null));
            Assert.Equal("fe80:0:0:0:0:0:0:X", "fe80:0:0:0:0:0:0:1".AnonymizeIP(null));
            Assert.Equal("127.0.0.1", "127.0.0.1".AnonymizeIP(new List<string> { "127.0.0.1" }));
        }

        [Fact]
        public void AnonymizeIP_ShortenedIPv6_Throws()
        {
            Assert.Throws<InvalidCastException>(() => "::1".AnonymizeIP(new List<string>()));
        }

        [Fact]
        public void GetUriForBlob_UsesFileNameOnlyAndLowerCaseContainer()
        {
            var helper = new BlobHelper("UseDevelopmentStorage=true");
            Uri uri = helper.GetUriForBlob("Logs", @"/tmp/data/run1.vbo");
            Assert.Equal("http://127.0.0.1:10000/devstoreaccount1/logs/run1.vbo", uri.ToString());
        }
    }
}
