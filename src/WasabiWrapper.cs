namespace MeldaRix.Services
{
	using System;
	using System.Net;
	using System.IO;
	using System.Text;
	using System.Web.Services;
	using System.Xml.Serialization;
	using System.Web.Services.Protocols;
	using MeldaRix.Services.WasabiWS;

	/// <summary>
	/// This wraps the SOAP proxy for the file-sharing service. Each call records its result in
	/// Success, ErrorCode and ErrorMessage instead of throwing. Most calls need LI from a
	/// successful Authenticate first, or LI is null and the call fails as NON-WASABI.
	/// </summary>
	public class WasabiWrapper
	{
        public static bool UseGzipCompression = true;
        private static int defaultWasabiTimeoutMs = 600000;
        private int _wasabiTimeoutMs;
        private static int _httpTimeoutMs = 600000;

		public WrappedWasabiWS wasabi;
		// The following members are only accessed after an Authenticate
		// method has been called.
		public LoginInformation LI;
		public OutlookInformation OI = null;

		// If Success is false, then these two values will explain
		// why the call failed, although they may be blank if the failure
		// was not caused by a WasabiException.
		public bool Success;
		public string ErrorCode;	// Provided only when Success == false
		public string ErrorMessage;	// Provided only when Success == false

		// If the object was instantiated with members that will
		// allow it to Authenticate itself, then this will be set
		// to "true".
		public bool Authenticated; // Provided only when Success == true
		private string myAppCode;
		private string myAuthString;
		private string myUsername;
		private string myPassword;
		private string mySubdomain;
		private string myTld = "meldarix.com";
		private string knownIP = "";

		public WasabiWrapper() 
		{
			Authenticated = false;
            _wasabiTimeoutMs = defaultWasabiTimeoutMs;
		}

        /// <summary>
        /// Unlike the other constructors, this one takes an explicit SOAP timeout and a top-level
        /// domain. The timeout applies to this instance only and doesn't change the static default.
        /// </summary>
        public WasabiWrapper(string applicationCode, string applicationAuthString,
            string username, string password, string subdomain, int timeout, string tld = "meldarix.com")
        {
            _wasabiTimeoutMs = timeout;
            ConfigureWasabi(subdomain, tld);
            if (Success) {
                myAppCode = applicationCode;
                myAuthString = applicationAuthString;
                myUsername = username;
                myPassword = password;
                mySubdomain = subdomain;
                myTld = tld;
                Authenticate(applicationCode, applicationAuthString, username, password);
                if (Success)
                    Authenticated = true;
            }
        }

		public WasabiWrapper(string applicationCode, string applicationAuthString,
			string username, string password,
			string subdomain) : this ()
		{
			// In this constructor, we configure the library which also
			// sets ErrorCode and ErrorMessage and Success to the right
			// values.
			ConfigureWasabi(subdomain);

			if (Success) 
			{
				// Save the members in case the user wants us to re-authenticate
				// in the future.
				myAppCode = applicationCode;
				myAuthString = applicationAuthString;
				myUsername = username;
				myPassword = password;
				mySubdomain = subdomain;

				Authenticate(applicationCode, applicationAuthString,
					username, password);

				if (Success)
					Authenticated = true;
			}
		}

		public WasabiWrapper(string applicationCode, string applicationAuthString,
			string username, string password,
			string subdomain, string usersIP,
			out string userID, out string accountID)
			: this()
		{
			userID="";
			accountID="";

			// In this constructor, we configure the library which also
			// sets ErrorCode and ErrorMessage and Success to the right
			// values.
			// This constructuor calls Authenticate2
			ConfigureWasabi(subdomain);

			if (Success) 
			{
				// Save the members in case the user wants us to re-authenticate
				// in the future.
				myAppCode = applicationCode;
				myAuthString = applicationAuthString;
				myUsername = username;
				myPassword = password;
				mySubdomain = subdomain;
				knownIP = usersIP;

				Authenticate2(applicationCode, applicationAuthString,
					username, password,usersIP, out userID, out accountID);

				if (Success)
					Authenticated = true;
			}
		}

        /// <summary>
        /// Clone builds a new instance and signs in again with the stored credentials. If a user IP
        /// was given originally, it uses Authenticate2 again so the IP check is repeated. An
        /// unauthenticated instance returns null and records the error on this instance.
        /// </summary>
        public WasabiWrapper Clone()
        {
            string uid, acct;

            if (Authenticated == false)
            {
                Success = false;
                ErrorCode = "WASABI";
                ErrorMessage = "Cannot Clone() an unauthenticated instance of WasabiWrapper";
                return null;
            }

            // knownIP is only non-empty when the constructor that calls Authenticate2 was used.
            if (knownIP.Length > 0)
            {
                return new WasabiWrapper(myAppCode, myAuthString, myUsername, myPassword, mySubdomain, knownIP,
                                         out uid, out acct);
            }
            
            return new WasabiWrapper(myAppCode, myAuthString, myUsername, myPassword, mySubdomain, _wasabiTimeoutMs, myTld);
        }

		
		public void ConfigureWasabi(string subdomain, string tld = "meldarix.com")
		{
			try
			{
				wasabi = new WrappedWasabiWS();
				// A fresh cookie container keeps the service's session cookies between calls on
				// this proxy.
				wasabi.CookieContainer = new CookieContainer();
				wasabi.Credentials = CredentialCache.DefaultCredentials;
				wasabi.Url = string.Format("https://{0}.{1}/wasabi/wasabi.asmx", subdomain, tld);
				wasabi.Timeout = WasabiTimeoutMs;
                wasabi.EnableDecompression = UseGzipCompression;
				_SetSucessValues();
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
		}
		/// <summary>
		/// Call this method once before using the WasabiWrapper object,
		/// passing in a valid username and password and application information.
		/// This method collects and stores temporarily the login information.
		/// </summary>
		/// <param name="applicationCode">Distributor-supplied code that identifies this specific installation of the application</param>
		/// <param name="applicationAuthString">Secret string that Authenticates your application to MeldaRix</param>
		/// <param name="username">Username of user to authenticate to MeldaRix</param>
		/// <param name="password">Password of user to authenticate to MeldaRix</param>
		/// <returns>
		/// - If Success is true, then use the members exposed by LoginInformation (LI) to make subsequent
		/// calls to the web servers.
		/// - If Success is false, then ErrorCode will be "WASABI" or "NON-WASABI".
		///		- If "WASABI", then check ErrorCode
        ///     - BADCREDS, REVOKED, NOUSER, BADAPP, REBOOT, FREQ, PREMIERONLY,
        ///       ACCTINACT, ACCTSUSP, ACCTPEND, IPCHECKFAIL, SAMLFAIL
		///	- If "NON-WASABI", then there was a not-caused-by-Wasabi error.  Don't use the
		///	WasabiWrapper class to report it because one or more of the
		///	WebServices could be down.
		/// </returns>
		public LoginInformation Authenticate(string applicationCode, string applicationAuthString, string username, string password)
		{
			try
			{
				LI = wasabi.Authenticate(applicationCode, applicationAuthString, username, password);
				_SetSucessValues();
				Authenticated = true;
				return LI;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			// On failure an empty LoginInformation is returned, not null. Check Success rather
			// than the result.
			return new LoginInformation();
		}
		public LoginInformation Authenticate2(string applicationCode, string applicationAuthString, string username, string password, string usersIPAddress,
			out string loggedInUserID, out string loggedInAccountID)
		{
			loggedInUserID="";
			loggedInAccountID="";
			try
			{
				LI = wasabi.Authenticate2(applicationCode, applicationAuthString, username, password, usersIPAddress, out loggedInUserID, out loggedInAccountID);
				_SetSucessValues();
				Authenticated = true;
				return LI;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new LoginInformation();
		}
		/// <summary>Get information about how to display the Storage Center inside Outlook</summary>
		public void GetOutlookInformation()
		{
			try
			{
				OI = wasabi.GetOutlookInformation(LI.AuthenticationID);
				_SetSucessValues();
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
		}
		/// <summary>Create a share ID, add an item to it, and then email a specific email address with the share ID URL
		/// The email recipient will receive an email immediately with a link to click to download the file or folder without logging in (if allowed)</summary>
		/// <param name="email">Must pass the email address to which you want to send the notification</param>
		/// <param name="shareID">Must pass the shareID to which you want to write notification</param>
		/// <returns>Returns the fixed alias URL</returns>
		public string CreateAliasForEmail(string email, string shareID)
		{
			try
			{
				string aliasURL = wasabi.CreateAliasForEmail(LI.AuthenticationID, email, shareID);
				_SetSucessValues();
				return aliasURL;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return "ERROR";
		}
		/// <summary>Send a notification to a list of emails based on a previously created share</summary>
		public void CreateAndNotify(string[] emails)
		{
			try
			{
				// Default to "MeldaRix"
				string systemName = "MeldaRix";
				// The first "SystemName=" entry in PlanFeatures overrides the default name.
				// Entries after it are ignored.
				foreach(string s in LI.PlanFeatures)
				{
					if (s.StartsWith("SystemName="))
					{
						systemName = s.Replace("SystemName=", "");
						break;
					}
				}
				wasabi.CreateAndNotify(LI.AuthenticationID, emails, 
					LI.UserEmailAddress,
					LI.UserNameFirst, LI.UserNameLast, systemName);
				_SetSucessValues();
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
		}
		/// <summary>Creates a folder under the provided parentIdOrPath if
		/// newFolderName does not already exist</summary>
		/// <remarks>Works only on Folders, will fail if a file with the
		/// same name as the provided newFolderName already exists</remarks>
		/// <param name="parentIdOrPath">Either the MeldaRix Item ID of id path of the parent folder</param>
		/// <param name="newFolderName">The case-sensitive name of the new folder</param>
		/// <returns>The MeldaRix Item ID of either the newly created folder or an existing one</returns>
		public string CreateFolderIfNecessary(string parentIdOrPath, string newFolderName)
		{
			try
			{
				string folderID = wasabi.CreateFolderIfNecessary(LI.AuthenticationID, parentIdOrPath, newFolderName);
				_SetSucessValues();
				return folderID;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return "ERROR";
		}
		public bool DeleteFile(string itemIDOrPath)
		{
			try
			{
				bool success = wasabi.DeleteFile(LI.AuthenticationID, itemIDOrPath);
				_SetSucessValues();
				return success;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		public bool DeleteFolder(string sfIDorPath, bool failIfFolderNotEmpty)
		{
			try
			{
				bool success = wasabi.DeleteFolder(LI.AuthenticationID, sfIDorPath, failIfFolderNotEmpty);
				_SetSucessValues();
				return success;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		/// <summary>Get an array of DirectoryEntry structures from the MeldaRix
		/// system</summary>
		/// <param name="parentIdOrPath">ID of a folder, or full path to a folder
		/// or file starting with /</param>
		/// <param name="recursive">If true, looks for every file and folder that
		/// has this folder, or the folder specified by a path, as a parent either
		/// directly or indirectly.  If false, only returns children of the folder</param>
		/// <param name="foldersOnly">If true, only returns folders.  If false,
		/// returns both folders and files</param>
		/// <returns>An array of DirectoryEntries</returns>
		public DirectoryEntry [] GetDirectory(string parentIdOrPath, bool recursive, bool foldersOnly)
		{
			try
			{
				// The proxy array is copied into the wrapper's own DirectoryEntry type, so callers
				// don't depend on the generated proxy types.
				DirectoryEntry [] files = DirectoryEntry.CopyArray(wasabi.GetDirectory(LI.AuthenticationID, parentIdOrPath, recursive, foldersOnly));
				_SetSucessValues();
				return files;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			// On failure a one-element array with a null entry is returned. Callers must check
			// Success before reading the entries.
			return new DirectoryEntry[1];
		}

		public DirectoryEntry [] GetDirectoryEx(string parentIdOrPath, bool recursive, bool foldersOnly)
		{
			try
			{
				DirectoryEntry [] files = DirectoryEntry.CopyArray(wasabi.GetDirectoryEx(LI.AuthenticationID, parentIdOrPath, recursive, foldersOnly));
				_SetSucessValues();
				return files;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new DirectoryEntry[1];
		}

		/// <summary>Get an array of DirectoryEntry2 structures from the MeldaRix
		/// system, as of version 1.2</summary>
		/// <param name="parentIdOrPath">ID of a folder, or full path to a folder
		/// or file starting with /</param>
		/// <param name="recursive">If true, looks for every file and folder that
		/// has this folder, or the folder specified by a path, as a parent either
		/// directly or indirectly.  If false, only returns children of the folder</param>
		/// <param name="foldersOnly">If true, only returns folders.  If false,
		/// returns both folders and files</param>
		/// <returns>An array of DirectoryEntry2</returns>
		public DirectoryEntry2 [] GetDirectory2(string parentIdOrPath, bool recursive, bool foldersOnly)
		{
			try
			{
				DirectoryEntry2[] files = DirectoryEntry2.CopyArray(wasabi.GetDirectory2(LI.AuthenticationID, parentIdOrPath, recursive, foldersOnly));
				_SetSucessValues();
				return files;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new DirectoryEntry2[1];
		}
		/// <summary>Given an array of MeldaRix Item IDs, returns the same number of
		/// resulting download tokens, which may then be added to the download URL
		/// stub to download the entire set of items either individually or concurrently
		/// or serially.</summary>
		/// <param name="itemIds">Array of itemIDs of files that you would like to download</param>
		/// <returns>Download tokens for each file</returns>
		public string [] GetDownloadTokensMultipleFiles(string [] itemIds)
		{
			try
			{
				string [] tokens = wasabi.GetDownloadTokensMultipleFiles(LI.AuthenticationID, itemIds);
				_SetSucessValues();
				return tokens;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			// On failure a single "ERROR" token is returned, so the array length no longer matches
			// itemIds.
			return new string[1]{"ERROR"};
		}

		/// <summary>Updates the hashes for all of the files in this MeldaRix account, and returns the number
		/// of files that were updated.</summary>
		/// <returns>Returns the number of files that were updated and NOT the actual files that were updated.</returns>
		public int UpdateHashes()
		{
			try
			{
				int updatedCount = wasabi.UpdateHashes(LI.AuthenticationID);
				_SetSucessValues();
				return updatedCount;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			// -1 marks a failure, since a real count is never negative.
			return -1;
		}

        /// <summary>Given an path or itemid, constructs the URL to
        /// download a particular file.
        /// </summary>
        /// <param name="sfIDorPath">which file you want to download, specified by a string
        /// of the form "/Folder1/Folder2/Filename.ext" or "01234567-89ab-cdef-0123-456789abcdef43"</param>
        /// <returns>A URL which you can HTTP GET with the MeldaRix session cookie you acquired</returns>
		public string GetDownloadUrlSingleFile(string sfIDorPath)
		{
			try
			{
				string url = wasabi.GetDownloadUrlSingleFile(LI.AuthenticationID, sfIDorPath);
				_SetSucessValues();
				return url;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return "ERROR";
		}
		public DirectoryEntry GetItemInfo(string IDorPath)
		{
			try
			{
				DirectoryEntry info = new DirectoryEntry(wasabi.GetItemInfo(LI.AuthenticationID, IDorPath));
				_SetSucessValues();
				return info;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new DirectoryEntry();
		}
		public DirectoryEntry GetItemInfoByID(string ID)
		{
			try
			{
				DirectoryEntry info = new DirectoryEntry(wasabi.GetItemInfoByID(LI.AuthenticationID, ID));
				_SetSucessValues();
				return info;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new DirectoryEntry();
		}
		public DirectoryEntry2 GetItemInfo2(string IDorPath)
		{
			try
			{
				DirectoryEntry2 info = new DirectoryEntry2(wasabi.GetItemInfo2(LI.AuthenticationID, IDorPath));
				_SetSucessValues();
				return info;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new DirectoryEntry2();
		}
		public DirectoryEntry2 GetItemInfoByID2(string ID)
		{
			try
			{
				DirectoryEntry2 info = new DirectoryEntry2(wasabi.GetItemInfoByID2(LI.AuthenticationID, ID));
				_SetSucessValues();
				return info;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new DirectoryEntry2();
		}
		public DirectoryEntry GetItemInfoByPath(string path)
		{
			try
			{
				DirectoryEntry info = new DirectoryEntry(wasabi.GetItemInfoByPath(LI.AuthenticationID, path));
				_SetSucessValues();
				return info;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new DirectoryEntry();
		}

		/// <summary>
		/// Get a list of AccountInfo structures for all of the accounts
		/// (additional MeldaRix accounts) for a given email address.
		/// This call does not require authentication before calling.
		/// </summary>
		/// <param name="applicationCode">A pregenerated app code for your app</param>
		/// <param name="applicationAuthString">A pregenerated auth string for your app</param>
		/// <param name="email">An email address which the user knows to be used on
		/// various MeldaRix accounts</param>
		/// <param name="employeesOnly">If true, the resulting list will only contain accounts on which
		/// the user is an employee</param>
		/// <returns>A list of accounts connected to that email</returns>
		public AccountInfo[] GetAccountsByEmail(string applicationCode, string applicationAuthString, string email, bool employeesOnly)
		{
			try
			{
				AccountInfo [] list = AccountInfo.CopyArray(wasabi.GetAccountsByEmail(applicationCode, applicationAuthString, email, employeesOnly));
				_SetSucessValues();
				return list;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return new AccountInfo[1];
		}
		public string GetStorageCenterUrlAndAuthID(out string authID)
		{
			try
			{
				string url = wasabi.GetStorageCenterUrlAndAuthID(out authID);
				_SetSucessValues();
				return url;
			}
			catch(SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			authID = "ERROR";
			return "ERROR";
		}
		public string GetUploadEncParams(string parentIDorPath)
		{
			try
			{
				string url;
				string returnValue = wasabi.GetUploadEncParamsAndSCUrl(LI.AuthenticationID, parentIDorPath, out url);
				// The Storage Center URL returned with the parameters replaces the one in LI, and
				// SendFile uses it for later uploads.
				LI.StorageCenterUrl = url;
				_SetSucessValues();
				return returnValue;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return "ERROR";
		}
		public string GetUploadEncParams(string parentIDorPath, DateTime expirationDate)
		{
			try
			{
				string url;
				string returnValue = wasabi.GetUploadEncParamsWithExpirationAndSCUrl(LI.AuthenticationID, parentIDorPath, expirationDate, out url);
				LI.StorageCenterUrl = url;
				_SetSucessValues();
				return returnValue;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return "ERROR";
		}
		public string GetUploadEncParamsAnon(string parentIDorPath, out string authID)
		{
			try
			{
				string returnValue = wasabi.GetUploadEncParamsAnon(parentIDorPath, out authID);
				_SetSucessValues();
				return returnValue;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch(Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			authID = "ERROR";
			return "ERROR";
		}
		public void ReportError(string subject, string message)
		{
			try
			{
				wasabi.ReportError(subject, message);
				_SetSucessValues();
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
		}
		/// <summary>Create a new ShareID and set its properties</summary>
		/// <param name="type">Pass a single, lower-case character to indicate the type of share.  "d" for
		/// download; "u" for Upload Request; "s" for Send; "f" for File Transfer.  Download shares allow
		/// users to download files.  Upload Request shares allow users to share their encryption keys to
		/// upload files to an employee of the company.</param>
		/// <param name="title">Title that will appear in the Share Setup panel as well as the email notification
		/// that is autogenerated based on true/false settings of <paramref>notify</paramref>.</param>
		/// <param name="requireLogin">If true users receiving this share will be forced to log in to MeldaRix before
		/// downloading the file</param>
		/// <param name="requireUserInfo">If true, users receiving this share will be forced to supply information
		/// in a form prior to downloading the share.  Also, users presented with the download button in an email
		/// notification will be brought to a sign-in page and asked to supply name, email, password information
		/// prior to downloading.</param>
		/// <param name="parentID">The parent ID of the share that you want to create.  This is also the scope
		/// of the share, meaning that the user will only be able to access the share you are creating in context
		/// of this parent ID.  For example, download and email the file with /Clients/ExampleClient/Contracts.doc,
		/// then create a Download share using /Clients/ExampleClient as the parent ID.  Now when the recipient
		/// goes to that URL and logs in, he will only be able to download Contracts.doc, unless you add other items.</param>
		/// <param name="expirationDate">Date after which the share will become invalid</param>
		/// <param name="maxDownloads">Maximum number of downloads allowed by this share.  0 indicates unlimited downloads.</param>
		/// <param name="notify">If true, the user who created this Share ID may receive an email
		/// and a cell phone SMS when this ShareID is used.</param>
		/// <returns></returns>
		public string CreateNewShareID(string type, string title, bool requireLogin, bool requireUserInfo,
			string parentID, DateTime expirationDate, int maxDownloads, bool notify)
		{
			try
			{
				string shareID = wasabi.CreateNewShareID(LI.AuthenticationID, type, title,
					requireLogin, requireUserInfo, parentID, expirationDate, maxDownloads, notify);
				_SetSucessValues();
				return shareID;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return "ERROR";
		}
		/// <summary>
		/// Pass a ShareID and a list of Item IDs comma separated to
		/// link the ShareID with those files and folders.  Wasabi
		/// will ignore Item IDs that were not created by you or that
		/// do not already exist.
		/// </summary>
		/// <param name="shareID">Which is the ShareID created by CreateNewShareID</param>
		/// <param name="itemIDsCommaSeparated">A list like this:
		/// "1234-5678-9abc-defg-9876,1234-5678-9abc-defg-9877,1234-5678-9abc-defg-9878"
		/// with no whitespace around the comma.</param>
		/// <returns></returns>
		public bool AddItemsToShareID(string shareID, string itemIDsCommaSeparated)
		{
			try
			{
				if (wasabi.AddItemsToShareID_2(LI.AuthenticationID, shareID, itemIDsCommaSeparated))
				{
					_SetSucessValues();
					return true;
				}
				// A false reply from the service is recorded as a DATABASE error and not treated
				// as success.
				_SetErrorValues("DATABASE", "DbLog returned false");
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		/// <summary>
		/// Remove this ShareID record
		/// </summary>
		/// <param name="shareID"></param>
		/// <returns></returns>
		public bool DeleteShareIDRecord(string shareID)
		{
			try
			{
				if (wasabi.DeleteShareIDRecord(shareID))
				{
					_SetSucessValues();
					return true;
				}
				_SetErrorValues("DATABASE", "DbLog returned false");
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		/// <summary>Changes the filename of the item indicated by
		/// itemIdOrPath to newFilename</summary>
		/// <param name="itemIdOrPath"></param>
		/// <param name="newFilename"></param>
		/// <returns></returns>
		public bool RenameFile(string itemIdOrPath, string newFilename)
		{
			try
			{
				bool success = wasabi.RenameFile(LI.AuthenticationID, itemIdOrPath, newFilename);
				_SetSucessValues();
				return success;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		/// <summary>
		/// Copy an item in the same folder with a new name.
		/// Returns the itemID of the newly copied file
		/// </summary>
		/// <param name="itemIdOrPath"></param>
		/// <param name="newFilename"></param>
		/// <returns></returns>
		public string CopySameFolder(string itemIdOrPath, string newFilename)
		{
			try
			{
				string newItemId = wasabi.CopySameFolder(LI.AuthenticationID, itemIdOrPath, newFilename);
				if (newItemId != null && newItemId.Length > 0)
				{
					_SetSucessValues();
					return newItemId;
				}
				// A null or empty item ID counts as a failure, although no exception was thrown.
				_SetErrorValues("NON-WASABI", "");
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return "";
		}
		/// <summary>Move an item <paramref>itemIdOrPath</paramref> to a new parent folder</summary>
		/// <param name="itemIdOrPath"></param>
		/// <param name="newParentIdOrPath"></param>
		/// <returns></returns>
		public bool MoveFile(string itemIdOrPath, string newParentIdOrPath)
		{
			try
			{
				bool success = wasabi.MoveFile(LI.AuthenticationID, itemIdOrPath, newParentIdOrPath);
				_SetSucessValues();
				return success;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		// This always renames the file in the new folder as well.
		public bool MoveFile(string itemIdOrPath, string newParentIdOrPath, string newFilename)
		{
			try
			{
				bool success = wasabi.MoveFile(LI.AuthenticationID, itemIdOrPath, newParentIdOrPath, newFilename);
				_SetSucessValues();
				return success;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		/// <summary>Get download information about the specified file</summary>
		/// <param name="itemIDorPath">Required</param>
		/// <param name="startPrep">Normally 'true'; pass in 'false' only if you want a chance to
		/// modify the encryption parameters of the file</param>
		/// <returns>A structure describing how to and whether the client can immediately access the file</returns>
		public OpenFileInformation MagellanOpenItem(string itemIDorPath, bool startPrep)
		{
			try
			{
				MeldaRix.Services.WasabiWS.OpenFileInformation ofi = wasabi.MagellanOpenItem(LI.AuthenticationID, itemIDorPath, startPrep);
				OpenFileInformation retVal = new OpenFileInformation(ofi);
				_SetSucessValues();
				return retVal;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return null;
		}

		public OpenFileInformation MagellanOpenItem2(string itemIDorPath, bool startPrep, string hashOfCachedFile)
		{
			try
			{
				// -1 stays as the value if the service doesn't set a retry delay.
				int retryAfter=-1;
				MeldaRix.Services.WasabiWS.OpenFileInformation ofi = wasabi.MagellanOpenItem2(LI.AuthenticationID, itemIDorPath, startPrep, hashOfCachedFile, out retryAfter);
				OpenFileInformation retVal = new OpenFileInformation(ofi, retryAfter);                
				_SetSucessValues();
				return retVal;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}            
			return null;
		}

		public OpenFileInformation MagellanOpenItem3(string itemIDorPath, bool startPrep, string hashOfCachedFile, out string prepStorageCenterUrl)
		{
			prepStorageCenterUrl = "";
			try
			{
				int retryAfter=-1;
				MeldaRix.Services.WasabiWS.OpenFileInformation ofi = wasabi.MagellanOpenItem3(LI.AuthenticationID, itemIDorPath, startPrep, hashOfCachedFile, out retryAfter, out prepStorageCenterUrl);
				OpenFileInformation retVal = new OpenFileInformation(ofi, retryAfter);
				_SetSucessValues();
				return retVal;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return null;
		}

		/// <summary>Call this after a download is complete, in your app, to log it to the MeldaRix usage logs</summary>
		/// <param name="downloadLogInfo">The ShareInfo field from the OpenFileInformation structure</param>
		/// <param name="isComplete">True if the file was fully downloaded</param>
		/// <param name="bytesDownloaded">Number of bytes downloaded</param>
		/// <param name="startTime">Start time of the download process, usually come up with using DateTime.Now</param>
		/// <param name="endTime">End time of the download process, usually come up with using DateTime.Now</param>
		/// <param name="ipAddress"></param>
		/// <param name="serverName"></param>
		/// <param name="status"></param>
		/// <param name="statusDetail"></param>
		/// <returns></returns>
		public bool MagellanLogDownload(string downloadLogInfo, bool isComplete, long bytesDownloaded, DateTime startTime, DateTime endTime, string ipAddress, string serverName, string status, string statusDetail)
		{
			try
			{
				// Times are sent as UTC ticks, so the local time zone of the caller doesn't shift
				// the logged times.
				wasabi.MagellanLogDownload(LI.AuthenticationID, downloadLogInfo, isComplete, bytesDownloaded,
					startTime.ToUniversalTime().Ticks, endTime.ToUniversalTime().Ticks, ipAddress, serverName, status, statusDetail);
				_SetSucessValues();
				return true;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}
		/// <summary>Optional app reporting call</summary>
		/// <param name="version">Version your application, along the lines of "3.0.1a"</param>
		/// <returns></returns>
		public bool AppReport(string version)
		{
			try
			{
				// The stored application code from the constructor is sent. It is empty if the
				// parameterless constructor was used.
				bool reported = wasabi.AppReport(LI.AuthenticationID, myAppCode, version);
				_SetSucessValues();
				return reported;
			}
			catch (SoapException sex)
			{
				HandleSoap(sex);
			}
			catch (Exception ex)
			{
				_SetErrorValues("NON-WASABI", ex.ToString());
			}
			return false;
		}

		/// <summary>Upload a stream of data</summary>
		/// <param name="localFilepath"></param>
		/// <param name="remoteFilename"></param>
		/// <param name="parentID"></param>
		/// <param name="batchID"></param>
		/// <param name="encParams"></param>
		/// <param name="isBatch"></param>
		/// <param name="isBatchLast"></param>
		/// <param name="overwrite"></param>
		/// <param name="tool"></param>
		/// <param name="statusHandler"></param>
		/// <returns></returns>
		public string SendFile(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, StatusHandler statusHandler)
		{
			FileInfo file = new FileInfo(localFilepath);
			if (!file.Exists)
			{
				_SetErrorValues("NOTFOUND", "File "+localFilepath+" not found");
				return "ERROR";
			}
			// Files of 3 MiB (3,145,728 bytes) or less go up in a single request. Larger files use
			// the streaming path, with the same 3 MiB chunk size.
			if (file.Length <= 3*1024*1024)
			{
				return _SendFileSingleChunk(file, 
					remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool,
					LI.StorageCenterUrl, LI.AuthenticationID, LI.ApplicationUrl, statusHandler);
			}
			return _SendFileStreaming(file, 
				remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool,
				LI.StorageCenterUrl, LI.AuthenticationID, LI.ApplicationUrl, statusHandler);
		}

		public string SendFileAnon(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, string appUrl, StatusHandler statusHandler)
		{
			string authID;
			// This fetches the Storage Center URL and an authID without needing LI, so no
			// Authenticate call has to come first. If it fails, its error is kept and nothing is
			// uploaded.
			string SCUrl = GetStorageCenterUrlAndAuthID(out authID);
			if (!Success)
			{
				return "ERROR";
			}
			FileInfo file = new FileInfo(localFilepath);
			if (!file.Exists)
			{
				_SetErrorValues("NOTFOUND", "File "+localFilepath+" not found");
				return "ERROR";
			}
			if (file.Length <= 3*1024*1024)
			{
				return _SendFileSingleChunk(file, 
					remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool,
					SCUrl, authID, appUrl, statusHandler);
			}
			// Large anonymous uploads use the three-step resumable path (upload-resumable-1/2/3)
			// rather than streaming.
			return _SendFile(file, 
				remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool,
				SCUrl, authID, appUrl, statusHandler);
		}

		public string SendFileJava(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool, StatusHandler statusHandler)
		{
			FileInfo file = new FileInfo(localFilepath);
			if (!file.Exists)
			{
				_SetErrorValues("NOTFOUND", "File "+localFilepath+" not found");
				return "ERROR";
			}
			// This always uses the resumable path, whatever the file size, so even a small file
			// needs three requests.
			return _SendFile(file, 
				remoteFilename, parentID, batchID, encParams, isBatch, isBatchLast, overwrite, tool,
				LI.StorageCenterUrl, LI.AuthenticationID, LI.ApplicationUrl, statusHandler);
		}

		private string _SendFileStreaming(FileInfo file,
			string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool,
			string SCUrl, string authID, string appUrl, StatusHandler statusHandler)
		{
			// Open the file, before getting the status URL, so that if we get an
			// exception, we can abort and report _SetErrorValues and make
			// no web calls
			FileStream stream = null;
			try
			{
				stream = file.OpenRead();
			}
			catch
			{
				_SetErrorValues("fileaccess", "Error opening file for upload");
				return "ERROR - opening file";
			}
			// Otherwise, reserve the uploadID
			string uploadID = PrepStreaming(remoteFilename, SCUrl, appUrl, authID, tool, parentID, encParams, file.Length);
			// The case-insensitive check also catches replies such as "Error: ..." from the upload
			// pages.
			if (!uploadID.ToUpper().StartsWith("ERROR"))
			{
				// Read chunks and send them
				byte [] chunk = new byte[3*1024*1024];
				long bytesInFile = stream.Length;
				int bytesRead = 0;
				MD5Managed md5 = new MD5Managed();
				md5.Initialize();
				bool lastChunk = false;
				StatusHolder sh = new StatusHolder(
					bytesInFile,
					statusHandler);
				string SCsays;
				// This is the streaming upload. The file goes up in 3 MiB chunks under one upload
				// ID from PrepStreaming, and only the last chunk finishes the upload. For example,
				// a 7 MiB file is sent as 3 MiB, 3 MiB and then 1 MiB, and the 1 MiB chunk is the
				// one marked finish=true.
				for(int chunkNum=0;bytesInFile > 0; ++chunkNum)
				{
					// Adjust the chunk size first
					if(bytesInFile < chunk.Length)
					{
						chunk = new byte[(int)bytesInFile];
						lastChunk=true;
					}
					else if(bytesInFile == chunk.Length)
					{
						lastChunk=true;
					}

					bytesRead = stream.Read(chunk, 0, chunk.Length);
					bytesInFile -= bytesRead;
					
					if(bytesRead > 0)
					{
						// The MD5 is built up chunk by chunk, so it covers every byte sent. It has
						// to include the last chunk before HashFinal is called below.
						md5.HashCore(chunk,0,bytesRead);
						if (!lastChunk)
						{
							// There are four attempts in all: the first send plus three retries,
							// which is what the error text means by "3 retries". Any exception is
							// swallowed and counts as a failed attempt. Only the exact reply
							// "true" is taken as success.
							int tries = 4;
							SCsays="";
							while (tries > 0 && SCsays != "true")
							{
								try
								{
									SCsays = StreamChunk(
										uploadID, chunk, SCUrl, authID, tool, lastChunk,
										batchID, isBatch, isBatchLast, 
										"", file.Length, 
										"", overwrite, "", sh);
								}
								catch{}
								--tries;
							}
							if (SCsays != "true")
							{
								_SetErrorValues("chunkfailed", "Chunk "+chunkNum+" of "+file.Name+" failed after 3 retries");
								try
								{
									stream.Close();
								}
								catch{}
								return "ERROR";
							}
						}
						else
						{
							// The final chunk carries the whole-file hash, parentID and encParams,
							// which the middle chunks send empty. The final reply is only retried
							// while it starts with ERROR or REJECTED, and a request that throws
							// counts as an ERROR reply. Any other text, including an empty reply,
							// is returned to the caller as the result.
							int tries = 4;
							SCsays="";
							// HashFinal must be called only once, after the last HashCore. That is
							// why it runs before the retry loop and not inside it.
							string calculatedHash = MD5.BytesToHex(md5.HashFinal());
							do
							{
								try
								{
									SCsays = StreamChunk(
										uploadID, chunk,
										SCUrl, authID, tool, lastChunk,
										batchID, isBatch, isBatchLast, 
										// fileHash
										calculatedHash, file.Length, 
										// Some of the prepared chunks don't need to know about
										// these values
										parentID, overwrite, encParams, sh);
								}
								catch{}
								--tries;
							}while(tries > 0 && (SCsays.ToUpper().StartsWith("ERROR") || SCsays.ToUpper().StartsWith("REJECTED")));
							if (SCsays.ToUpper().StartsWith("ERROR") ||
								SCsays.ToUpper().StartsWith("REJECTED"))
							{
								_SetErrorValues("uploadfailure", "streaming-2 final failed with: "+SCsays);
							}
							else
							{
								_SetSucessValues();
							}
							try
							{
								stream.Close();
							}
							catch{}
							return SCsays;
						}
					}
				}
				// Shouldn't ever be able to fall through into this
				_SetErrorValues("uploadfailure", "Fatal upload failure");
			}
			else
			{
				_SetErrorValues("nouploadid", "Error getting upload ID (upload-streaming-1): "+uploadID);
			}
			try
			{
				stream.Close();
			}
			catch{}
			return "ERROR";
		}

		private string _SendFile(FileInfo file,
			string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool,
			string SCUrl, string authID, string appUrl, StatusHandler statusHandler)
		{
			// Make sure we can open the file, before doing any web transactions
			FileStream stream;
			// This open-and-close only checks that the file can be read before any web call is
			// made. The file is opened again after an upload ID is obtained.
			try
			{
				stream = file.OpenRead();
				stream.Close();
			}
			catch
			{
				_SetErrorValues("fileaccess", "Error opening file for upload");
				return "ERROR - opening file";
			}
			// Get the MD5 hash, only necessary for resumables that go through the LB
			string fileHash = MD5.GetStringFromFile(file.FullName);
			string uploadID = GetUploadID(remoteFilename, batchID, fileHash, file.Length, SCUrl, authID, appUrl, tool);
			if (!uploadID.ToUpper().StartsWith("ERROR"))
			{
				// Read chunks and send them
				byte [] chunk = new byte[3*1024*1024];
				int bytesRead = 0;
				try
				{
					// FileShare.Read lets other readers keep the file open while it is being
					// uploaded.
					stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				catch
				{
					_SetErrorValues("fileaccess", "Error opening file for upload");
					return "ERROR - opening file";
				}
				long bytesInFile = stream.Length;
				if (statusHandler != null)
				{
					statusHandler(0, bytesInFile);
				}
				for(int chunkNum=0;bytesInFile > 0; ++chunkNum)
				{
					// Adjust the chunk size first
					if(bytesInFile < chunk.Length)
					{
						chunk = new byte[(int)bytesInFile];
					}

					bytesRead = stream.Read(chunk, 0, chunk.Length);
					bytesInFile -= bytesRead;
					
					if(bytesRead > 0)
					{
						// There are four attempts per chunk. The chunk index tells the server
						// where this chunk belongs, and any exception counts as a failed attempt.
						int tries = 4;
						string SCsays = "";
						while(tries > 0 && SCsays != "true")
						{
							try
							{
								SCsays = PostChunk(chunk, uploadID, chunkNum, SCUrl, authID, tool);
							}
							catch {}
							--tries;
						}
						if (SCsays != "true")
						{
							_SetErrorValues("chunkfailed", "Chunk "+chunkNum+" of "+file.Name+" failed after 3 retries");
							try
							{
								stream.Close();
							}
							catch {}
							return "ERROR";
						}
						if (statusHandler != null)
						{
							// Progress is reported once per chunk here. The streaming and
							// single-chunk paths report every 48 KiB through StatusHolder instead.
							statusHandler(file.Length-bytesInFile, file.Length);
						}
					}
				}
                stream.Close();
				// Step 3 commits the uploaded chunks into the folder given by parentID. Any reply
				// that doesn't start with "ERROR" is returned as the result.
				string url = SCUrl+
					"upload-resumable-3.aspx?authid="+authID+
					"&uploadid="+uploadID+
					"&pid="+parentID+
					"&batchid="+batchID+
					"&isbatch="+isBatch.ToString().ToLower()+
					"&isbatchlast="+isBatchLast.ToString().ToLower()+
					"&overwrite="+overwrite.ToString().ToLower()+
					"&sessionid="+authID+
					"&uploadtool="+tool+
					"&encparams="+encParams;

				string answer = Get(url);

				if (!answer.ToUpper().StartsWith("ERROR"))
				{
					_SetSucessValues();
				}
				else
				{
					_SetErrorValues("uploadfailure", "resumable-3 failed with: "+answer);
				}
				return answer;
			}
			else
			{
				_SetErrorValues("nouploadid", "Error getting upload ID (upload-resumable-1): "+uploadID);
			}
			return "ERROR";
		}


		/// <summary>
		/// Step 1 of 3; returns an UploadID based on the authenticationID
		/// provided in the LoginInformation structure returned by the
		/// Authenticate method.
		/// </summary>
		/// <param name="remoteFilename">Name of the file (only) once it has been uploaded to MeldaRix</param>
		/// <param name="fileLength">Number of bytes in the file</param>
		/// <param name="fileHash">Encoded string of the MD-5 hash
		/// of the file; used to verify that the file was uploaded OK after
		/// a resumable upload.</param>
		/// <returns>An Upload ID that you use locally in the future, or the
		/// string "ERROR" if you got a bad response from the MeldaRix
		/// Storage Center web service.
		/// </returns>
		private string GetUploadID(string remoteFilename, string batchID, string fileHash, long fileLength,
			string SCUrl, string authID, string appUrl, string tool)
		{
			string url = SCUrl+
				"upload-resumable-1.aspx?authid="+authID+
				"&baseAppURL="+appUrl+
				"&batchid="+batchID+
				"&filename="+Uri.EscapeDataString(remoteFilename)+
				"&filehash="+fileHash+
				"&filesize="+fileLength.ToString()+
				"&tool="+tool;
			
			return Get(url);
		}

		/// <summary>
		/// Step 2 of 3; pass a buffer of data; returns a string, "true"
		/// on completion or "ERROR" on error.
		/// Upon a successful(0) response, delete the first sizeOf(buf)
		/// bytes from your local buffer before calling PostChunk again.
		/// </summary>
		/// <param name="buf">Buffer to send, which can be at most
		/// 3MB.</param>
		/// <param name="uploadID">Exactly the string returned by GetUploadID;
		/// remember to save this until you have completely finished the uploading
		/// process when you are batching uploads.
		/// </param>
		/// <returns>"true" if the server responds with success, "ERROR" if the
		/// server responds with an error</returns>
		private string PostChunk(byte [] buf, string uploadID, int index, string SCUrl, string authID, string tool)
		{
			string url = SCUrl+
				"upload-resumable-2.aspx?authid="+authID+
				"&uploadid="+uploadID+
				"&index="+index.ToString()+
				"&raw=1"+
				"&hash="+MD5.GetString(buf)+
				"&tool="+tool;
			return Send(url, "application/octet-stream", buf);
		}

		private string PrepStreaming(
			string remoteFilename,
			string SCUrl, string appUrl, string authID, string tool, string parentID, string encParams, long fileLength)
		{
			string url = SCUrl+
				"upload-streaming-1.aspx?authid="+authID+
				"&baseAppURL="+appUrl+
				"&filename="+Uri.EscapeDataString(remoteFilename)+
				"&tool="+tool+
				"&encparams="+encParams+
				"&filesize="+fileLength+
				"";
			return Get(url);
		}

		private string StreamChunk(string uploadID, byte [] chunk,
			string SCUrl, string authID, string tool, bool finish,
			string batchID, bool isBatch, bool isBatchLast,
			string fileHash, long fileSize, string parentID, bool overwrite, string encParams,
			StatusHolder statusHolder)
		{
			StringBuilder queryString = new StringBuilder();
			queryString.Append(
				SCUrl+
				"upload-streaming-2.aspx?authid="+authID+
				"&uploadid="+uploadID+
				"&raw=1&tool="+tool+
				"&hash="+MD5.GetString(chunk)+
				"&finish="+finish.ToString().ToLower()+
				"&overwrite="+overwrite.ToString().ToLower()+
				"&sessionid="+authID+
				"&batchid="+batchID+
				"&isbatch="+isBatch.ToString().ToLower()+
				"&isbatchlast="+isBatchLast.ToString().ToLower()
				);
			// Optional values are only added when they are set. An empty string, or -1 for the
			// size, leaves the parameter out, which is how the middle chunks skip the final-chunk
			// fields.
			if (parentID != "")
			{
				queryString.Append("&pid="+parentID);
			}
			if (fileSize != -1)
			{
				queryString.Append("&filesize="+fileSize.ToString());
			}
			if (fileHash != "")
			{
				queryString.Append("&filehash="+fileHash);
			}
			if (encParams != "")
			{
				queryString.Append("&encparams="+encParams);
			}
			return Send(queryString.ToString(), "application/octet-stream", chunk, statusHolder);
		}

		private string _SendFileSingleChunk(FileInfo file,
			string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, string tool,
			string SCUrl, string authID, string appUrl, StatusHandler statusHandler)
		{
			// The whole file is read into memory. This is bounded by the 3 MiB limit that the
			// callers check before choosing this path.
			byte [] chunk = new byte[file.Length];
			int bytesRead = 0;
			FileStream stream;
			try
			{
				stream = file.OpenRead();
			}
			catch
			{
				_SetErrorValues("fileaccess", "Error opening file for upload");
				return "ERROR - opening file";
			}
			bytesRead = stream.Read(chunk, 0, chunk.Length);
			stream.Close();
			// One Read call is expected to return the whole file. A short read is reported as
			// READFAILED, not retried.
			if (bytesRead != file.Length)
			{
				_SetErrorValues("READFAILED", "Error reading local file "+file.FullName);
				return "ERROR";
			}
			StatusHolder sh = new StatusHolder(
				bytesRead,
				statusHandler);
			string url = SCUrl+
				"upload-singlechunk.aspx?authid="+authID+
				"&baseAppURL="+appUrl+
				"&raw=1&filehash="+MD5.GetString(chunk)+
				"&tool="+tool+
				"&batchid="+batchID+
				"&filename="+Uri.EscapeDataString(remoteFilename)+
				"&filesize="+file.Length.ToString()+
				"&isbatchlast="+isBatchLast.ToString().ToLower()+
				"&isbatch="+isBatch.ToString().ToLower()+
				"&sessionid="+authID+
				"&uploadtool="+tool+
				"&pid="+parentID+
				"&overwrite="+overwrite.ToString().ToLower()+
				"&encparams="+encParams;
			string answer = Send(url, "application/octet-stream", chunk, sh);

			if (!answer.ToUpper().StartsWith("ERROR"))
			{
				_SetSucessValues();
			}
			else
			{
				_SetErrorValues("uploadfailure", "singlechunk failed with: "+answer);
			}
			return answer;
		}




		
		/// <summary>A general method that performs an "HTTP Get" operation
		/// to the passed address; we use it in SendFile internally.</summary>
		/// <param name="url">A complete URL that you want to get</param>
		/// <returns>The reply, or "ERROR - " and the message when the request fails</returns>
		private static string Get(string url)
		{
			try
			{
				System.Net.HttpWebRequest req = 
					(System.Net.HttpWebRequest)WebRequest.Create(url);
				req.Credentials = CredentialCache.DefaultCredentials;
				req.Timeout = HttpTimeoutMs;
				WebResponse response = req.GetResponse();
				System.IO.StreamReader sr =
					new System.IO.StreamReader(response.GetResponseStream());
				string result = sr.ReadToEnd();
				response.Close();
				return result;
			}
			catch (Exception ex)
			{
				return "ERROR - "+ex.Message;
			}
		}
	
		/// <summary>A general method that performs an "HTTP POST" operation
		/// to the passed address; we use it in SendFile internally.</summary>
		/// <param name="url">A complete URL that you want to post to</param>
		/// <returns>The reply, or "ERROR - " and the message when the request fails</returns>
		private static string Send(string url, string contenttype, byte [] postBytes, StatusHolder status = null)
		{
			try
			{
				System.Net.HttpWebRequest req =
					(System.Net.HttpWebRequest)WebRequest.Create(url);
				req.Timeout = HttpTimeoutMs;
				req.Method = "POST";
				req.ContentType = contenttype;
				// ContentLength is set before GetRequestStream, as HttpWebRequest requires when a
				// buffered length is used.
				req.ContentLength = postBytes.Length;
				req.Credentials = CredentialCache.DefaultCredentials;

				System.IO.Stream requestStream = req.GetRequestStream();
				// The body is written in 48 KiB blocks so progress can be reported during one large
				// POST. A 3 MiB chunk takes 64 writes and 64 callbacks. The do-while means even an
				// empty body goes through the loop once, writing zero bytes.
				int writeSize = 48*1024;
				int byteCountToWrite = postBytes.Length;
				int offset = 0;
				do
				{
					if (writeSize > byteCountToWrite)
					{
						writeSize = byteCountToWrite;
					}
					requestStream.Write(postBytes, offset, writeSize);
					byteCountToWrite -= writeSize;
					offset += writeSize;
					if (status != null)
					{
						status.Increment(writeSize);
					}
				}while(byteCountToWrite > 0);
				requestStream.Close();

				WebResponse response = req.GetResponse();
				System.IO.StreamReader sr =
					new System.IO.StreamReader(response.GetResponseStream());
				string result = sr.ReadToEnd();
				response.Close();
				return result;
			}
			catch (Exception ex)
			{
				return "ERROR - "+ex.Message;
			}
		}
		
		public int WasabiTimeoutMs
		{
			get
			{
				return _wasabiTimeoutMs;
			}
			set
			{
			    // Setting this also changes the static default. Every WasabiWrapper created later
			    // with the parameterless constructor starts with this timeout, not only this
			    // instance.
			    defaultWasabiTimeoutMs = value;
			    _wasabiTimeoutMs = value;
			    // The SOAP proxy is updated straight away if one is configured. Otherwise
			    // ConfigureWasabi reads this value when it creates the proxy.
			    if (wasabi != null) wasabi.Timeout = _wasabiTimeoutMs;
			}
		}

		/// <summary>
		/// This is shared by every instance. It applies to the plain HTTP upload requests in Get
		/// and Send, not to the SOAP calls.
		/// </summary>
		public static int HttpTimeoutMs
		{
			get
			{
				return _httpTimeoutMs;
			}
			set
			{
				_httpTimeoutMs = value;
			}
		}

		/// <summary>
		/// This counts bytes sent across one upload and passes the running total to the caller's
		/// callback.
		/// </summary>
		private class StatusHolder
		{
			private long BytesDone;
			private long BytesTotal;
			private StatusHandler callback;
			/// <summary>
			/// The first callback fires at once with 0 bytes done, so the caller sees the total
			/// before any data is sent.
			/// </summary>
			public StatusHolder(long bytesTotal, StatusHandler statusHandler)
			{
				callback = statusHandler;
				BytesDone = 0;
				BytesTotal = bytesTotal;
				if (callback != null)
					callback(BytesDone, BytesTotal);
			}
			public void Increment(long chunkSize)
			{
				BytesDone += chunkSize;
				if (callback != null)
					callback(BytesDone, BytesTotal);
			}
		}
		public delegate void StatusHandler(long bytesDone, long bytesTotal);

		/// <summary>
		/// Parse an exception from one of the WebServices into the
		/// format we expect and act appropriately
		/// </summary>
		/// <param name="sex"></param>
		private void HandleSoap(SoapException sex)
		{
			string code;
			string msg;
			// Extract from the exception message, which is of the form
			// "***CODE***MSG***".  MSG may be empty, CODE is not.
			if (sex.Message.IndexOf("***") < sex.Message.LastIndexOf("***"))
			{
				msg = sex.Message;
				int codeStart = msg.IndexOf("***");
				// The code ends at the next "***" after the opening marker, and the message runs
				// from just after that marker to the closing one.
				int codeEnd = msg.IndexOf("***", codeStart+3);
				int msgEnd = msg.IndexOf("***", codeEnd+3);
				// If the markers are found out of order, the message is not in the service's
				// format, so the whole exception text is reported instead.
				if (codeEnd > codeStart && msgEnd > codeEnd)
				{
					code = msg.Substring(codeStart+3, codeEnd-(codeStart+3));
					msg = msg.Substring(codeEnd+3, msgEnd-(codeEnd+3));
				}
				else
				{
					code = "NON-WASABI";
					msg = sex.ToString();
				}
			}
			else
			{
				code = "NON-WASABI";
				msg = sex.ToString();
			}
			_SetErrorValues(code, msg);
		}

		/// <summary>
		/// Every successful call clears the error fields, so they only describe the most recent
		/// call.
		/// </summary>
		private void _SetSucessValues()
		{
			Success = true;
			ErrorCode = "";
			ErrorMessage = "";
		}
		private void _SetErrorValues(string code, string message)
		{
			Success = false;
			ErrorCode = code;
			ErrorMessage = message;
		}


	}
}
