/*
 * Starts the WPF application after making DLLs that are embedded as manifest resources loadable.
 * Each resource whose name ends in .dll is read and loaded up front, and an AssemblyResolve
 * handler hands these assemblies out when the runtime cannot find one. The handler is registered
 * before App.Main runs, so types from those assemblies resolve when they are first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace ReleaseTools
{
  class Program
  {
    [STAThread]
    public static void Main()
    {
      Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();
      Assembly execAsm = Assembly.GetExecutingAssembly();
      foreach (string resName in execAsm.GetManifestResourceNames().Where((string n) => { return n.EndsWith(".dll"); }))
      {
        using (Stream resourceStream = execAsm.GetManifestResourceStream(resName))
        {
          if (resourceStream == null)
            continue;

          Byte[] buffer = new Byte[resourceStream.Length];
          resourceStream.Read(buffer, 0, buffer.Length);
          // A resource that is not a loadable assembly, or a key that is already present, is
          // skipped and does not stop startup.
          try
          {
            assemblies.Add(resName, Assembly.Load(buffer));
          }
          catch (Exception)
          {
            continue;
          }
        }
      }

      // Looks a request up by its simple name plus .dll; for example, "Foo, Culture=neutral"
      // becomes the key "Foo.dll". A hit therefore needs the manifest resource name to equal that
      // string exactly. Returning null lets the normal resolution failure go ahead.
      AppDomain.CurrentDomain.AssemblyResolve += (object s, ResolveEventArgs e) =>
                                                   {
                                                     AssemblyName  asmName = new AssemblyName(e.Name);
                                                     string resName = string.Format("{0}.dll", asmName.Name);
                                                     if (assemblies.ContainsKey(resName))
                                                       return assemblies[resName];
                                                     return null;
                                                   };
      App.Main();
    }

  }
}
