// Stand-in for the cloud storage server (CloudServer.exe), not the real service: serves the add-in's protocol
// (shared/DESIGN.md) on 127.0.0.1. Accounts come from accounts.txt beside it; each user's tree is <data>/<user ID>/.
//   CloudServer <port> <data folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using CloudConnect.Utility;
using DorbeRel.Properties;

namespace CloudServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string data;
        public readonly string Url;
        private readonly Dictionary<string, string[]> accounts = new Dictionary<string, string[]>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string[]> uploads = new Dictionary<string, string[]>();
        private readonly List<string> paths = new List<string> { "" };

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("Cloud server stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port, string data)
        {
            this.data = Path.GetFullPath(data);
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            foreach (string line in File.ReadAllLines(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "accounts.txt")))
                if (!line.StartsWith("#")) accounts[line.Split(',')[0]] = line.Split(',');
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Handle(listener.GetContext()); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        private void Handle(HttpListenerContext context)
        {
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            string page = context.Request.Url.AbsolutePath.Trim('/');
            byte[] reply = page == "navigate/info" ? Info(context.Request.QueryString["v"], context.Request.QueryString["ffid"], context.Response)
                : page == "file/finishbinaryupload" ? Finish(context.Request.QueryString["uploadid"], body.ToArray())
                : Answer(page, body.ToArray(), context.Response);
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        private byte[] Answer(string page, byte[] body, HttpListenerResponse response)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Encoding.UTF8.GetString(body));
            Func<string, string> field = name => doc.DocumentElement[name]?.InnerText ?? "";
            string root = doc.DocumentElement.Name, user;
            if (page == "member/login")
            {
                if (field("sid") != Resources.SID || field("progkey") != Resources.ProgKey
                    || !accounts.TryGetValue(field("userid"), out string[] account) || account[1] != field("password"))
                    return Reply(root, "<status>201</status>");
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = account[0];
                Directory.CreateDirectory(Root(account[0]));
                return Reply(root, "<status>0</status><token>" + token + "</token><navigateurl>" + Url + "</navigateurl><cookie>session=" + token + "</cookie>" + AccountXml(account[0]));
            }
            if (!tokens.TryGetValue(field("token"), out user))
            {
                response.StatusCode = 403;
                return Reply(root, "<status>999</status>");
            }
            if (page == "member/getinfo") return Reply(root, "<status>0</status>" + AccountXml(user));
            if (page == "file/list")
            {
                string folder = Resolve(user, field("folderid"));
                if (!Directory.Exists(folder)) return Reply(root, "<status>404</status>");
                return Reply(root, "<status>0</status>"
                    + string.Concat(Directory.GetDirectories(folder).OrderBy(p => p).Select(p => Entry("folder", p)))
                    + string.Concat(Directory.GetFiles(folder).OrderBy(p => p).Select(p => Entry("file", p))));
            }
            if (page == "file/download")
            {
                string file = Resolve(user, field("fileid"));
                if (File.Exists(file)) return File.ReadAllBytes(file);
                response.StatusCode = 404;
                return Reply(root, "<status>404</status>");
            }
            if (page == "file/initbinaryupload")
            {
                string folder = Resolve(user, field("parentid"));
                if (!Directory.Exists(folder)) return Reply(root, "<status>404</status>");
                string target = Path.Combine(folder, Path.GetFileName(Encoding.UTF8.GetString(Convert.FromBase64String(field("filename")))));
                long size = long.Parse(field("size"));
                if (size > long.Parse(accounts[user][2]) << 20) return Reply(root, "<status>221</status>");
                if (Used(user) - (File.Exists(target) ? new FileInfo(target).Length : 0) + size > long.Parse(accounts[user][3]) << 20)
                    return Reply(root, "<status>224</status>");
                string uploadID = Guid.NewGuid().ToString("N");
                uploads[uploadID] = new[] { field("token"), target };
                return Reply(root, "<status>0</status><uploadid>" + uploadID + "</uploadid>");
            }
            response.StatusCode = 404;
            return Reply(root, "<status>404</status>");
        }

        private byte[] Finish(string uploadID, byte[] content)
        {
            if (uploadID == null || !uploads.TryGetValue(uploadID, out string[] upload) || !tokens.ContainsKey(upload[0]))
                return Reply("finishbinaryupload", "<status>999</status>");
            uploads.Remove(uploadID);
            File.WriteAllBytes(upload[1], content);
            return Reply("finishbinaryupload", "<status>0</status><fileid>" + Id(upload[1]) + "</fileid>");
        }

        private byte[] Info(string v, string fileID, HttpListenerResponse response)
        {
            string name = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(SimpleEncrypt.StringEncrypt(v, false));
                string user = doc.DocumentElement["userid"].InnerText;
                if (accounts.TryGetValue(user, out string[] account) && account[1] == doc.DocumentElement["hashpwd"].InnerText
                    && File.Exists(Resolve(user, fileID)))
                    name = Path.GetFileName(Resolve(user, fileID));
            }
            catch (Exception) { }
            if (name == null) response.StatusCode = 403;
            return Encoding.UTF8.GetBytes("<html><body><h1>" + SecurityElement.Escape(name ?? "Access denied") + "</h1></body></html>");
        }

        private string Root(string user) { return Path.Combine(data, user); }

        private long Used(string user) { return Directory.GetFiles(Root(user), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length); }

        private string AccountXml(string user)
        {
            string[] account = accounts[user];
            return "<maxfilesize>" + account[2] + "</maxfilesize><quota>" + account[3] + "</quota><used>" + (Used(user) / 1048576.0).ToString("0.##")
                + "</used><expire>" + account[4] + "</expire><publicshare>" + account[5] + "</publicshare>";
        }

        private int Id(string path)
        {
            if (!paths.Contains(path)) paths.Add(path);
            return paths.IndexOf(path);
        }

        private string Resolve(string user, string id)
        {
            if (!int.TryParse(id, out int n) || n < 0 || n >= paths.Count) return null;
            string path = n == 0 ? Root(user) : paths[n];
            return path.StartsWith(Root(user) + Path.DirectorySeparatorChar) || path == Root(user) ? path : null;
        }

        private string Entry(string kind, string path)
        {
            return "<" + kind + "><id>" + Id(path) + "</id><name>" + SecurityElement.Escape(Path.GetFileName(path)) + "</name></" + kind + ">";
        }

        private static byte[] Reply(string root, string content)
        {
            return Encoding.UTF8.GetBytes("<" + root + ">" + content + "</" + root + ">");
        }
    }
}
