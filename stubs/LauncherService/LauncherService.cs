// Stands in for the launcher's web service on 127.0.0.1: answers GetLatestDesktopVersion as the PHP service
// writes JSON, and serves the downloads: for the Mac a password-protected zip of a placeholder bundle,
// built with SharpZipLib when asked, and for the PC a placeholder installer.
// Arguments: PORT LATEST_VERSION [LOWEST_ACCEPTED_LAUNCHER_VERSION LAUNCHER_UPDATE_URL]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;

public static class LauncherService
{
    public static void Main(string[] args)
    {
        Task serving = Start(args);
        Console.WriteLine("Launcher service on http://127.0.0.1:" + args[0] + "/, latest version " + args[1]);
        serving.Wait();
    }

    public static Task Start(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        return Task.Factory.StartNew(() =>
        {
            while (true)
            {
                Answer(listener.GetContext(), args);
            }
        }, TaskCreationOptions.LongRunning);
    }

    static void Answer(HttpListenerContext context, string[] args)
    {
        byte[] body;
        if (context.Request.HttpMethod == "GET")
        {
            body = context.Request.Url.AbsolutePath == "/MelvotraMac.zip" ? MacZip() : Encoding.UTF8.GetBytes("Placeholder installer\n");
        }
        else
        {
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            Console.WriteLine("POST " + form);
            if (form["action"] != "GetLatestDesktopVersion")
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }
            string downloadUrl = "http://127.0.0.1:" + args[0] + (form["platform"] == "mac" ? "/MelvotraMac.zip" : "/MelvotraInstall.exe");
            string launcherUpdateUrl = args.Length > 3 && int.Parse(form["launcherVersion"]) < int.Parse(args[2]) ? args[3] : "";
            body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new[] { args[1], downloadUrl, launcherUpdateUrl }).Replace("/", "\\/"));
        }
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    static byte[] MacZip()
    {
        byte[] script = Encoding.UTF8.GetBytes("#!/bin/sh\necho \"$0 started\"\ntouch \"$(dirname \"$0\")/../../../started\"\n");
        MemoryStream zip = new MemoryStream();
        using (ZipOutputStream stream = new ZipOutputStream(zip) { Password = "ZIP_PASSWORD_PLACEHOLDER" })
        {
            stream.PutNextEntry(new ZipEntry("MelvotraMac.app/Contents/MacOS/MelvotraMac"));
            stream.Write(script);
        }
        return zip.ToArray();
    }
}
