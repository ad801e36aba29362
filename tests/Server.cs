using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DALNORIA.Vantage.AddIn;
using Xunit;

namespace Vantage.Tests
{
    /// <summary>
    /// The VantageWS stand-in, run from the test folder on a free local port for the tests of the
    /// "Server" collection; what they save stays while it runs.
    /// </summary>
    public sealed class Server : IDisposable
    {
        public readonly int Port;
        readonly Process process;

        public Server()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            process = Process.Start(new ProcessStartInfo("mono", "VantageWS.exe " + Port)
            {
                WorkingDirectory = AddInHost.Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Signs in as the User Profile dialog does and loads the lists, as the first click does.
        /// </summary>
        public void SignIn(string password = "demo")
        {
            VantageUser.UserDetails.SetUserInfo("demo", VantageUser.UserDetails.EncryptPassword(password), "localhost:" + Port, "", "False", "", "", "");
            VantageUser.UserDetails.WriteUserProfile();
            VantageData.Initialize();
            VantageData.VantageDB = new VantageDB();
            if (VantageUser.UserDetails.ValidUser)
                VantageData.VantageDB.RefreshUserData(true);
        }

        public void Dispose()
        {
            // The windows that jobs left open are disposed here rather than by finalizers when the
            // test domain unloads, where Mono's would still lay out their controls.
            foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                form.Dispose();
            process.Kill();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<Server> { }
}
