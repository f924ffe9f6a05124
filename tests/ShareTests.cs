/*
 * Checks share creation, mail notification, and error and application reports, reading
 * Service.StandIn.Records to see what the service logged or mailed.
 */
using System;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class ShareTests
    {
        [Fact]
        public void CreateShareAddItemsNotifyAndDelete()
        {
            WasabiWrapper w = Service.SignIn();
            string folder = Service.NewFolder(w);
            // The first argument selects a share type: "d" is accepted and "x" is refused with
            // BADTYPE.
            string share = w.CreateNewShareID("d", "Contracts", false, false, folder, DateTime.Now.AddDays(7), 0, false);
            Assert.True(w.Success, w.ErrorMessage);
            w.CreateNewShareID("x", "Contracts", false, false, folder, DateTime.Now.AddDays(7), 0, false);
            Assert.Equal("BADTYPE", w.ErrorCode);

            Assert.True(w.AddItemsToShareID(share, folder));
            // An unknown share ID is expected to fail with DATABASE, not NOTFOUND.
            Assert.False(w.AddItemsToShareID(Guid.NewGuid().ToString(), folder));
            Assert.Equal("DATABASE", w.ErrorCode);
            Assert.Contains(share, w.CreateAliasForEmail("carol@example.com", share));

            // A random address keeps this mail record unique across runs, so Assert.Single finds
            // only this one. The mail must carry the share made above even though CreateAndNotify
            // is given only addresses.
            string to = Guid.NewGuid().ToString("N") + "@example.com";
            w.CreateAndNotify(new[] { to, "dave@example.com" });
            Assert.True(w.Success, w.ErrorMessage);
            string mail = Assert.Single(Service.StandIn.Records, r => r.StartsWith("Mail to " + to));
            Assert.Contains("(Acme Files)", mail);
            Assert.Contains(share, mail);

            // The second delete of the same record reports failure.
            Assert.True(w.DeleteShareIDRecord(share));
            Assert.False(w.DeleteShareIDRecord(share));
        }

        [Fact]
        public void ReportErrorAndAppReportAreRecorded()
        {
            WasabiWrapper w = Service.SignIn();
            string subject = Guid.NewGuid().ToString();
            w.ReportError(subject, "it broke");
            Assert.True(w.Success, w.ErrorMessage);
            Assert.Contains(Service.StandIn.Records, r => r.Contains(subject) && r.Contains("it broke"));
            // On the wrapper from Service.SignIn, AppReport is expected to fail, unlike on the
            // constructed wrapper below.
            Assert.False(w.AppReport("1.0"));

            // A signing-in constructor stores the application code even when its sign-in (here at
            // an address that speaks no HTTPS) fails.
            Uri url = new Uri(Service.StandIn.Url);
            WasabiWrapper built = new WasabiWrapper("DEMOAPP", "demo-auth-string", "alice", "alice-pass", "127.0.0", 5000, "1:" + url.Port);
            Assert.False(built.Success);
            // The service URL is copied from w and the wrapper signs in again, which turns the
            // failed wrapper into one whose AppReport succeeds.
            built.wasabi.Url = w.wasabi.Url;
            built.Authenticate("DEMOAPP", "demo-auth-string", "alice", "alice-pass");
            Assert.True(built.AppReport("2.0"));
        }
    }
}
