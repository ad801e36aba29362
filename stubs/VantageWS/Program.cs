// Stand-in for the Vantage web service's host: listens on 127.0.0.1:PORT and answers each request on its own thread.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace VantageWS
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Service.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VantageData.xml"));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("VantageWS listening on http://127.0.0.1:{0}/VantageWS/VantageWS.asmx", port);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // A client that has gone, as a cancelled call does, ends its own request only.
                Thread thread = new Thread(() => { try { Soap.Handle(context); } catch (Exception) { } });
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
