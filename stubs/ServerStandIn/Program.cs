// Stand-in for the management server (which commands the agents and is not rebuilt here).
// A plain HTTP server for local runs: it hands out requests an operator queued as files, serves
// downloads, refuses the licence check, gives out asset ids and logs every request it gets.
// Usage: mono ServerStandIn.exe <port> <folder>
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

class Program
{
    static string s_szFolder;
    static StreamWriter s_Log;
    static readonly object s_Lock = new object();

    static int Main(string[] args)
    {
        int iPort;
        if (args.Length != 2 || !int.TryParse(args[0], out iPort))
        {
            Console.Error.WriteLine("Usage: mono ServerStandIn.exe <port> <folder>");
            return 1;
        }
        s_szFolder = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(Path.Combine(s_szFolder, "queue", "done"));
        Directory.CreateDirectory(Path.Combine(s_szFolder, "download"));
        s_Log = new StreamWriter(Path.Combine(s_szFolder, "server.log"), true, new UTF8Encoding(false));

        HttpListener oListener = new HttpListener();
        oListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", iPort));
        oListener.Start();
        Console.WriteLine("Server stand-in on http://127.0.0.1:{0}/ folder {1} (Enter stops)", iPort, s_szFolder);
        oListener.BeginGetContext(OnRequest, oListener);
        if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); // no console: run until killed
        oListener.Stop();
        lock (s_Lock) s_Log.Dispose();
        return 0;
    }

    static void OnRequest(IAsyncResult a_Result)
    {
        HttpListener oListener = (HttpListener)a_Result.AsyncState;
        HttpListenerContext oContext;
        try { oContext = oListener.EndGetContext(a_Result); }
        catch (Exception) { return; } // listener stopped
        oListener.BeginGetContext(OnRequest, oListener);
        try { Handle(oContext); }
        catch (Exception e) { Console.WriteLine("Error: " + e.Message); }
        finally { oContext.Response.Close(); }
    }

    static void Handle(HttpListenerContext a_Context)
    {
        HttpListenerRequest oRequest = a_Context.Request;
        string szPath = oRequest.Url.AbsolutePath;
        string[] aSegments = szPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        string szLast = aSegments.Length > 0 ? Uri.UnescapeDataString(aSegments[aSegments.Length - 1]) : "";
        if (szLast.StartsWith("rds")) szLast = szLast.Substring(3); // through an RDS: {rds}/rds{servlet}
        bool bDeflate = oRequest.QueryString["deflate"] == "1";

        byte[] aBody;
        using (MemoryStream oBody = new MemoryStream())
        {
            oRequest.InputStream.CopyTo(oBody);
            aBody = oBody.ToArray();
        }
        string szBody = BodyText(aBody, bDeflate);

        int iStatus = 200;
        byte[] aAnswer = new byte[0];
        string szNote = "";
        // A file from the download folder: /download/<file>, or an embedded service's install zip
        // (getEmbeddedServicesInstallation) as download/<type>_<version>_<os>.zip.
        string szDownload = null;
        if (oRequest.HttpMethod == "GET" && aSegments.Length >= 2 && aSegments[aSegments.Length - 2] == "download") szDownload = szLast;
        else if (oRequest.HttpMethod == "GET" && szLast == "getEmbeddedServicesInstallation")
            szDownload = string.Format("{0}_{1}_{2}.zip", oRequest.QueryString["embeddedServiceType"],
                                       oRequest.QueryString["embeddedServiceVersion"], oRequest.QueryString["embeddedServiceOs"]);
        if (szDownload != null)
        {
            string szFile = Path.Combine(s_szFolder, "download", Path.GetFileName(szDownload));
            if (File.Exists(szFile)) { aAnswer = File.ReadAllBytes(szFile); szNote = "served " + szFile; }
            else { iStatus = 404; szNote = "missing " + szFile; }
        }
        else if (oRequest.HttpMethod == "GET" && szLast == "getmsg")
        {
            string szQueue = Path.Combine(s_szFolder, "queue");
            string szNext = Directory.GetFiles(szQueue).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (szNext != null)
            {
                aAnswer = File.ReadAllBytes(szNext);
                string szDone = Path.Combine(szQueue, "done", Path.GetFileName(szNext));
                if (File.Exists(szDone)) File.Delete(szDone);
                File.Move(szNext, szDone);
                szNote = "queued request " + Path.GetFileName(szNext);
            }
            else szNote = "no queued request";
        }
        else if (szLast == "getGenerateAssetId")
        {
            aAnswer = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N"));
            szNote = "asset id " + Encoding.UTF8.GetString(aAnswer);
        }
        else if (szLast == "deploylogin")
        {
            aAnswer = Encoding.UTF8.GetBytes("REFUSED");
            szNote = "licence check refused";
        }

        a_Context.Response.StatusCode = iStatus;
        a_Context.Response.ContentLength64 = aAnswer.Length;
        a_Context.Response.OutputStream.Write(aAnswer, 0, aAnswer.Length);

        string szTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        lock (s_Lock)
        {
            s_Log.WriteLine("=== {0} {1} {2} query={3} -> {4} {5}", szTime, oRequest.HttpMethod, szPath,
                            oRequest.Url.Query, iStatus, szNote);
            s_Log.WriteLine(szBody);
            s_Log.Flush();
        }
        Console.WriteLine("{0} {1} {2}{3} -> {4} {5} ({6} body bytes)", szTime, oRequest.HttpMethod, szPath,
                          oRequest.Url.Query, iStatus, szNote, aBody.Length);
    }

    // The body as text: zlib streams (deflate=1) are inflated; bodies that are not UTF-8 give their length.
    static string BodyText(byte[] a_aBody, bool a_bDeflate)
    {
        if (a_aBody.Length == 0) return "(no body)";
        byte[] aText = a_aBody;
        if (a_bDeflate)
        {
            try
            {
                using (DeflateStream oInflate = new DeflateStream(new MemoryStream(a_aBody, 2, a_aBody.Length - 2), CompressionMode.Decompress))
                using (MemoryStream oOut = new MemoryStream())
                {
                    oInflate.CopyTo(oOut);
                    aText = oOut.ToArray();
                }
            }
            catch (Exception e) { return string.Format("(deflate=1 but not a zlib stream: {0}; {1} bytes)", e.Message, a_aBody.Length); }
            if (aText.Length == 0) return string.Format("(deflate=1, {0} bytes inflated to nothing)", a_aBody.Length);
        }
        try { return new UTF8Encoding(false, true).GetString(aText); }
        catch (ArgumentException) { return string.Format("(binary body, {0} bytes)", aText.Length); }
    }
}
