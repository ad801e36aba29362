// Stand-in for Excel (the host): its start, which loads the COM add-ins registered for Excel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Win32;

namespace Microsoft.Office.Interop.Excel
{
    static class Program
    {
        /// <summary>Starts as Excel does; "--register PROGID FOLDER" registers an add-in instead.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "--register")
            {
                Host.Register(args[1], args[2]);
                return;
            }
            Application app = new Application();
            app.Workbooks.Add();
            List<IDTExtensibility2> addIns = Host.Load(app);
            System.Windows.Forms.Application.Run(new MainForm(app));
            Host.Unload(addIns);
        }
    }

    /// <summary>Loads and unloads the COM add-ins registered under HKLM, as Excel does.</summary>
    public static class Host
    {
        public const string AddInsKey = @"SOFTWARE\Microsoft\Office\Excel\Addins";

        public static void Register(string progId, string location)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AddInsKey + @"\" + progId))
            {
                key.SetValue("Location", location);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Puts an empty text on the clipboard, which Excel owns (an empty X clipboard gives no data
        /// object at all); creates each add-in that loads at startup (LoadBehavior 3) from the class
        /// with its ProgId in the assemblies of its Location; calls OnConnection, OnStartupComplete.
        /// </summary>
        public static List<IDTExtensibility2> Load(Application app)
        {
            // Excel owns the clipboard: under Mono, an empty one (or empty text) gives no data to save and restore.
            System.Windows.Forms.Clipboard.SetDataObject(new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.Text, " "), true);
            List<IDTExtensibility2> loaded = new List<IDTExtensibility2>();
            using (RegistryKey addIns = Registry.LocalMachine.OpenSubKey(AddInsKey))
            {
                if (addIns == null) return loaded;
                foreach (string name in addIns.GetSubKeyNames())
                {
                    using (RegistryKey key = addIns.OpenSubKey(name))
                    {
                        if ((Convert.ToInt32(key.GetValue("LoadBehavior", 0)) & 2) == 0) continue;
                        Type type = FindProgId(name, Convert.ToString(key.GetValue("Location", "")));
                        if (type == null) continue;
                        IDTExtensibility2 addIn = (IDTExtensibility2)Activator.CreateInstance(type);
                        COMAddIn comAddIn = app.COMAddIns.Add(type.GetCustomAttribute<ProgIdAttribute>().Value);
                        Array custom = new object[0];
                        addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, comAddIn, ref custom);
                        comAddIn.Connect = true;
                        addIn.OnStartupComplete(ref custom);
                        loaded.Add(addIn);
                    }
                }
            }
            return loaded;
        }

        public static void Unload(List<IDTExtensibility2> addIns)
        {
            Array custom = new object[0];
            foreach (IDTExtensibility2 addIn in addIns) addIn.OnBeginShutdown(ref custom);
            foreach (IDTExtensibility2 addIn in addIns) addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        /// <summary>The class with that ProgId in the folder's assemblies (Mono keeps key names in lower case).</summary>
        static Type FindProgId(string progId, string folder)
        {
            if (!Directory.Exists(folder)) return null;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Dictionary<string, Assembly> loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) loaded[a.GetName().Name] = a;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try
                {
                    // An assembly already loaded (such as the host's own) is used as it is.
                    Assembly a;
                    if (!loaded.TryGetValue(AssemblyName.GetAssemblyName(file).Name, out a)) a = Assembly.LoadFrom(file);
                    types = a.GetTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type t in types)
                {
                    ProgIdAttribute attr = t.GetCustomAttribute<ProgIdAttribute>();
                    if (attr != null && string.Equals(attr.Value, progId, StringComparison.OrdinalIgnoreCase)) return t;
                }
            }
            return null;
        }
    }
}
