using System.Drawing;
using System.IO;

namespace JotSynchronizer.Properties
{
    /// <summary>
    /// The window's image and icon, embedded from the Resources folder.
    /// </summary>
    internal static class Resources
    {
        private static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream(name);
        }

        internal static Bitmap priraRia_small
        {
            get { return new Bitmap(Open("priraRia_small.png")); }
        }

        internal static Icon goodsync
        {
            get { return new Icon(Open("goodsync.ico")); }
        }
    }
}
