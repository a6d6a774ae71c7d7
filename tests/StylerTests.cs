using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Styler.Tests
{
    public class StylerTests
    {
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void Job01_StartOnANewStyle()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                using (Main m = new Main(new string[0]))
                {
                    m.Show();
                    Application.DoEvents();
                    Assert.Equal(Path.Combine(Path.GetTempPath(), "gstyle.sty") + " :: 4.3'", m.Text);
                    TreeView tv = Get<TreeView>(m, "treeView1");
                    Assert.Equal(40, tv.Nodes[0].Nodes[0].Nodes.Count);
                }
            }
            finally { Environment.CurrentDirectory = cwd; }
        }
    }
}
