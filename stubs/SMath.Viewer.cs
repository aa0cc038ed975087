// Stand-in for SMath Studio's viewer engine SMath.Viewer (the maker's own, not rebuilt): a plain window.
using System.Reflection;
using System.Windows.Forms;

namespace SMath.Viewer
{
    public static class ViewerStarter
    {
        public static Assembly Assembly;
        public static bool CompressAssemblies;

        public static void Init(Assembly assembly, bool compressAssemblies)
        {
            Assembly = assembly;
            CompressAssemblies = compressAssemblies;
        }
    }

    public class Viewer : Form
    {
        public Viewer(string fileName, bool readOnly, bool hideMenu, bool showToolbar, string id, object data)
        {
            Text = "SMath Viewer " + id;
        }
    }
}
