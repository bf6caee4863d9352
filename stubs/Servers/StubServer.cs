// Stand-in for the servers the parts call: the analytics API, the ad server, tracking and landing
// URLs, images, video files and the store-data server. One plain HTTP listener on 127.0.0.1 that
// keeps every request; the ads it serves are the files in stubs/Servers/ads. Runs point the parts'
// URL settings at BaseUrl.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Stubs
{
    public class StubServer : IDisposable
    {
        public class Request
        {
            public string Method, Path, Body;
        }

        readonly HttpListener listener = new HttpListener();
        public string BaseUrl { get; }
        /// <summary>Every request received, in order.</summary>
        public readonly List<Request> Requests = new List<Request>();
        /// <summary>Answers set by the caller for a path, in place of the usual ones; a 3xx answer's body is its Location.</summary>
        public readonly Dictionary<string, (int status, string body)> Answers = new Dictionary<string, (int, string)>();
        public bool Print = true;

        public StubServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public Request[] Received(string pathPart)
        {
            lock (Requests) return Requests.FindAll(r => r.Path.Contains(pathPart)).ToArray();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
                catch (Exception) { return; }
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string body = new StreamReader(req.InputStream).ReadToEnd();
            string path = req.Url.PathAndQuery;
            lock (Requests) Requests.Add(new Request { Method = req.HttpMethod, Path = path, Body = body });
            if (Print) Console.WriteLine("[server] " + req.HttpMethod + " " + path + (body.Length > 0 ? " " + body : ""));

            HttpListenerResponse res = context.Response;
            int status = 200;
            byte[] answer;
            string route = req.Url.AbsolutePath;
            if (Answers.TryGetValue(route, out var set) && set.status / 100 == 3) { status = set.status; res.AddHeader("Location", set.body); answer = new byte[0]; }
            else if (Answers.TryGetValue(route, out set)) { status = set.status; answer = Text(set.body); }
            else if (route.Contains("/getad/")) answer = Text(Ad(body));
            else if (route.StartsWith("/vast/")) answer = Text(File(route.Substring(6) + ".xml"));
            else if (route.StartsWith("/img/")) answer = BlankPng(route.Substring(5));
            else if (route.StartsWith("/video/")) answer = Text("blank video placeholder");
            else if (route.StartsWith("/getappdata/details/")) answer = Text(File("store.json"));
            else if (route == "/landing" || route == "/market")
            {
                status = 302;
                res.AddHeader("Location", route == "/landing" ? BaseUrl + "landing/page" : "market://details?id=com.example.skies");
                answer = new byte[0];
            }
            else answer = Text("ok");
            res.StatusCode = status;
            res.ContentLength64 = answer.Length;
            res.OutputStream.Write(answer, 0, answer.Length);
            res.Close();
        }

        static byte[] Text(string s) { return Encoding.UTF8.GetBytes(s); }

        string File(string name)
        {
            using (Stream s = typeof(StubServer).Assembly.GetManifestResourceStream(name))
                return new StreamReader(s).ReadToEnd().Replace("{BASE}", BaseUrl).Replace("{HOST}", new Uri(BaseUrl).Authority);
        }

        /// <summary>A still or native ad for NS and CN, a VAST wrapper for NV and IV.</summary>
        string Ad(string requestJson)
        {
            string adType = JsonDocument.Parse(requestJson).RootElement.GetProperty("adRequest").GetProperty("adType").GetString();
            return adType == "NV" || adType == "IV" ? File("wrapper.xml") : File("still.json");
        }

        /// <summary>A blank PNG placeholder whose size is named by the path, such as "600x500.png".</summary>
        static byte[] BlankPng(string name)
        {
            string[] size = name.Split('.')[0].Split('x');
            int width = int.Parse(size[0]), height = int.Parse(size[1]);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;
            Chunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[(width + 1) * height]);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = new byte[4 + data.Length], len = new byte[4], crc = new byte[4];
            Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);
            uint c = 0xFFFFFFFF;
            foreach (byte x in typed)
            {
                c ^= x;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            BigEndian(len, 0, data.Length);
            BigEndian(crc, 0, (int)~c);
            png.Write(len); png.Write(typed); png.Write(crc);
        }

        public void Dispose() { listener.Close(); }
    }
}
