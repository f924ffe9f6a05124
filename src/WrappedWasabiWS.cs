/*
 * Sends the service's SOAP operations and reads their answers into plain data classes. Each proxy
 * method puts its input arguments, in declaration order, into an object array and passes that
 * array with an operation name to SoapHttpClientProtocol.Invoke. Invoke finds the method's
 * SoapDocumentMethod attribute, writes the request, posts it to the proxy's Url and reads the
 * response back with XmlSerializer. It returns an array with the result at index 0 and the out
 * parameters after it, which each method casts back. Url has to be set before the first call, and
 * a SOAP fault from the service reaches the caller as an exception thrown by Invoke.
 */
namespace MeldaRix.Services.WasabiWS
{
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml.Serialization;

	/// <summary>
	/// SOAP proxy of the service's web service (document/literal, wrapped), written as a generated
	/// web-service proxy is: one method per operation that WasabiWrapper calls.
	/// </summary>
	[WebServiceBinding(Name = "WasabiSoap", Namespace = NS)]
	public class WrappedWasabiWS : SoapHttpClientProtocol
	{
		/// <summary>
		/// Every request, response and data element is in this namespace, and each SOAPAction
		/// header starts with it. The binding, every method attribute and every XmlType below use
		/// it, so changing it changes all of them together.
		/// </summary>
		public const string NS = "http://meldarix.com/wasabi/";

		/// <summary>
		/// The first argument becomes the SOAPAction header. RequestNamespace and ResponseNamespace
		/// put the wrapper element and its children in NS, and each parameter name becomes an
		/// element name, so renaming a parameter changes what goes over the wire.
		/// </summary>
		[SoapDocumentMethod(NS + "Authenticate", RequestNamespace = NS, ResponseNamespace = NS)]
		public LoginInformation Authenticate(string applicationCode, string applicationAuthString, string username, string password)
		{
			// The name passed to Invoke must match this method's name, because Invoke uses it to
			// look up the method's attributes and parameter types. The array must have one slot
			// per input parameter, in the same order.
			object[] results = this.Invoke("Authenticate", new object[] { applicationCode, applicationAuthString, username, password });
			// Index 0 holds the return value; out parameters, when a method has any, come after
			// it.
			return (LoginInformation)results[0];
		}

		/// <summary>
		/// Only the first five parameters are sent. The two out parameters are not part of the
		/// request; they are read back from the response.
		/// </summary>
		[SoapDocumentMethod(NS + "Authenticate2", RequestNamespace = NS, ResponseNamespace = NS)]
		public LoginInformation Authenticate2(string applicationCode, string applicationAuthString, string username, string password, string usersIPAddress, out string loggedInUserID, out string loggedInAccountID)
		{
			object[] results = this.Invoke("Authenticate2", new object[] { applicationCode, applicationAuthString, username, password, usersIPAddress });
			// The indices follow the order in which the out parameters are declared, after the
			// return value at 0. If the signature's out parameters are reordered, these two lines
			// have to change with them, or the IDs end up swapped.
			loggedInUserID = (string)results[1];
			loggedInAccountID = (string)results[2];
			return (LoginInformation)results[0];
		}

		/// <summary>
		/// This call is authorised by the application code and auth string rather than by an
		/// authentication ID, so it can be made before any sign-in.
		/// </summary>
		[SoapDocumentMethod(NS + "GetAccountsByEmail", RequestNamespace = NS, ResponseNamespace = NS)]
		public AccountInfo[] GetAccountsByEmail(string applicationCode, string applicationAuthString, string email, bool employeesOnly)
		{
			object[] results = this.Invoke("GetAccountsByEmail", new object[] { applicationCode, applicationAuthString, email, employeesOnly });
			// XmlSerializer gives an empty array when the result element is empty, and null when
			// the element is missing. Callers of the array-returning methods need to handle both.
			return (AccountInfo[])results[0];
		}

		[SoapDocumentMethod(NS + "GetOutlookInformation", RequestNamespace = NS, ResponseNamespace = NS)]
		public OutlookInformation GetOutlookInformation(string authenticationID)
		{
			object[] results = this.Invoke("GetOutlookInformation", new object[] { authenticationID });
			return (OutlookInformation)results[0];
		}

