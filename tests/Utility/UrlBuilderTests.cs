/*
 * Checks that UrlBuilder appends a space-escaped parameter after an existing query with an
 * ampersand, and that a bare base without parameters comes back unchanged.
 */
using Wellezo.Casino.Utility;
using Xunit;

namespace Tests.Utility
{
    public class UrlBuilderTests
    {
        [Fact]
        public void AppendsEscapedParametersToABaseWithOrWithoutQuery()
        {
            var builder = new UrlBuilder("http://127.0.0.1/ep.php?cmd=SFX");
            builder.SetUrlParameter("locale", "en US");
            Assert.Equal("http://127.0.0.1/ep.php?cmd=SFX&locale=en%20US", builder.ToString());
            Assert.Equal("a", new UrlBuilder("a").ToString());
        }
    }
}
