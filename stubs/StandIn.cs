// Stand-in of the MeldaRix service, for the tests and the example only: not the real service. It
// serves the SOAP web service (/wasabi/wasabi.asmx) and the Storage Center pages (/storage/) on
// 127.0.0.1, reads its apps, accounts and users from stand-in-data.txt, keeps its state in memory
// and the uploaded files' bytes in a folder of its own. Mail is not sent: it is recorded and printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using MeldaRix.Services.WasabiWS;

namespace MeldaRix.StandIn
{
    public class StandIn
    {
        static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = WrappedWasabiWS.NS;

        /// <summary>The stand-in's own address, ending in /.</summary>
        public readonly string Url;
        public readonly string StorageUrl;
        /// <summary>Mail, reports and download logs, in the order they came.</summary>
        public readonly List<string> Records = new List<string>();
        readonly HttpListener listener = new HttpListener();
        readonly string storage;
        readonly Dictionary<string, string> apps = new Dictionary<string, string>();
        readonly List<User> users = new List<User>();
        readonly Dictionary<string, Item> items = new Dictionary<string, Item>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Item> tokens = new Dictionary<string, Item>();
        readonly Dictionary<string, Grant> grants = new Dictionary<string, Grant>();
        readonly Dictionary<string, Share> shares = new Dictionary<string, Share>();
        readonly HashSet<string> tickets = new HashSet<string>();
        readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();

        class Account { public string ID, Company, Subdomain; public string[] Features; public Item Root; }
        class User { public Account Account; public string ID, Username, Password, Email, First, Last; public bool Employee; public string[] IPs; public int Permissions; }
        class Session { public string ID; public User User; public Share LastShare; }
        class Item { public string ID, Name, File = "", Hash = ""; public Item Parent; public Account Account; public User Creator; public bool IsFolder; public long Size, Ticks = DateTime.UtcNow.Ticks; }
        class Grant { public Item Folder; public DateTime? Expires; }
        class Share { public string ID; public User Creator; public List<Item> Items = new List<Item>(); }
        class Upload
        {
            public string Name, Hash;
            public long Size;
            public SortedDictionary<int, byte[]> Chunks = new SortedDictionary<int, byte[]>();
            public byte[] Joined() { return Chunks.Values.SelectMany(c => c).ToArray(); }
        }
        class Fault : Exception { public string Code; public Fault(string code, string message) : base(message) { Code = code; } }

