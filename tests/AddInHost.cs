using System;
using System.Collections.Generic;
using System.IO;
using Extensibility;
using Microsoft.Office.Interop.Excel;

namespace Vantage.Tests
{
    /// <summary>
    /// The add-in as Excel loads it: registered with the test folder as its install folder, which
    /// holds the add-in, its .xla and the Templates and Models folders.
    /// </summary>
    public sealed class AddInHost : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

        public readonly Application App = new Application();
        List<IDTExtensibility2> addIns;

        static AddInHost()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Templates"));
            Directory.CreateDirectory(Path.Combine(Folder, "Models"));
            foreach (string file in new[] { "VELTETRA Vantage.xla", "Models/DCF Model.xlt", "Models/APV Model.xlt",
                                            "Models/Dividend Discount Model.xlt", "Templates/Balance Sheet.xlt", "Templates/Income.xlt" })
                File.WriteAllText(Path.Combine(Folder, file), "");
            Host.Register("DALNORIA.TalreRio", Folder);
        }

        public AddInHost()
        {
            App.Workbooks.Add();
            addIns = Host.Load(App);
        }

        public DALNORIA.Vantage.AddIn.Connect Connect { get { return (DALNORIA.Vantage.AddIn.Connect)addIns[0]; } }

        public void Dispose()
        {
            if (addIns != null) Host.Unload(addIns);
            addIns = null;
        }
    }
}
