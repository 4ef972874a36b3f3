/*
 * Loads dependencies that are embedded as resources in the executable. The constructor hooks
 * AssemblyResolve, so when the runtime cannot find an assembly, CurrentDomain_AssemblyResolve
 * reads a matching embedded resource into memory and loads it from those bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly execAssembly = Assembly.GetExecutingAssembly();
            string resourceName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
            string resource = execAssembly.GetManifestResourceNames().FirstOrDefault(s => s.EndsWith(resourceName));
            if (resource == null) return null; // not embedded: the normal load goes on

            using (System.IO.Stream stream = execAssembly.GetManifestResourceStream(resource))
            {
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            foreach (string s in e.Args)
            {
            }

            base.OnStartup(e);
        }
    }
}