        public static void Main(string[] args)
        {
            StandIn service = new StandIn(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Stand-in of the MeldaRix service at " + service.Url + "; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts serving at once, on the given port, or on a free one when it is 0.</summary>
        public StandIn(int port = 0, string dataFile = null)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            StorageUrl = Url + "storage/";
            storage = Path.Combine(Path.GetTempPath(), "meldarix-stand-in-" + port);
            if (Directory.Exists(storage))
                Directory.Delete(storage, true);
            Directory.CreateDirectory(storage);
            Load(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stand-in-data.txt"));
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Load(string dataFile)
        {
            Dictionary<string, Account> accounts = new Dictionary<string, Account>();
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] f = line.Split('|');
                if (f[0] == "app")
                    apps[f[1]] = f[2];
                else if (f[0] == "account")
                {
                    Account a = new Account { ID = f[1], Company = f[2], Subdomain = f[3], Features = f[4].Split(';') };
                    a.Root = new Item { ID = NewID(), Name = "", IsFolder = true, Account = a };
                    items[a.Root.ID] = a.Root;
                    accounts[a.ID] = a;
                }
                else if (f[0] == "user")
                    users.Add(new User { Account = accounts[f[1]], ID = f[2], Username = f[3], Password = f[4], Email = f[5],
                        First = f[6], Last = f[7], Employee = f[8] == "yes", IPs = f[9].Split(','), Permissions = int.Parse(f[10]) });
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    MemoryStream body = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(body);
                    string path = ctx.Request.Url.AbsolutePath;
                    byte[] answer;
                    if (path == "/wasabi/wasabi.asmx")
                    {
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                        answer = Encoding.UTF8.GetBytes(Soap(XDocument.Parse(Encoding.UTF8.GetString(body.ToArray())), ctx.Response));
                    }
                    else if (path == "/storage/download.aspx" && tokens.ContainsKey(ctx.Request.QueryString["token"] ?? ""))
                        answer = File.ReadAllBytes(tokens[ctx.Request.QueryString["token"]].File);
                    else if (path.StartsWith("/storage/upload-"))
                        answer = Encoding.UTF8.GetBytes(Page(path.Substring(9), ctx.Request.QueryString, body.ToArray()));
                    else
                    {
                        ctx.Response.StatusCode = 404;
                        answer = Encoding.UTF8.GetBytes("ERROR - not found");
                    }
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                ctx.Response.Close();
            }
        }

        string Soap(XDocument request, HttpListenerResponse response)
        {
            XElement call = request.Root.Element(Env + "Body").Elements().First();
            string op = call.Name.LocalName;
            XElement content;
            try
            {
                List<KeyValuePair<string, object>> outs = new List<KeyValuePair<string, object>>();
                object result = Operate(op, call, outs);
                content = new XElement(Ns + (op + "Response"));
                if (result != null)
                    content.Add(Value(op + "Result", result));
                foreach (KeyValuePair<string, object> o in outs)
                    content.Add(Value(o.Key, o.Value));
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                content = new XElement(Env + "Fault", new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", "***" + ((e as Fault)?.Code ?? "SERVER") + "***" + e.Message + "***"));
            }
            return new XDocument(new XElement(Env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Env),
                new XElement(Env + "Body", content))).ToString();
        }

        static XElement Value(string name, object value)
        {
            XDocument doc = new XDocument();
            using (System.Xml.XmlWriter writer = doc.CreateWriter())
                new XmlSerializer(value.GetType(), new XmlRootAttribute(name) { Namespace = WrappedWasabiWS.NS }).Serialize(writer, value);
            return doc.Root;
        }

        /// <summary>Carries out one operation; a null answer means that it has no result.</summary>
        object Operate(string op, XElement call, List<KeyValuePair<string, object>> outs)
        {
            Func<string, string> S = name => (string)call.Element(Ns + name);
            Func<string, bool> B = name => (bool)call.Element(Ns + name);
            Action<string, object> Out = (name, value) => outs.Add(new KeyValuePair<string, object>(name, value));
            switch (op)
            {
                case "Authenticate":
                case "Authenticate2":
                {
                    CheckApp(S("applicationCode"), S("applicationAuthString"));
                    User u = users.FirstOrDefault(x => x.Username == S("username"));
                    if (u == null)
                        throw new Fault("NOUSER", "No user named " + S("username"));
                    if (u.Password != S("password"))
                        throw new Fault("BADCREDS", "Wrong password");
                    if (op == "Authenticate2")
                    {
                        if (!u.IPs.Contains(S("usersIPAddress")))
                            throw new Fault("IPCHECKFAIL", "Sign-in from " + S("usersIPAddress") + " is not allowed");
                        Out("loggedInUserID", u.ID);
                        Out("loggedInAccountID", u.Account.ID);
                    }
                    return new LoginInformation { AuthenticationID = NewSession(u), PlanFeatures = u.Account.Features,
                        UserEmailAddress = u.Email, UserNameFirst = u.First, UserNameLast = u.Last,
                        StorageCenterUrl = StorageUrl, ApplicationUrl = Url };
                }
                case "GetAccountsByEmail":
                    CheckApp(S("applicationCode"), S("applicationAuthString"));
                    return users.Where(u => string.Equals(u.Email, S("email"), StringComparison.OrdinalIgnoreCase) && (u.Employee || !B("employeesOnly")))
                        .Select(u => new AccountInfo { AccountID = u.Account.ID, CompanyName = u.Account.Company, Subdomain = u.Account.Subdomain }).ToArray();
                case "GetStorageCenterUrlAndAuthID":
                    Out("authID", NewSession(null));
                    return StorageUrl;
                case "GetUploadEncParamsAnon":
                {
                    string parameters = NewGrant(Find(null, S("parentIDorPath"), true), null);
                    Out("authID", NewSession(null));
                    return parameters;
                }
                case "ReportError":
                    Record(call);
                    return null;
                case "DeleteShareIDRecord":
                    return shares.Remove(S("shareID") ?? "");
            }

            // Every other operation needs a session that a sign-in issued.
            Session session;
            if (!sessions.TryGetValue(S("authenticationID") ?? "", out session) || session.User == null)
                throw new Fault("NOAUTH", "Not signed in");
            User user = session.User;
            Account account = user.Account;
            switch (op)
            {
                case "GetOutlookInformation":
                    return new OutlookInformation { StorageCenterUrl = StorageUrl,
                        SystemName = account.Features.Where(f => f.StartsWith("SystemName=")).Select(f => f.Substring(11)).FirstOrDefault() ?? "MeldaRix" };
                case "CreateFolderIfNecessary":
                {
                    Item parent = Find(account, S("parentIdOrPath"), true);
                    Item folder = Child(parent, S("newFolderName"));
                    if (folder != null && !folder.IsFolder)
                        throw new Fault("EXISTS", "A file named " + S("newFolderName") + " is there already");
                    return (folder ?? Add(parent, S("newFolderName"), true, user)).ID;
                }
                case "DeleteFolder":
                {
                    Item folder = Find(account, S("sfIDorPath"), true);
                    if (folder.Parent == null)
                        throw new Fault("ROOT", "The root folder can't be deleted");
                    if (B("failIfFolderNotEmpty") && Children(folder).Any())
                        throw new Fault("NOTEMPTY", "The folder is not empty");
                    Remove(folder);
                    return true;
                }
                case "DeleteFile":
                    Remove(Find(account, S("itemIDOrPath"), false));
                    return true;
                case "RenameFile":
                {
                    Item file = Find(account, S("itemIdOrPath"), false);
                    Place(file, file.Parent, S("newFilename"));
                    return true;
                }
                case "CopySameFolder":
                {
                    Item file = Find(account, S("itemIdOrPath"), false);
                    CheckFree(file.Parent, S("newFilename"), null);
                    Item copy = Add(file.Parent, S("newFilename"), false, user);
                    File.Copy(file.File, copy.File);
                    copy.Size = file.Size;
                    copy.Hash = file.Hash;
                    return copy.ID;
                }
                case "MoveFile":
                case "MoveFileAndRename":
                {
                    Item item = Find(account, S("itemIdOrPath"), null);
                    Place(item, Find(account, S("newParentIdOrPath"), true), S("newFilename") ?? item.Name);
                    return true;
                }
                case "GetDirectory":
                case "GetDirectoryEx":
                case "GetDirectory2":
                {
                    Item folder = Find(account, S("parentIdOrPath"), true);
                    IEnumerable<Item> list = (B("recursive") ? Below(folder) : Children(folder)).Where(i => i.IsFolder || !B("foldersOnly"));
                    if (op == "GetDirectory2")
                        return list.Select(Entry2).ToArray();
                    return list.Select(Entry).ToArray();
                }
                case "GetItemInfo":
                    return Entry(Find(account, S("IDorPath"), null));
                case "GetItemInfo2":
                    return Entry2(Find(account, S("IDorPath"), null));
                case "GetItemInfoByID":
                    return Entry(Find(account, ID(S("ID")), null));
                case "GetItemInfoByID2":
                    return Entry2(Find(account, ID(S("ID")), null));
                case "GetItemInfoByPath":
                    return Entry(Find(account, (S("path") ?? "").StartsWith("/") ? S("path") : null, null));
                case "GetUploadEncParamsAndSCUrl":
                case "GetUploadEncParamsWithExpirationAndSCUrl":
                {
                    XElement expiration = call.Element(Ns + "expirationDate");
                    Out("url", StorageUrl);
                    return NewGrant(Find(account, S("parentIDorPath"), true), expiration == null ? (DateTime?)null : (DateTime)expiration);
                }
                case "GetDownloadUrlSingleFile":
                    return StorageUrl + "download.aspx?token=" + NewToken(Find(account, S("sfIDorPath"), false));
                case "GetDownloadTokensMultipleFiles":
                    return call.Element(Ns + "itemIds").Elements().Select(e => NewToken(Find(account, e.Value, false))).ToArray();
                case "MagellanOpenItem":
                case "MagellanOpenItem2":
                case "MagellanOpenItem3":
                {
                    Item item = Find(account, S("itemIDorPath"), null);
                    OpenFileInformation open = new OpenFileInformation { IsFolder = item.IsFolder, Item = Entry(item) };
                    if (item.IsFolder)
                        open.Children = Children(item).Select(Entry).ToArray();
                    else
                    {
                        open.DownloadLogInfo = NewID();
                        tickets.Add(open.DownloadLogInfo);
                        // A cached copy with the file's own hash is current: nothing to prepare.
                        if (B("startPrep") && S("hashOfCachedFile") != item.Hash)
                        {
                            open.MagellanToken = NewToken(item);
                            open.PrepXml = new XElement("prep", new XAttribute("id", item.ID), new XAttribute("size", item.Size),
                                new XAttribute("hash", item.Hash)).ToString();
                        }
                    }
                    if (op != "MagellanOpenItem")
                        Out("retryAfter", user.Permissions);
                    if (op == "MagellanOpenItem3")
                        Out("prepStorageCenterUrl", StorageUrl);
                    return open;
                }
                case "MagellanLogDownload":
                    if (!tickets.Contains(S("downloadLogInfo") ?? ""))
                        throw new Fault("BADTICKET", "No open issued the download log ticket " + S("downloadLogInfo"));
                    Record(call);
                    return null;
                case "UpdateHashes":
                {
                    int changed = 0;
                    foreach (Item file in items.Values.Where(i => i.Account == account && !i.IsFolder))
                    {
                        string hash = Md5(File.ReadAllBytes(file.File));
                        if (hash != file.Hash)
                        {
                            file.Hash = hash;
                            changed++;
                        }
                    }
                    return changed;
                }
                case "CreateNewShareID":
                {
                    if (!new[] { "d", "u", "s", "f" }.Contains(S("type")))
                        throw new Fault("BADTYPE", "Unknown share type " + S("type"));
                    Find(account, S("parentID"), null);
                    session.LastShare = new Share { ID = NewID(), Creator = user };
                    shares[session.LastShare.ID] = session.LastShare;
                    return session.LastShare.ID;
                }
                case "AddItemsToShareID_2":
                {
                    Share share;
                    if (!shares.TryGetValue(S("shareID") ?? "", out share))
                        return false;
                    Item item;
                    foreach (string id in (S("itemIDsCommaSeparated") ?? "").Split(','))
                        if (items.TryGetValue(id, out item) && item.Creator == user)
                            share.Items.Add(item);
                    return true;
                }
                case "CreateAliasForEmail":
                    if (!shares.ContainsKey(S("shareID") ?? ""))
                        throw new Fault("NOSHARE", "No share " + S("shareID"));
                    return Url + "share.aspx?id=" + S("shareID") + "&alias=" + Uri.EscapeDataString(S("email"));
                case "CreateAndNotify":
                    if (session.LastShare == null)
                        throw new Fault("NOSHARE", "This session has made no share");
                    foreach (XElement email in call.Element(Ns + "emails").Elements())
                        Record("Mail to " + email.Value + " from " + S("firstName") + " " + S("lastName") + " <" + S("fromEmail") + "> (" +
                            S("systemName") + "): share " + Url + "share.aspx?id=" + session.LastShare.ID);
                    return null;
                case "AppReport":
                    Record(call);
                    return apps.ContainsKey(S("applicationCode") ?? "");
            }
            throw new Fault("NOOP", "No operation " + op);
        }

        /// <summary>A Storage Center upload page: answers an upload ID, "true" or a file ID, or text that starts with ERROR.</summary>
        string Page(string page, System.Collections.Specialized.NameValueCollection query, byte[] body)
        {
            try
            {
                Session session;
                if (!sessions.TryGetValue(query["authid"] ?? "", out session))
                    throw new Fault("NOAUTH", "Unknown session");
                if (page == "upload-singlechunk.aspx")
                    return Store(session, query, query["filename"], body, long.Parse(query["filesize"]), query["filehash"]);
                if (page == "upload-resumable-1.aspx" || page == "upload-streaming-1.aspx")
                {
                    string id = NewID();
                    uploads[id] = new Upload { Name = query["filename"], Size = long.Parse(query["filesize"]), Hash = query["filehash"] };
                    return id;
                }
                Upload upload;
                if (!uploads.TryGetValue(query["uploadid"] ?? "", out upload))
                    throw new Fault("NOUPLOAD", "Unknown upload ID");
                if (page == "upload-resumable-3.aspx")
                    return Store(session, query, upload.Name, upload.Joined(), upload.Size, upload.Hash);
                if (Md5(body) != query["hash"])
                    throw new Fault("BADHASH", "The chunk does not match its hash");
                if (page == "upload-resumable-2.aspx")
                    upload.Chunks[int.Parse(query["index"])] = body;
                else if (page == "upload-streaming-2.aspx")
                {
                    upload.Chunks[upload.Chunks.Count] = body;
                    if (query["finish"] == "true")
                        return Store(session, query, upload.Name, upload.Joined(),
                            long.Parse(query["filesize"]), query["filehash"]);
                }
                else
                    throw new Fault("NOPAGE", "No page " + page);
                return "true";
            }
            catch (Exception e)
            {
                return "ERROR - " + ((e as Fault)?.Code ?? "BADREQUEST") + ": " + e.Message;
            }
        }

        string Store(Session session, System.Collections.Specialized.NameValueCollection query, string name, byte[] data, long size, string hash)
        {
            if (data.Length != size || Md5(data) != hash)
                throw new Fault("BADDATA", "The data does not match its size and hash");
            Item parent = Find(session.User == null ? null : session.User.Account, query["pid"], true);
            Grant grant = null;
            if (!string.IsNullOrEmpty(query["encparams"]) || session.User == null)
            {
                if (!grants.TryGetValue(query["encparams"] ?? "", out grant) || grant.Folder != parent)
                    throw new Fault("BADENCPARAMS", "No encryption parameters for this folder");
                if (grant.Expires != null && grant.Expires.Value.ToUniversalTime() < DateTime.UtcNow)
                    throw new Fault("EXPIRED", "The encryption parameters have expired");
            }
            Item file = Child(parent, name);
            if (file != null && (file.IsFolder || query["overwrite"] != "true"))
                throw new Fault("EXISTS", name + " is there already");
            file = file ?? Add(parent, name, false, session.User);
            File.WriteAllBytes(file.File, data);
            file.Size = data.Length;
            file.Hash = hash;
            file.Ticks = DateTime.UtcNow.Ticks;
            return file.ID;
        }

        /// <summary>
        /// An item by ID, or by path when it starts with / (no account: by ID alone, in any account).
        /// folder true wants a folder, false a file, null either.
        /// </summary>
        Item Find(Account account, string idOrPath, bool? folder)
        {
            Item item = null;
            if (idOrPath != null && idOrPath.StartsWith("/"))
            {
                item = account == null ? null : account.Root;
                foreach (string name in idOrPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    item = item == null ? null : Child(item, name);
            }
            else if (idOrPath != null && items.TryGetValue(idOrPath, out item) && account != null && item.Account != account)
                item = null;
            if (item == null)
                throw new Fault("NOTFOUND", "No item " + idOrPath);
            if (folder != null && item.IsFolder != folder)
                throw new Fault(folder.Value ? "NOTFOLDER" : "NOTFILE", idOrPath + (folder.Value ? " is not a folder" : " is not a file"));
            return item;
        }

        static string ID(string id)
        {
            return id != null && id.StartsWith("/") ? null : id;
        }

        IEnumerable<Item> Children(Item folder)
        {
            return items.Values.Where(i => i.Parent == folder).OrderBy(i => i.Name, StringComparer.Ordinal);
        }

        IEnumerable<Item> Below(Item folder)
        {
            return Children(folder).SelectMany(c => new[] { c }.Concat(Below(c)));
        }

        Item Child(Item folder, string name)
        {
            return Children(folder).FirstOrDefault(i => i.Name == name);
        }

        void CheckFree(Item folder, string name, Item self)
        {
            Item other = Child(folder, name);
            if (other != null && other != self)
                throw new Fault("EXISTS", name + " is there already");
        }

        Item Add(Item parent, string name, bool folder, User creator)
        {
            Item item = new Item { ID = NewID(), Name = name, Parent = parent, Account = parent.Account, IsFolder = folder, Creator = creator };
            if (!folder)
                item.File = Path.Combine(storage, item.ID);
            items[item.ID] = item;
            return item;
        }

        /// <summary>Moves and renames an item; never into itself or below it, nor onto a taken name.</summary>
        void Place(Item item, Item parent, string name)
        {
            for (Item p = parent; p != null; p = p.Parent)
                if (p == item)
                    throw new Fault("BADMOVE", "An item can't move into itself");
            CheckFree(parent, name, item);
            item.Parent = parent;
            item.Name = name;
        }

        void Remove(Item item)
        {
            foreach (Item gone in Below(item).Concat(new[] { item }).ToList())
            {
                items.Remove(gone.ID);
                if (!gone.IsFolder)
                    File.Delete(gone.File);
            }
        }

        string PathOf(Item item)
        {
            if (item.Parent == null)
                return "/";
            return (item.Parent.Parent == null ? "" : PathOf(item.Parent)) + "/" + item.Name;
        }

        DirectoryEntry Entry(Item item)
        {
            return new DirectoryEntry { Type = item.IsFolder ? "folder" : "file", ID = item.ID, ParentID = item.Parent == null ? "" : item.Parent.ID,
                RelPath = PathOf(item), FileName = item.Name, Name = item.Name, SizeBytes = item.Size, UploadedDateUtcTicks = item.Ticks,
                InternalFilePath = item.File, Hash = item.Hash };
        }

        DirectoryEntry2 Entry2(Item item)
        {
            DirectoryEntry entry = Entry(item);
            DirectoryEntry2 entry2 = new DirectoryEntry2();
            foreach (System.Reflection.FieldInfo field in typeof(DirectoryEntry).GetFields())
                typeof(DirectoryEntry2).GetField(field.Name).SetValue(entry2, field.GetValue(entry));
            List<Item> below = Below(item).ToList();
            entry2.FileCount = below.Count(i => !i.IsFolder);
            entry2.ProgenyEditDateUtcTicks = below.Select(i => i.Ticks).Concat(new[] { item.Ticks }).Max();
            return entry2;
        }

        void CheckApp(string code, string auth)
        {
            string known;
            if (code == null || !apps.TryGetValue(code, out known) || known != auth)
                throw new Fault("BADAPP", "Unknown application " + code);
        }

        string NewSession(User user)
        {
            Session session = new Session { ID = NewID(), User = user };
            sessions[session.ID] = session;
            return session.ID;
        }

        string NewToken(Item file)
        {
            string token = NewID().Replace("-", "");
            tokens[token] = file;
            return token;
        }

        string NewGrant(Item folder, DateTime? expires)
        {
            string parameters = NewID().Replace("-", "");
            grants[parameters] = new Grant { Folder = folder, Expires = expires };
            return parameters;
        }

        void Record(XElement call)
        {
            Record(call.Name.LocalName + ": " + string.Join(", ", call.Elements().Select(e => e.Name.LocalName + "=" + e.Value)));
        }

        void Record(string record)
        {
            lock (Records)
                Records.Add(record);
            Console.WriteLine(record);
        }

        static string NewID()
        {
            return Guid.NewGuid().ToString();
        }

        static string Md5(byte[] data)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }
    }
}
