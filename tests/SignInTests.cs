/*
 * Checks the sign-in calls on fresh connections from Service.Connect. It covers the session and
 * user data in LoginInformation, the codes and messages of refused sign-ins, the IP address check,
 * account lookup by email, and the Outlook information.
 */
using MeldaRix.Services.WasabiWS;
using Xunit;

namespace MeldaRix.Services.Tests
{
    public class SignInTests
    {
        [Fact]
        public void AuthenticateGivesTheSessionAndTheUser()
        {
            WasabiWrapper w = Service.Connect();
            LoginInformation li = w.Authenticate("DEMOAPP", "demo-auth-string", "alice", "alice-pass");
            Assert.True(w.Success);
            // Authenticate returns the same object it keeps in LI, which other tests read
            // StorageCenterUrl from.
            Assert.Same(li, w.LI);
            Assert.NotEmpty(li.AuthenticationID);
            Assert.Equal(new[] { "alice@example.com", "Alice", "Archer" }, new[] { li.UserEmailAddress, li.UserNameFirst, li.UserNameLast });
            // PlanFeatures is expected to carry the SystemName setting in key=value form.
            Assert.Contains("SystemName=Acme Files", li.PlanFeatures);
            Assert.Equal(Service.StandIn.StorageUrl, li.StorageCenterUrl);
        }

        [Fact]
        public void RefusedSignInRecordsTheCodeAndTheWholeMessage()
        {
            WasabiWrapper w = Service.Connect();
            // A wrong password and an unknown user give different codes, and ErrorMessage holds
            // the service's text whole.
            w.Authenticate("DEMOAPP", "demo-auth-string", "alice", "wrong");
            Assert.False(w.Success);
            Assert.Equal("BADCREDS", w.ErrorCode);
            Assert.Equal("Wrong password", w.ErrorMessage);
            w.Authenticate("DEMOAPP", "demo-auth-string", "nobody", "x");
            Assert.Equal("NOUSER", w.ErrorCode);
        }

        [Fact]
        public void Authenticate2ChecksTheIPAddressAndGivesTheIDs()
        {
            WasabiWrapper w = Service.Connect();
            string userID, accountID;
            w.Authenticate2("DEMOAPP", "demo-auth-string", "bob", "bob-pass", "127.0.0.1", out userID, out accountID);
            Assert.True(w.Success, w.ErrorMessage);
            // Both IDs are compared with fixed values the service holds for bob.
            Assert.Equal("a0e5b7c1-0002-4f00-9e00-000000000022", userID);
            Assert.Equal("6f1d2c3e-0002-4a5b-8c9d-000000000002", accountID);
            // The same credentials from another address fail with IPCHECKFAIL.
            w.Authenticate2("DEMOAPP", "demo-auth-string", "bob", "bob-pass", "192.0.2.7", out userID, out accountID);
            Assert.False(w.Success);
            Assert.Equal("IPCHECKFAIL", w.ErrorCode);
        }

        [Fact]
        public void GetAccountsByEmailFiltersEmployees()
        {
            WasabiWrapper w = Service.Connect();
            // With false, every account listing the address comes back, acme then globex; with
            // true, the list narrows to a single account.
            AccountInfo[] all = w.GetAccountsByEmail("DEMOAPP", "demo-auth-string", "alice@example.com", false);
            Assert.Equal(new[] { "acme", "globex" }, System.Array.ConvertAll(all, a => a.Subdomain));
            AccountInfo[] employed = w.GetAccountsByEmail("DEMOAPP", "demo-auth-string", "alice@example.com", true);
            Assert.Equal("Acme Ltd", Assert.Single(employed).CompanyName);
            // The application code OTHERAPP is refused with BADAPP.
            w.GetAccountsByEmail("OTHERAPP", "demo-auth-string", "alice@example.com", false);
            Assert.Equal("BADAPP", w.ErrorCode);
        }

        [Fact]
        public void GetOutlookInformationNamesTheStorageCenter()
        {
            WasabiWrapper w = Service.SignIn();
            // The result is read from OI, not from a return value.
            w.GetOutlookInformation();
            Assert.True(w.Success, w.ErrorMessage);
            Assert.Equal("Acme Files", w.OI.SystemName);
            Assert.Equal(Service.StandIn.StorageUrl, w.OI.StorageCenterUrl);
        }
    }
}
