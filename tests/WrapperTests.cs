using MeldaRix.Services;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class WrapperTests
    {
        [Fact]
        public void CallBeforeSignInRecordsNonWasabiWithoutThrowing()
        {
            WasabiWrapper w = new WasabiWrapper();
            w.ConfigureWasabi("acme");
            Assert.Equal("ERROR", w.CreateFolderIfNecessary("/", "Docs"));
            Assert.False(w.Success);
            Assert.Equal("NON-WASABI", w.ErrorCode);
        }

        [Fact]
        public void CloneOfAnUnauthenticatedWrapperIsNull()
        {
            WasabiWrapper w = new WasabiWrapper();
            Assert.Null(w.Clone());
            Assert.Equal("WASABI", w.ErrorCode);
        }
    }
}
