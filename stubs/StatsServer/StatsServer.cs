// Stand-in for the game's stats server: on 127.0.0.1, answers every GET /incing?q=<product>:<event>&cs=<md5> with 200 and records q and cs.
using System.Collections.Generic;
using System.Net;
using System.Threading;

public class StatsServer
{
    public struct Event { public string Query; public string Checksum; }

    readonly List<Event> events = new List<Event>();
    HttpListener listener;

    public List<Event> Events { get { lock (events) return new List<Event>(events); } }

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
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
                lock (events) events.Add(new Event { Query = c.Request.QueryString["q"], Checksum = c.Request.QueryString["cs"] });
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
