// Stand-in for Microsoft.VisualBasic.Interaction.InputBox: Debian's Mono ships no runtime
// Microsoft.VisualBasic.dll. Built in only off Windows. A small dialog: prompt, text box, OK, Cancel.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
    public static class Interaction
    {
        // Returns the typed text, or "" on Cancel.
        public static string InputBox(string Prompt, string Title, string DefaultResponse)
        {
            using (Form f = new Form())
            {
                Label l = new Label { Text = Prompt, Location = new Point(9, 9), AutoSize = true };
                TextBox t = new TextBox { Text = DefaultResponse ?? "", Location = new Point(12, 40), Width = 320 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(176, 72) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(257, 72) };
                f.Text = Title;
                f.ClientSize = new Size(344, 106);
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterParent;
                f.MinimizeBox = f.MaximizeBox = false;
                f.Controls.AddRange(new Control[] { l, t, ok, cancel });
                f.AcceptButton = ok;
                f.CancelButton = cancel;
                return f.ShowDialog() == DialogResult.OK ? t.Text : "";
            }
        }
    }
}
