/*
 * Checks WasabiWrapper outside a normal session. Calls made before sign-in fail through Success
 * and ErrorCode instead of throwing, and Clone returns null until Authenticate has run. After
 * that, the clone carries the timeout and an https URL built from the constructor's domain
 * arguments.
 */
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
            // An unauthenticated Clone records WASABI, not NON-WASABI.
            Assert.Equal("WASABI", w.ErrorCode);
        }

        [Fact]
        public void CloneKeepsTheDomainAndTheTimeout()
        {
            int port = new System.Uri(Service.StandIn.Url).Port;
            WasabiWrapper w = new WasabiWrapper("DEMOAPP", "demo-auth-string", "alice", "alice-pass", "127.0.0", 5000, "1:" + port);
            w.wasabi.Url = Service.StandIn.Url + "wasabi/wasabi.asmx";
            w.Authenticate("DEMOAPP", "demo-auth-string", "alice", "alice-pass");
            WasabiWrapper clone = w.Clone();
            Assert.Equal("https://127.0.0.1:" + port + "/wasabi/wasabi.asmx", clone.wasabi.Url);
            Assert.Equal(5000, clone.WasabiTimeoutMs);
        }
    }
}