		[SoapDocumentMethod(NS + "CreateAliasForEmail", RequestNamespace = NS, ResponseNamespace = NS)]
		public string CreateAliasForEmail(string authenticationID, string email, string shareID)
		{
			object[] results = this.Invoke("CreateAliasForEmail", new object[] { authenticationID, email, shareID });
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "CreateAndNotify", RequestNamespace = NS, ResponseNamespace = NS)]
		public void CreateAndNotify(string authenticationID, string[] emails, string fromEmail, string firstName, string lastName, string systemName)
		{
			// A void operation still waits for the response inside Invoke and still throws on a
			// fault; only its result array is ignored.
			this.Invoke("CreateAndNotify", new object[] { authenticationID, emails, fromEmail, firstName, lastName, systemName });
		}

		/// <summary>
		/// The parent is given as one string that holds either an ID or a path. The example passes
		/// the returned string on as the folder argument of its upload and listing calls.
		/// </summary>
		[SoapDocumentMethod(NS + "CreateFolderIfNecessary", RequestNamespace = NS, ResponseNamespace = NS)]
		public string CreateFolderIfNecessary(string authenticationID, string parentIdOrPath, string newFolderName)
		{
			object[] results = this.Invoke("CreateFolderIfNecessary", new object[] { authenticationID, parentIdOrPath, newFolderName });
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "DeleteFile", RequestNamespace = NS, ResponseNamespace = NS)]
		public bool DeleteFile(string authenticationID, string itemIDOrPath)
		{
			object[] results = this.Invoke("DeleteFile", new object[] { authenticationID, itemIDOrPath });
			return (bool)results[0];
		}

		[SoapDocumentMethod(NS + "DeleteFolder", RequestNamespace = NS, ResponseNamespace = NS)]
		public bool DeleteFolder(string authenticationID, string sfIDorPath, bool failIfFolderNotEmpty)
		{
			object[] results = this.Invoke("DeleteFolder", new object[] { authenticationID, sfIDorPath, failIfFolderNotEmpty });
			return (bool)results[0];
		}

		/// <summary>
		/// GetDirectory, GetDirectoryEx and GetDirectory2 send the same four parameters. Only
		/// GetDirectory2 returns the wider DirectoryEntry2.
		/// </summary>
		[SoapDocumentMethod(NS + "GetDirectory", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry[] GetDirectory(string authenticationID, string parentIdOrPath, bool recursive, bool foldersOnly)
		{
			object[] results = this.Invoke("GetDirectory", new object[] { authenticationID, parentIdOrPath, recursive, foldersOnly });
			return (DirectoryEntry[])results[0];
		}

		[SoapDocumentMethod(NS + "GetDirectoryEx", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry[] GetDirectoryEx(string authenticationID, string parentIdOrPath, bool recursive, bool foldersOnly)
		{
			object[] results = this.Invoke("GetDirectoryEx", new object[] { authenticationID, parentIdOrPath, recursive, foldersOnly });
			return (DirectoryEntry[])results[0];
		}

		[SoapDocumentMethod(NS + "GetDirectory2", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry2[] GetDirectory2(string authenticationID, string parentIdOrPath, bool recursive, bool foldersOnly)
		{
			object[] results = this.Invoke("GetDirectory2", new object[] { authenticationID, parentIdOrPath, recursive, foldersOnly });
			return (DirectoryEntry2[])results[0];
		}

		/// <summary>
		/// itemIds is written as one element with a child per ID. The tokens come back as a plain
		/// string array.
		/// </summary>
		[SoapDocumentMethod(NS + "GetDownloadTokensMultipleFiles", RequestNamespace = NS, ResponseNamespace = NS)]
		public string[] GetDownloadTokensMultipleFiles(string authenticationID, string[] itemIds)
		{
			object[] results = this.Invoke("GetDownloadTokensMultipleFiles", new object[] { authenticationID, itemIds });
			return (string[])results[0];
		}

		[SoapDocumentMethod(NS + "UpdateHashes", RequestNamespace = NS, ResponseNamespace = NS)]
		public int UpdateHashes(string authenticationID)
		{
			object[] results = this.Invoke("UpdateHashes", new object[] { authenticationID });
			return (int)results[0];
		}

		[SoapDocumentMethod(NS + "GetDownloadUrlSingleFile", RequestNamespace = NS, ResponseNamespace = NS)]
		public string GetDownloadUrlSingleFile(string authenticationID, string sfIDorPath)
		{
			object[] results = this.Invoke("GetDownloadUrlSingleFile", new object[] { authenticationID, sfIDorPath });
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "GetItemInfo", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry GetItemInfo(string authenticationID, string IDorPath)
		{
			object[] results = this.Invoke("GetItemInfo", new object[] { authenticationID, IDorPath });
			return (DirectoryEntry)results[0];
		}

		[SoapDocumentMethod(NS + "GetItemInfoByID", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry GetItemInfoByID(string authenticationID, string ID)
		{
			object[] results = this.Invoke("GetItemInfoByID", new object[] { authenticationID, ID });
			return (DirectoryEntry)results[0];
		}

		[SoapDocumentMethod(NS + "GetItemInfo2", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry2 GetItemInfo2(string authenticationID, string IDorPath)
		{
			object[] results = this.Invoke("GetItemInfo2", new object[] { authenticationID, IDorPath });
			return (DirectoryEntry2)results[0];
		}

		[SoapDocumentMethod(NS + "GetItemInfoByID2", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry2 GetItemInfoByID2(string authenticationID, string ID)
		{
			object[] results = this.Invoke("GetItemInfoByID2", new object[] { authenticationID, ID });
			return (DirectoryEntry2)results[0];
		}

		[SoapDocumentMethod(NS + "GetItemInfoByPath", RequestNamespace = NS, ResponseNamespace = NS)]
		public DirectoryEntry GetItemInfoByPath(string authenticationID, string path)
		{
			object[] results = this.Invoke("GetItemInfoByPath", new object[] { authenticationID, path });
			return (DirectoryEntry)results[0];
		}

		[SoapDocumentMethod(NS + "GetStorageCenterUrlAndAuthID", RequestNamespace = NS, ResponseNamespace = NS)]
		public string GetStorageCenterUrlAndAuthID(out string authID)
		{
			// The operation takes no inputs, but Invoke still needs an array, so an empty one is
			// passed.
			object[] results = this.Invoke("GetStorageCenterUrlAndAuthID", new object[0]);
			// The out value authID is at index 1, and the URL returned by the method is at index
			// 0.
			authID = (string)results[1];
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "GetUploadEncParamsAndSCUrl", RequestNamespace = NS, ResponseNamespace = NS)]
		public string GetUploadEncParamsAndSCUrl(string authenticationID, string parentIDorPath, out string url)
		{
			// Only the two inputs are sent. url comes back as an out value at index 1, after the
			// method's own string result.
			object[] results = this.Invoke("GetUploadEncParamsAndSCUrl", new object[] { authenticationID, parentIDorPath });
			url = (string)results[1];
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "GetUploadEncParamsWithExpirationAndSCUrl", RequestNamespace = NS, ResponseNamespace = NS)]
		public string GetUploadEncParamsWithExpirationAndSCUrl(string authenticationID, string parentIDorPath, System.DateTime expirationDate, out string url)
		{
			// XmlSerializer writes expirationDate as an xsd dateTime. The value's DateTimeKind
			// decides whether it carries Z, a local offset or no zone at all.
			object[] results = this.Invoke("GetUploadEncParamsWithExpirationAndSCUrl", new object[] { authenticationID, parentIDorPath, expirationDate });
			url = (string)results[1];
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "GetUploadEncParamsAnon", RequestNamespace = NS, ResponseNamespace = NS)]
		public string GetUploadEncParamsAnon(string parentIDorPath, out string authID)
		{
			// No authentication ID is sent. Instead, one comes back as the out value at index 1.
			object[] results = this.Invoke("GetUploadEncParamsAnon", new object[] { parentIDorPath });
			authID = (string)results[1];
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "ReportError", RequestNamespace = NS, ResponseNamespace = NS)]
		public void ReportError(string subject, string message)
		{
			this.Invoke("ReportError", new object[] { subject, message });
		}

		[SoapDocumentMethod(NS + "CreateNewShareID", RequestNamespace = NS, ResponseNamespace = NS)]
		public string CreateNewShareID(string authenticationID, string type, string title, bool requireLogin, bool requireUserInfo, string parentID, System.DateTime expirationDate, int maxDownloads, bool notify)
		{
			// Nine inputs go in one array, matched to the parameters by position. Adding or
			// reordering a parameter needs the array changed the same way, or values are sent
			// under the wrong element names.
			object[] results = this.Invoke("CreateNewShareID", new object[] { authenticationID, type, title, requireLogin, requireUserInfo, parentID, expirationDate, maxDownloads, notify });
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "AddItemsToShareID_2", RequestNamespace = NS, ResponseNamespace = NS)]
		public bool AddItemsToShareID_2(string authenticationID, string shareID, string itemIDsCommaSeparated)
		{
			// The item IDs travel as a single comma-separated string, not as an array.
			object[] results = this.Invoke("AddItemsToShareID_2", new object[] { authenticationID, shareID, itemIDsCommaSeparated });
			return (bool)results[0];
		}

		[SoapDocumentMethod(NS + "DeleteShareIDRecord", RequestNamespace = NS, ResponseNamespace = NS)]
		public bool DeleteShareIDRecord(string shareID)
		{
			object[] results = this.Invoke("DeleteShareIDRecord", new object[] { shareID });
			return (bool)results[0];
		}

		[SoapDocumentMethod(NS + "RenameFile", RequestNamespace = NS, ResponseNamespace = NS)]
		public bool RenameFile(string authenticationID, string itemIdOrPath, string newFilename)
		{
			object[] results = this.Invoke("RenameFile", new object[] { authenticationID, itemIdOrPath, newFilename });
			return (bool)results[0];
		}

		[SoapDocumentMethod(NS + "CopySameFolder", RequestNamespace = NS, ResponseNamespace = NS)]
		public string CopySameFolder(string authenticationID, string itemIdOrPath, string newFilename)
		{
			object[] results = this.Invoke("CopySameFolder", new object[] { authenticationID, itemIdOrPath, newFilename });
			return (string)results[0];
		}

		[SoapDocumentMethod(NS + "MoveFile", RequestNamespace = NS, ResponseNamespace = NS)]
		public bool MoveFile(string authenticationID, string itemIdOrPath, string newParentIdOrPath)
		{
			object[] results = this.Invoke("MoveFile", new object[] { authenticationID, itemIdOrPath, newParentIdOrPath });
			return (bool)results[0];
		}

		/// <summary>
		/// C# allows this four-argument overload of MoveFile, but a SOAP operation needs a single
		/// name. MessageName gives the overload its own name, which Invoke is called with below.
		/// The element names set here and on the return value keep the request wrapper, the
		/// response wrapper and the result element named after MoveFileAndRename.
		/// </summary>
		[WebMethod(MessageName = "MoveFileAndRename")]
		[SoapDocumentMethod(NS + "MoveFileAndRename", RequestElementName = "MoveFileAndRename", RequestNamespace = NS, ResponseElementName = "MoveFileAndRenameResponse", ResponseNamespace = NS)]
		[return: XmlElement("MoveFileAndRenameResult")]
		public bool MoveFile(string authenticationID, string itemIdOrPath, string newParentIdOrPath, string newFilename)
		{
			// Invoke is called with the message name rather than the C# method name, because that
			// name is how it tells the two MoveFile methods apart.
			object[] results = this.Invoke("MoveFileAndRename", new object[] { authenticationID, itemIdOrPath, newParentIdOrPath, newFilename });
			return (bool)results[0];
		}

		[SoapDocumentMethod(NS + "MagellanOpenItem", RequestNamespace = NS, ResponseNamespace = NS)]
		public OpenFileInformation MagellanOpenItem(string authenticationID, string itemIDorPath, bool startPrep)
		{
			object[] results = this.Invoke("MagellanOpenItem", new object[] { authenticationID, itemIDorPath, startPrep });
			return (OpenFileInformation)results[0];
		}

		[SoapDocumentMethod(NS + "MagellanOpenItem2", RequestNamespace = NS, ResponseNamespace = NS)]
		public OpenFileInformation MagellanOpenItem2(string authenticationID, string itemIDorPath, bool startPrep, string hashOfCachedFile, out int retryAfter)
		{
			// hashOfCachedFile is the fourth input sent. The int retryAfter is read from index 1.
			object[] results = this.Invoke("MagellanOpenItem2", new object[] { authenticationID, itemIDorPath, startPrep, hashOfCachedFile });
			retryAfter = (int)results[1];
			return (OpenFileInformation)results[0];
		}

		[SoapDocumentMethod(NS + "MagellanOpenItem3", RequestNamespace = NS, ResponseNamespace = NS)]
		public OpenFileInformation MagellanOpenItem3(string authenticationID, string itemIDorPath, bool startPrep, string hashOfCachedFile, out int retryAfter, out string prepStorageCenterUrl)
		{
			// This call sends the same four inputs as MagellanOpenItem2. It reads retryAfter at
			// index 1 and prepStorageCenterUrl at index 2, in their declaration order.
			object[] results = this.Invoke("MagellanOpenItem3", new object[] { authenticationID, itemIDorPath, startPrep, hashOfCachedFile });
			retryAfter = (int)results[1];
			prepStorageCenterUrl = (string)results[2];
			return (OpenFileInformation)results[0];
		}

		[SoapDocumentMethod(NS + "MagellanLogDownload", RequestNamespace = NS, ResponseNamespace = NS)]
		public void MagellanLogDownload(string authenticationID, string downloadLogInfo, bool isComplete, long bytesDownloaded, long startTimeUtcTicks, long endTimeUtcTicks, string ipAddress, string serverName, string status, string statusDetail)
		{
			// The three long values are sent as xsd long elements. Nothing is read back, though
			// Invoke still throws on a fault.
			this.Invoke("MagellanLogDownload", new object[] { authenticationID, downloadLogInfo, isComplete, bytesDownloaded, startTimeUtcTicks, endTimeUtcTicks, ipAddress, serverName, status, statusDetail });
		}

		[SoapDocumentMethod(NS + "AppReport", RequestNamespace = NS, ResponseNamespace = NS)]
		public bool AppReport(string authenticationID, string applicationCode, string version)
		{
			object[] results = this.Invoke("AppReport", new object[] { authenticationID, applicationCode, version });
			return (bool)results[0];
		}
	}

	/// <summary>
	/// The fields are public so that XmlSerializer can fill them. Each field is matched by name to
	/// an element in NS, and a field whose element is missing from the response keeps its default
	/// value.
	/// </summary>
	[XmlType(Namespace = WrappedWasabiWS.NS)]
	public class LoginInformation
	{
		public string AuthenticationID;
		/// <summary>
		/// PlanFeatures is read from one element holding a child per feature string.
		/// </summary>
		public string[] PlanFeatures;
		public string UserEmailAddress;
		public string UserNameFirst;
		public string UserNameLast;
		public string StorageCenterUrl;
		public string ApplicationUrl;
	}

	/// <summary>How to show the Storage Center inside Outlook: its address and the name to show it under.</summary>
	[XmlType(Namespace = WrappedWasabiWS.NS)]
	public class OutlookInformation
	{
		public string StorageCenterUrl;
		public string SystemName;
	}

	[XmlType(Namespace = WrappedWasabiWS.NS)]
	public class AccountInfo
	{
		public string AccountID;
		public string CompanyName;
		public string Subdomain;
	}

	/// <summary>
	/// The example prints RelPath, SizeBytes and Hash from these entries. SizeBytes and
	/// UploadedDateUtcTicks are longs, so they are 0 when their elements are absent.
	/// </summary>
	[XmlType(Namespace = WrappedWasabiWS.NS)]
	public class DirectoryEntry
	{
		public string Type;
		public string ID;
		public string ParentID;
		public string RelPath;
		public string FileName;
		public string Name;
		public long SizeBytes;
		public long UploadedDateUtcTicks;
		public string InternalFilePath;
		public string Hash;
	}

	/// <summary>
	/// This class repeats DirectoryEntry's ten fields and adds two, rather than deriving from it.
	/// The two types therefore don't convert into each other, and code handling both has to copy
	/// the fields one by one.
	/// </summary>
	[XmlType(Namespace = WrappedWasabiWS.NS)]
	public class DirectoryEntry2
	{
		public string Type;
		public string ID;
		public string ParentID;
		public string RelPath;
		public string FileName;
		public string Name;
		public long SizeBytes;
		public long UploadedDateUtcTicks;
		public string InternalFilePath;
		public string Hash;
		public int FileCount;
		public long ProgenyEditDateUtcTicks;
	}

	/// <summary>
	/// Item and the entries of Children are DirectoryEntry objects, so they are read with the same
	/// field names as a directory listing. Children stays null when the response has no such
	/// element.
	/// </summary>
	[XmlType(Namespace = WrappedWasabiWS.NS)]
	public class OpenFileInformation
	{
		public bool IsFolder;
		public DirectoryEntry Item;
		public string MagellanToken;
		public string PrepXml;
		public string DownloadLogInfo;
		public DirectoryEntry[] Children;
	}
}
