using System.Linq;
using DALNORIA.Vantage.AddIn;
using Xunit;

namespace Vantage.Tests
{
    [Collection("Server")]
    public class SignInTests
    {
        readonly Server server;
        public SignInTests(Server server) { this.server = server; }

        [Fact]
        public void SignInLoadsStocksItemsCategoriesCalcsScreensAndReports()
        {
            server.SignIn();
            Assert.True(VantageUser.UserDetails.ValidUser);
            Assert.True(VantageData.VantageDB.Initialized);
            Assert.Equal("Dana Morell", VantageUser.UserDetails.UserName);
            Assert.True(VantageData.HTStocksSymbol.ContainsKey("brmi"));
            Assert.True(VantageData.HTItemsSymbol.ContainsKey("SALES"));
            Assert.Equal("Favorites", VantageData.UserFavorites.Name);
            Assert.Contains(VantageData.HTCalcs.Values.Cast<CalcItem>(), c => c.Name == "SALESPS");
        }
    }
}
