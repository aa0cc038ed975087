/*
 * Loads Viewer-B.exe and tests it by reflection. Run clears the shared opened list, records each
 * pass or failure and prints the result, and Main returns the failure count as the exit code. An
 * Application.Idle handler records and closes every open form, so the tests can check which forms
 * appeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

internal class ViewerTests
{
    private static readonly List<Form> opened = new List<Form>();
    private static readonly Assembly exe = Assembly.LoadFrom("Viewer-B.exe");
    private static int passed, failed;

    [STAThread]
    static int Main()
    {
        Application.Idle += delegate
        {
            // Copy the collection first, because closing a form changes Application.OpenForms
            // while it is being enumerated.
            foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
            {
                opened.Add(form);
                form.Close();
            }
        };
        Run("start", Start);
        Run("resolver rules", ResolverRules);
        Console.WriteLine(String.Format("{0} passed, {1} failed", passed, failed));
        return failed;
    }

    static void Run(string name, Func<bool> test)
    {
        opened.Clear();
        bool ok = test();
        if (ok) passed++; else failed++;
        Console.WriteLine(String.Format("{0}: {1}", ok ? "PASS" : "FAIL", name));
    }

    static bool Start()
    {
        exe.EntryPoint.Invoke(null, new object[] { new string[0] });
        Form viewer = opened.Find(form => form.GetType().FullName == "SMath.Viewer.Viewer");
        if (viewer == null) return false;
        Type starter = viewer.GetType().Assembly.GetType("SMath.Viewer.ViewerStarter");
        // An empty Location means the viewer assembly was loaded from memory rather than from a
        // file on disk.
        return viewer.GetType().Assembly.Location == ""
            && viewer.Text == "SMath Viewer e1180a3d-b76f-4523-b4c7-efebd799cc16"
            && (Assembly)starter.GetField("Assembly").GetValue(null) == exe
            && (bool)starter.GetField("CompressAssemblies").GetValue(null) == false;
    }

    static bool ResolverRules()
    {
        Assembly first = Resolve("SMath.Viewer");
        // Asking twice for the same name must return the same assembly instance.
        bool same = first != null && Resolve("SMath.Viewer") == first;
        // A satellite resource name must resolve to null without opening any form, while an
        // unknown name must leave two forms recorded.
        bool satellite = Resolve("X.resources") == null && opened.Count == 0;
        bool missing = Resolve("Missing") == null && opened.Count == 2;
        return same && satellite && missing;
    }

    static Assembly Resolve(string name)
    {
        MethodInfo resolver = exe.GetType("Program").GetMethod("Resolver", BindingFlags.Static | BindingFlags.NonPublic);
        // The sender argument is passed as null.
        return (Assembly)resolver.Invoke(null, new object[] { null, new ResolveEventArgs(name) });
    }
}
