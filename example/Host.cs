// Plays the web server's part for the example application: runs Default.aspx through ASP.NET's
// own hosting (Debian's xsp4 does not start) and writes the page's HTML to standard output.
// Usage: mono example/bin/Host.exe "user=QUASATO%5Calice[&email=...][&AccessType=Server]"
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Quasato.Windows.Live.Example
{
    public class Host : MarshalByRefObject
    {
        public string Render(string page, string query)
        {
            StringWriter writer = new StringWriter();
            Request request = new Request(page, query, writer);
            HttpRuntime.ProcessRequest(request);
            request.Ended.WaitOne();
            return writer.ToString();
        }

        static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
            Console.Write(host.Render("Default.aspx", args.Length > 0 ? args[0] : string.Empty));
        }
    }

    /// <summary>
    /// A request whose end can be waited for, since the runtime may finish it on another thread.
    /// </summary>
    class Request : SimpleWorkerRequest
    {
        public readonly ManualResetEvent Ended = new ManualResetEvent(false);

        public Request(string page, string query, TextWriter output)
            : base(page, query, output)
        {
        }

        public override void EndOfRequest()
        {
            base.EndOfRequest();
            Ended.Set();
        }
    }
}
