/*
 * Starts a local HTTP server process for the fixture's lifetime and lets tests place files under
 * its web root and turn paths into URLs. One instance is shared by every test in the class, and
 * each test empties the root first. Disposal stops the process and deletes the whole temporary
 * tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Updater
{
    // The update CDN for the updater tests: nginx (stubs/cdn/nginx.conf) on a free loopback port over Tmp/www.
    public sealed class Cdn : IDisposable
    {
        public readonly string Tmp = Path.Combine(Path.GetTempPath(), "war-cdn-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        readonly Process nginx;

        public Cdn()
        {
            // Binding to port 0 lets the OS pick a free port, which is then released so nginx can
            // take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.CreateDirectory(Www);
            string conf = Path.Combine(Tmp, "nginx.conf");
            // Fills in the template's @PORT@, @ROOT@ and @TMP@ placeholders.
            File.WriteAllText(conf, File.ReadAllText(Path.Combine(TestHost.RepoRoot, "stubs", "cdn", "nginx.conf"))
                .Replace("@PORT@", Port.ToString()).Replace("@ROOT@", Www).Replace("@TMP@", Tmp));
            nginx = Process.Start(new ProcessStartInfo("nginx", $"-p {Tmp} -e {Tmp}/error.log -c {conf}") { UseShellExecute = false });
            // Polls the port every 50 ms, up to 100 times, and returns as soon as a connection
            // succeeds.
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
                try { using (new TcpClient("127.0.0.1", Port)) return; } catch (SocketException) { }
            throw new InvalidOperationException("nginx did not start");
        }

        public string Www => Path.Combine(Tmp, "www");

        public string Url(string path) => $"http://127.0.0.1:{Port}/{path}";

        // Serves data (text in JSON form with ' for ", or bytes) at path.
        public void Put(string path, object data)
        {
            string file = Path.Combine(Www, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Any data that is not a byte array is cast to string, so other types throw.
            if (data is byte[] bytes) File.WriteAllBytes(file, bytes);
            else File.WriteAllText(file, ((string)data).Replace('\'', '"'));
        }

        public void Clear()
        {
            Directory.Delete(Www, true);
            Directory.CreateDirectory(Www);
        }

        public void Dispose()
        {
            nginx.Kill();
            nginx.WaitForExit();
            // This also removes the per-test streaming assets folders that the tests create under
            // Tmp.
            Directory.Delete(Tmp, true);
        }
    }
}
