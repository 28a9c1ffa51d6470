using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The agent keeps its state in process-wide singletons (configuration, logger, queues): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FenbeRex.Tests
{
    /// <summary>A local HTTP listener on 127.0.0.1 for the tests; records each request line and body.</summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Func<HttpListenerContext, string> m_Answer;
        public readonly List<string> Requests = new List<string>();
        public readonly List<byte[]> Bodies = new List<byte[]>();
        public string Url { get; }

        public LocalHttpServer(Func<HttpListenerContext, string> a_Answer)
        {
            m_Answer = a_Answer;
            // Binding port 0 lets the OS pick a free port. The probe is stopped so that
            // HttpListener can take that port.
            TcpListener oProbe = new TcpListener(IPAddress.Loopback, 0);
            oProbe.Start();
            int iPort = ((IPEndPoint)oProbe.LocalEndpoint).Port;
            oProbe.Stop();
            Url = "http://127.0.0.1:" + iPort + "/";
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                // Exceptions thrown by the answer callback, including failed asserts inside it,
                // are swallowed here. The loop goes on and ends once IsListening turns false after
                // Stop.
                try
                {
                    HttpListenerContext oContext = m_Listener.GetContext();
                    MemoryStream oBody = new MemoryStream();
                    // The whole body is read before the answer callback runs, so the recorded body
                    // does not depend on what the callback reads.
                    oContext.Request.InputStream.CopyTo(oBody);
                    lock (Requests)
                    {
                        Requests.Add(oContext.Request.HttpMethod + " " + oContext.Request.RawUrl);
                        Bodies.Add(oBody.ToArray());
                    }
                    // A null answer means the callback wrote the response itself.
                    string szAnswer = m_Answer(oContext);
                    if (szAnswer != null)
                    {
                        byte[] aBytes = Encoding.UTF8.GetBytes(szAnswer);
                        oContext.Response.OutputStream.Write(aBytes, 0, aBytes.Length);
                    }
                    oContext.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            try { m_Listener.Stop(); } catch (Exception) { }
        }
    }

    public static class ZlibBody
    {
        /// <summary>A zlib body (2-byte header, deflate data, Adler-32) as UTF-8 text.</summary>
        public static string Text(byte[] a_aBody)
        {
            // Skips the 2-byte zlib header, because DeflateStream reads raw deflate data; the
            // Adler-32 trailer is never checked. Needs at least 2 bytes.
            using (System.IO.Compression.DeflateStream oInflate = new System.IO.Compression.DeflateStream(
                new MemoryStream(a_aBody, 2, a_aBody.Length - 2), System.IO.Compression.CompressionMode.Decompress))
            {
                return new StreamReader(oInflate, Encoding.UTF8).ReadToEnd();
            }
        }
    }

    public static class TestFolder
    {
        public static string Create()
        {
            // Each call creates a new, unique folder under the temp path; nothing deletes it.
            string szDir = Path.Combine(Path.GetTempPath(), "fenberex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(szDir);
            return szDir;
        }
    }
}
