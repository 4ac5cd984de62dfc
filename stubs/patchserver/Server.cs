// 게임 패치 서버(정적 파일 서버)의 대역(stand-in): Library 가 임시 폴더에 만든 파일을 http://127.0.0.1:<port>/ 에서 내준다.
// PatchServer --port N [--version-client N]: Ctrl+C(또는 SIGTERM)까지 돈다.
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace PatchServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public string Folder => folder;

        private Server(int port, int versionClient)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();

            folder = Path.Combine(Path.GetTempPath(), "patchserver-" + Guid.NewGuid().ToString("N"));
            Library.Build(folder, versionClient);
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static Server Start(int port, int versionClient = 0)
        {
            return new Server(port, versionClient);
        }

        public void Dispose()
        {
            listener.Close();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Respond(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        private void Respond(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string file = Path.GetFullPath(Path.Combine(folder, path));
            bool isFound = context.Request.HttpMethod == "GET"
                && file.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                && File.Exists(file);

            var response = context.Response;
            response.StatusCode = isFound ? 200 : 404;
            long length = 0;
            if (isFound)
            {
                byte[] body = File.ReadAllBytes(file);
                length = body.Length;
                response.ContentType = file.EndsWith(".zip") ? "application/zip" : "text/plain; charset=utf-8";
                response.ContentLength64 = length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " " + response.StatusCode + " " + length);
        }

        public static int Main(string[] args)
        {
            int port = 0;
            int versionClient = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[++i]);
                        break;
                    case "--version-client":
                        versionClient = int.Parse(args[++i]);
                        break;
                    default:
                        return Usage();
                }
            }
            if (port <= 0)
                return Usage();

            var stop = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = context =>
            {
                context.Cancel = true;
                stop.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
            using (var server = Start(port, versionClient))
            {
                Console.WriteLine("patch server: http://127.0.0.1:" + port + "/ (" + Library.songs.Length + " songs in "
                    + string.Join(", ", Library.bundles) + "; versionClient " + versionClient + ")");
                stop.Wait();
            }
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: PatchServer --port N [--version-client N]");
            return 2;
        }
    }
}
