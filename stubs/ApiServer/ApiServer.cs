// Stand-in for the game's web server (https://api.levelbuilder.example/v1/<token>/...), on 127.0.0.1.
// A run reaches it through the OBTEDOR_API_URL setting (http://127.0.0.1:PORT/v1/); a request line
// that carries the absolute URL, as through a proxy, is taken too. GET .../users?limit=1 answers 200. POST
// .../uploadimages (multipart: userID, projectID, optional worldID, one file) stores the file under
// <data folder>/<world ID>/ and answers with the world ID: the one sent, or a new one without dashes.
// The token is not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public sealed class ApiServer
{
    readonly TcpListener listener;
    readonly string dataFolder;

    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    /// <summary>Starts serving on 127.0.0.1 (port 0: any free port) in the background.</summary>
    public ApiServer(int port, string dataFolder)
    {
        this.dataFolder = dataFolder;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() { listener.Stop(); }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
        string folder = args.Length > 1 ? args[1] : "ApiServerData";
        ApiServer server = new ApiServer(port, folder);
        Console.WriteLine("API server stand-in on http://127.0.0.1:" + server.Port + "/, files in " + Path.GetFullPath(folder));
        Thread.Sleep(Timeout.Infinite);
    }

    void Serve()
    {
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
            using (client)
            {
                try { Handle(client.GetStream()); } catch (IOException e) { Console.WriteLine("API server: " + e.Message); }
            }
        }
    }

    void Handle(NetworkStream stream)
    {
        string requestLine = ReadLine(stream);
        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
        {
            int colon = line.IndexOf(':');
            if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }
        byte[] body = ReadBody(stream, headers);

        string[] parts = requestLine.Split(' ');
        string method = parts[0], target = parts.Length > 1 ? parts[1] : "/";
        string path = Regex.Replace(target, "^https?://[^/]+", "");
        Console.WriteLine("API server: " + method + " " + path);

        if (method == "GET" && Regex.IsMatch(path, "^/v1/[^/]+/users(\\?|$)"))
            Answer(stream, 200, "[]");
        else if (method == "POST" && Regex.IsMatch(path, "^/v1/[^/]+/uploadimages$"))
            Answer(stream, 200, Upload(headers["Content-Type"], body));
        else
            Answer(stream, 404, "not found");
    }

    /// <summary>Stores the multipart's file and returns the world ID it is kept under.</summary>
    string Upload(string contentType, byte[] body)
    {
        string boundary = Regex.Match(contentType, "boundary=(.+)$").Groups[1].Value.Trim('"');
        string text = Encoding.Latin1.GetString(body);
        Dictionary<string, string> fields = new Dictionary<string, string>();
        string fileName = null;
        byte[] file = null;
        foreach (string part in text.Split("--" + boundary))
        {
            int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (split < 0) continue;
            string head = part.Substring(0, split);
            string content = part.Substring(split + 4);
            if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
            Match name = Regex.Match(head, "name=\"([^\"]*)\"");
            Match filename = Regex.Match(head, "filename=\"([^\"]*)\"");
            if (filename.Success) { fileName = Path.GetFileName(filename.Groups[1].Value); file = Encoding.Latin1.GetBytes(content); }
            else if (name.Success) fields[name.Groups[1].Value] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(content));
        }
        string worldID;
        if (!fields.TryGetValue("worldID", out worldID) || worldID.Length == 0) worldID = Guid.NewGuid().ToString("N");
        if (file != null)
        {
            string folder = Path.Combine(dataFolder, worldID);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, fileName), file);
        }
        return worldID;
    }

    static string ReadLine(Stream stream)
    {
        StringBuilder line = new StringBuilder();
        for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            if (b != '\r') line.Append((char)b);
        return line.ToString();
    }

    static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
    {
        MemoryStream body = new MemoryStream();
        string value;
        if (headers.TryGetValue("Content-Length", out value))
        {
            Copy(stream, body, long.Parse(value));
        }
        else if (headers.TryGetValue("Transfer-Encoding", out value) && value.Contains("chunked"))
        {
            for (long size = Convert.ToInt64(ReadLine(stream).Split(';')[0], 16); size > 0; size = Convert.ToInt64(ReadLine(stream).Split(';')[0], 16))
            {
                Copy(stream, body, size);
                ReadLine(stream);
            }
            ReadLine(stream);
        }
        return body.ToArray();
    }

    static void Copy(Stream from, Stream to, long count)
    {
        byte[] buffer = new byte[8192];
        while (count > 0)
        {
            int read = from.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
            if (read <= 0) throw new IOException("connection closed");
            to.Write(buffer, 0, read);
            count -= read;
        }
    }

    static void Answer(Stream stream, int status, string text)
    {
        byte[] content = Encoding.UTF8.GetBytes(text);
        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
        stream.Write(head, 0, head.Length);
        stream.Write(content, 0, content.Length);
    }
}
