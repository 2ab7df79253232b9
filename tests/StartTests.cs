using Xunit;

namespace Rentatia.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheHomePageWithCurrentOffers()
        {
            using (var s = new PhoneSession())
            {
                var screen = s.StartHome();
                Assert.Contains("== HomePage", screen);
                Assert.Contains("Cevichería El Muelle", screen);
                Assert.Contains("Acaba en", screen);
            }
        }
    }
}
