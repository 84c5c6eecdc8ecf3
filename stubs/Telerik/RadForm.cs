// Stand-in for Telerik UI for WinForms (not served by any package registry here): RadForm is a plain
// Windows Forms Form with the members the Jot Synchronizer window uses, so the window runs without Telerik.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public class RootRadElement
    {
        public bool ApplyShapeToControl { get; set; }
    }
}

namespace Telerik.WinControls.UI
{
    public class RadForm : Form, ISupportInitialize
    {
        public Telerik.WinControls.RootRadElement RootElement { get; } = new Telerik.WinControls.RootRadElement();

        public void BeginInit() { }

        public void EndInit() { }
    }
}
