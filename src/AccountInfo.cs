/*
 * Mirrors a service-side account record into a local class with the same three fields, and
 * converts whole arrays of them in one call.
 */
using System;
using System.Collections.Generic;

namespace MeldaRix.Services
{
    public class AccountInfo
    {
        public String AccountID;
        public String CompanyName;
        public String Subdomain;
        public AccountInfo(MeldaRix.Services.WasabiWS.AccountInfo ai)
        {
            this.AccountID = ai.AccountID;
            this.CompanyName = ai.CompanyName;
            this.Subdomain = ai.Subdomain;
        }
        public AccountInfo() { }
        public static AccountInfo[] CopyArray(MeldaRix.Services.WasabiWS.AccountInfo[] input)
        {
            // A null array maps to null rather than an empty array, and an empty array gives an
            // empty result.
            if (input == null)
                return null;
            List<AccountInfo> list = new List<AccountInfo>();

            foreach (MeldaRix.Services.WasabiWS.AccountInfo ai in input)
            {
                list.Add(new AccountInfo(ai));
            }
            return list.ToArray();
        }
    }
}
