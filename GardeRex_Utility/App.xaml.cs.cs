/*
 * Loads dependency assemblies from resources embedded in the running executable: the handler
 * hooked in the constructor runs when normal probing fails, and returns null when no resource
 * matches.
 */
using System;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.IO;

namespace GardeRex_Utility
{
    public partial class App : Application
    {

        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //Called when resolving DLL
            Assembly a = Assembly.GetExecutingAssembly();
            // A request for "Foo, Version=..., Culture=neutral" becomes "Foo.dll", which then
            // matches any resource name ending in it, so the first such resource wins whatever its
            // namespace prefix.
            string name = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
            string resourceName = a.GetManifestResourceNames().FirstOrDefault(s => s.EndsWith(name));
            if (resourceName == null)
            {
                return null;
            }

            using (Stream stream = a.GetManifestResourceStream(resourceName))
            {
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return Assembly.Load(buffer);
            }
        }
    }
}
