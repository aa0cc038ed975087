/*
 * Starts a Windows Forms viewer and serves its referenced assemblies from resources embedded in
 * this executable. Main hooks Resolver into AssemblyResolve before StartViewer touches any
 * SMath.Viewer type. Resolver then looks up an entry named after the requested DLL in the "temp"
 * resource set, inflates it if compression is on, loads it from bytes and caches it by file name
 * under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using SMath.Viewer;

internal class Program
{
    private static readonly object locker = new object();
    /// <summary>
    /// When true, each resource is treated as Deflate data and inflated before loading; the same
    /// flag is handed to ViewerStarter.Init.
    /// </summary>
    private static readonly bool compressAssemblies = false;
    /// <summary>
    /// Keyed by "Name.dll"; a null value marks a name whose load has started or failed, and later
    /// requests for it get that null back.
    /// </summary>
    private static readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();

    [STAThread]
    static void Main(string[] args)
    {
        // Viewer types are referenced only inside StartViewer, so they are resolved after this
        // handler is in place.
        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Resolver);

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        StartViewer();
    }

    static Assembly Resolver(object sender, ResolveEventArgs e)
    {
        lock (locker)
        {
            AssemblyName assemblyName = new AssemblyName(e.Name);
            string assemblyFileName = assemblyName.Name + ".dll";
            // Satellite requests such as "Foo.resources" become "Foo.resources.dll" and are
            // declined with null.
            if (assemblyFileName.ToLower().EndsWith(".resources.dll")) return null;

            try
            {
                if (assemblies.ContainsKey(assemblyFileName)) return assemblies[assemblyFileName];

                // The placeholder is stored before loading, so a nested resolve of the same name
                // on this thread returns null instead of recursing.
                assemblies.Add(assemblyFileName, null);

                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                ResourceManager manager = new ResourceManager("temp", executingAssembly);
                if (manager == null)
                {
                    MessageBox.Show(String.Format("No Resources found in '{0}'.", executingAssembly.GetName().Name));
                }
                object resource = manager.GetObject(assemblyFileName);
                if (resource == null)
                {
                    MessageBox.Show(String.Format("No '{0}' found in '{1}'.",
                        assemblyFileName, executingAssembly.GetName().Name));
                }
                byte[] assemblyData = (byte[])resource;

                if (compressAssemblies)
                {
                    using(var memory = new MemoryStream())
                    {
                        using (var stream = new MemoryStream(assemblyData))
                        {
                            using (var reader = new DeflateStream(stream, CompressionMode.Decompress, true))
                            {
                                byte[] buffer = new byte[1024];
                                int segment;
                                // Copies the inflated bytes in 1024-byte chunks until Read returns
                                // 0.
                                while ((segment = reader.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    memory.Write(buffer, 0, segment);
                                }
                                // Rewinds so the whole inflated buffer is read back into the
                                // array.
                                memory.Position = 0;
                                assemblyData = new byte[memory.Length];
                                memory.Read(assemblyData, 0, assemblyData.Length);
                            }
                        }
                    }
                }

                Assembly assembly = Assembly.Load(assemblyData);
                // Replaces the null placeholder with the loaded assembly.
                assemblies[assemblyFileName] = assembly;
                return assembly;
            }
            catch (Exception)
            {
                // The null placeholder stays in the cache, so this name is not loaded again.
                MessageBox.Show(String.Format("Unhandled exception while loading: '{0}'.", assemblyFileName));
                return null;
            }
        }
    }

    static void StartViewer()
    {
        SMath.Viewer.ViewerStarter.Init(Assembly.GetExecutingAssembly(), compressAssemblies);

        // Application.Run blocks until this viewer form closes.
        Application.Run(new SMath.Viewer.Viewer(string.Empty, false,
            false, true, "e1180a3d-b76f-4523-b4c7-efebd799cc16",
            null
        ));
    }
}
