// Stand-in for the logging service that the game's Logger posts to. It listens on 127.0.0.1 as
// the HTTP proxy that the game's web requests go through (http_proxy=http://127.0.0.1:PORT): a
// GET, the Logger's reachability check, is answered 200; a POST to /logging/event/ or
// /logging/exception/ is answered 200 and its JSON body is kept, one line each, printed and
// appended to a file; anything else is answered 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class LoggingServer
{
    private readonly TcpListener mobj_listener;
    private readonly string mstr_file;

    /// <summary>
    /// The bodies posted so far, in the order they arrived.
    /// </summary>
    public readonly List<string> posted = new List<string>();

    public LoggingServer(int port, string file)
    {
        mobj_listener = new TcpListener(IPAddress.Loopback, port);
        mstr_file = file;
    }

    public int Port { get { return ((IPEndPoint)mobj_listener.LocalEndpoint).Port; } }

    /// <summary>
    /// Usage: LoggingServer PORT FILE
    /// </summary>
    public static void Main(string[] args)
    {
        LoggingServer server = new LoggingServer(int.Parse(args[0]), args[1]);
        server.Start();
        Console.WriteLine("Logging service stand-in on 127.0.0.1:" + server.Port + ", posts appended to " + args[1]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        mobj_listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await mobj_listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    public void Stop()
    {
        mobj_listener.Stop();
    }

    /// <summary>
    /// Answers one request and closes the connection.
    /// </summary>
    private void Serve(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            string[] head = ReadHead(stream).Split("\r\n");
            string[] request = head[0].Split(' ');
            int length = 0;
            foreach (string header in head)
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(header.Substring(15).Trim());
                }
                else if (header.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
            }
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                read += Math.Max(1, stream.Read(body, read, length - read));
            }
            Uri target;
            string path = Uri.TryCreate(request[1], UriKind.Absolute, out target) ? target.AbsolutePath : request[1];
            bool found = request[0] == "GET" || (request[0] == "POST" && (path == "/logging/event/" || path == "/logging/exception/"));
            if (found && request[0] == "POST")
            {
                Keep(Encoding.UTF8.GetString(body));
            }
            Write(stream, (found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        }
    }

    private void Keep(string json)
    {
        lock (posted)
        {
            posted.Add(json);
            Console.WriteLine(json);
            File.AppendAllText(mstr_file, json + "\n");
        }
    }

    private static string ReadHead(NetworkStream stream)
    {
        StringBuilder head = new StringBuilder();
        while (!head.ToString().EndsWith("\r\n\r\n"))
        {
            int b = stream.ReadByte();
            if (b < 0)
            {
                break;
            }
            head.Append((char)b);
        }
        return head.ToString();
    }

    private static void Write(NetworkStream stream, string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }
}
