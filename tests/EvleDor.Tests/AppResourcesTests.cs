/*
 * Checks by reflection that each public static string property of AppResources finds non-empty
 * text, and that one key gives its English text.
 */
using System.Linq;
using System.Reflection;
using EvleDor.Resx;
using Xunit;

namespace EvleDor.Tests
{
    public class AppResourcesTests
    {
        [Fact]
        public void EveryPropertyFindsItsTextInTheEmbeddedResx()
        {
            var missing = typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name).ToList();

            Assert.Empty(missing);
            Assert.Equal("Connection timeout", AppResources.TitleConnectionTimeout_);
        }
    }
}
