// Stand-in for the game's stats server: on 127.0.0.1, answers every GET /incing?q=<product>:<event>&cs=<md5> with 200 and records q and cs.
// Run on its own, it listens on the address set in the game's AnalyticsSender asset, or on the one given on its command line,
// and prints each event as it records it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;

public class StatsServer
{
    public struct Event { public string Query; public string Checksum; }

    readonly List<Event> events = new List<Event>();
    HttpListener listener;

    public List<Event> Events { get { lock (events) return new List<Event>(events); } }

    public Action<Event> Recorded;

    static void Main(string[] args)
    {
        string address = args.Length > 0 ? args[0] : JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AnalyticsSender.prefab.json")))
            .RootElement.GetProperty("components")[0].GetProperty("fields").GetProperty("serverAddress").GetString();
        StatsServer server = new StatsServer();
        server.Recorded = e => Console.WriteLine("event " + e.Query + " cs=" + e.Checksum);
        server.Start(address);
        Console.WriteLine("Stats server listening on " + address + "; Ctrl+C stops it.");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start(string address)
    {
        listener = new HttpListener();
        listener.Prefixes.Add(address.TrimEnd('/') + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                Event e = new Event { Query = c.Request.QueryString["q"], Checksum = c.Request.QueryString["cs"] };
                lock (events) events.Add(e);
                Recorded?.Invoke(e);
                c.Response.StatusCode = 200;
                c.Response.Close();
            }
        }
        catch (HttpListenerException) { }
        catch (System.ObjectDisposedException) { }
    }

    public void Stop()
    {
        listener.Close();
    }
}
