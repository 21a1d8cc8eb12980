// Stand-in for the game's analytics server: listens on 127.0.0.1:<port>, accepts the form POST
// that GameMaster.ReportEvent sends (username, version, eventname, parameters), prints each event
// on one line and answers 200. Runs until killed.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

/// <summary>
/// Requests are handled one at a time on the calling thread; a non-POST request gets 405 with
/// nothing printed, and a form field that is missing prints as empty.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int port;
        if (args.Length < 1 || !int.TryParse(args[0], out port))
        {
            Console.Error.WriteLine("usage: Analytics <port>");
            return 2;
        }

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("analytics: listening on http://127.0.0.1:" + port + "/");

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod == "POST")
            {
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var form = HttpUtility.ParseQueryString(body);
                Console.WriteLine("event " + request.Url.AbsolutePath +
                                  " eventname=" + form["eventname"] +
                                  " | username=" + form["username"] +
                                  " | version=" + form["version"] +
                                  " | parameters=" + form["parameters"]);
                context.Response.StatusCode = 200;
            }
            else
            {
                context.Response.StatusCode = 405;
            }
            context.Response.Close();
        }
    }
}
