/*
 * Drives the Main form through its non-public event handlers and helpers by reflection, each test
 * on a fresh temporary directory holding the gstyle.* files copied from example/ plus empty funcs,
 * images, sounds, fonts and texts folders. Helpers write input files (PNGs, text files, a BMFont
 * XML with its page, WAV data), fake drops and double-clicks on tree nodes, and close modal boxes
 * from a UI timer started before the call that opens them. Assertions then read Main's private
 * fields, tree node texts, status labels and the files Main writes into the style directory. Tests
 * that change the current directory restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using NAudio.Wave;
using Xunit;

namespace Styler.Tests
{
    // One test a job of JOBS.md, through Main's own handlers on a temporary copy of example/.
    public class StylerTests
    {
        #region Helpers
        /// <summary>
        /// Invokes a non-public instance method found by name alone, so that name must not be
        /// overloaded. An exception thrown inside it arrives wrapped in TargetInvocationException,
        /// which Job03 relies on.
        /// </summary>
        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        /// <summary>
        /// Same lookup as Call, but the generic method is closed over T before it is invoked; the
        /// element helpers such as ElementMoveBack and AddFsElement are reached this way.
        /// </summary>
        static object Call<T>(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(typeof(T)).Invoke(o, args);
        }

        /// <summary>
        /// Reads a non-public instance field. A wrong name makes GetField return null and the call
        /// throw NullReferenceException; a wrong T gives InvalidCastException.
        /// </summary>
        static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>
        /// Writes a non-public field, which lets tests set style_fi directly instead of going
        /// through a file dialog.
        /// </summary>
        static void Set(object o, string name, object v)
        {
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, v);
        }

        static string NewStyle()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own
            // directory and tests never share files.
            string dir = Path.Combine(Path.GetTempPath(), "styler-" + Guid.NewGuid().ToString("N"));
            foreach (string d in new[] { "funcs", "images", "sounds", "fonts", "texts" }) Directory.CreateDirectory(Path.Combine(dir, d));
            // Copies every gstyle.* file found in example/ beside the test assembly; the path
            // returned is the copied gstyle.sty.
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example"), "gstyle.*")) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            return Path.Combine(dir, "gstyle.sty");
        }

        static Main Open(string sty)
        {
            // The style path is passed as the only argument. Show followed by DoEvents lets the
            // form handle its pending messages, so its controls are laid out before tests read
            // them.
            Main m = new Main(new[] { sty });
            m.Show();
            Application.DoEvents();
            return m;
        }

        static TreeView Tree(Main m)
        {
            return Get<TreeView>(m, "treeView1");
        }

        // resources node children: 0 images, 1 sounds, 2 fonts, 3 texts
        static TreeNode Res(Main m, int i)
        {
            // Nodes[0] of the root holds the handler nodes (40 in the example style) and Nodes[1]
            // the four resource groups, as Job01 checks.
            return Tree(m).Nodes[0].Nodes[1].Nodes[i];
        }

        static resources Rs(Main m)
        {
            return Get<resources>(m, "rs");
        }

        static void Drop(Main m, TreeNode n, string file)
        {
            TreeView tv = Tree(m);
            // The large handler branch is collapsed and the target is scrolled into view so the
            // node has on-screen Bounds; DoEvents lets the tree update them first.
            tv.Nodes[0].Nodes[0].Collapse();
            n.EnsureVisible();
            Application.DoEvents();
            // DragEventArgs carry screen coordinates, so a point 2 pixels inside the node's
            // top-left corner is converted from client coordinates, as a real drop would report
            // it.
            Point p = tv.PointToScreen(new Point(n.Bounds.X + 2, n.Bounds.Y + 2));
            // Key state 0, Copy both allowed and chosen, and a FileDrop holding one path; the
            // handler is then called directly, with no real drag taking place.
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy);
            Call(m, "treeView1_DragDrop", tv, e);
        }

        // an imported image with two icon pictures (red 20x10, lime 15x25) dropped on it
        static void Sprite(Main m, string d)
        {
            // The first drop on the images group creates image node 0; the next two land on that
            // node.
            Drop(m, Res(m, 0), Png(d, "pic.png", 40, 30, Color.Blue));
            Drop(m, Res(m, 0).Nodes[0], Png(d, "i1.png", 20, 10, Color.Red));
            Drop(m, Res(m, 0).Nodes[0], Png(d, "i2.png", 15, 25, Color.Lime));
        }

        // an imported 6x5 image double-clicked onto the preview
        static void Preview(Main m, string d)
        {
            Drop(m, Res(m, 0), Png(d, "pic.png", 6, 5, Color.Blue));
            DoubleClick(m, Res(m, 0).Nodes[0]);
        }

        static void DoubleClick(Main m, TreeNode n)
        {
            // Left button, two clicks, location 0,0; the node itself travels in the event
            // arguments.
            Call(m, "treeView1_NodeMouseDoubleClick", Tree(m), new TreeNodeMouseClickEventArgs(n, MouseButtons.Left, 2, 0, 0));
        }

        // Answers the next input or message boxes, one text each (Cancel when empty), as a user would.
        static void Answer(params string[] texts)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires while the following
            // call runs a modal box's message loop.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 };
            int n = 0;
            Form last = null;
            t.Tick += delegate
            {
                // Each tick answers at most one form: the first open one that is neither Main nor
                // the form answered last.
                foreach (Form f in Application.OpenForms)
                    if (!(f is Main) && f != last)
                    {
                        // The timer stops once the last text is used. With Answer("AB", "") the
                        // first box gets AB and OK, and the second gets Cancel.
                        if (++n == texts.Length) t.Stop();
                        foreach (TextBox tb in f.Controls.OfType<TextBox>()) tb.Text = texts[n - 1];
                        // Setting DialogResult on a modal form closes it with that result.
                        f.DialogResult = texts[n - 1].Length > 0 ? DialogResult.OK : DialogResult.Cancel;
                        // Remembering the form keeps a box that is still closing from being
                        // answered again with the next text.
                        last = f;
                        return;
                    }
            };
            t.Start();
        }

        static string Png(string dir, string name, int w, int h, Color c)
        {
            // Fills a w by h bitmap with one colour and saves it as PNG. The path is returned so
            // that calls can nest inside Drop.
            string file = Path.Combine(dir, name);
            using (Bitmap b = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
                b.Save(file, ImageFormat.Png);
            }
            return file;
        }

        static string Txt(string dir, string name, params string[] lines)
        {
            string file = Path.Combine(dir, name);
            // WriteAllLines ends every line with a newline; Job03 uses this helper to write the
            // unclosed tag "<style" as a broken style file.
            File.WriteAllLines(file, lines);
            return file;
        }

        static string Dir(string sty)
        {
            return Path.GetDirectoryName(sty);
        }

        // BMFont with A (white, 10 wide, advance 11) and B (cyan, 8 wide, advance 9), kerning A,B = -2.
        static string Fnt(string dir)
        {
            // The page is 32 by 16. Columns 0 to 9 are white for A and 10 to 17 cyan for B,
            // matching the x and width of the char entries below.
            using (Bitmap b = new Bitmap(32, 16, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.FillRectangle(Brushes.White, 0, 0, 10, 16);
                    g.FillRectangle(Brushes.Cyan, 10, 0, 8, 16);
                }
                // Saved as fpage.png, the name the page element points to. Job20 rewrites that
                // name to make a font whose page is not an image.
                b.Save(Path.Combine(dir, "fpage.png"), ImageFormat.Png);
            }
            return Txt(dir, "tf.xml",
                "<font><info face=\"T\" size=\"16\" padding=\"0,0,0,0\" spacing=\"1,1\" />",
                "<common lineHeight=\"16\" base=\"13\" scaleW=\"32\" scaleH=\"16\" pages=\"1\" />",
                "<pages><page id=\"0\" file=\"fpage.png\" /></pages>",
                "<chars count=\"2\"><char id=\"65\" x=\"0\" y=\"0\" width=\"10\" height=\"16\" xadvance=\"11\" />",
                "<char id=\"66\" x=\"10\" y=\"0\" width=\"8\" height=\"16\" xadvance=\"9\" /></chars>",
                "<kernings count=\"1\"><kerning first=\"65\" second=\"66\" amount=\"-2\" /></kernings></font>");
        }

        static Control Innermost(Main m)
        {
            // Starts at pictureBox1 and follows each first child down to a control with none,
            // which the preview tests cast to PictureBox.
            Control c = Get<PictureBox>(m, "pictureBox1");
            while (c.Controls.Count > 0) c = c.Controls[0];
            return c;
        }
        #endregion

        [Fact]
        public void Job01_StartOnANewStyle()
        {
            // The working directory is process-wide, so it is saved here and restored in finally.
            string cwd = Environment.CurrentDirectory;
            string dir = Dir(NewStyle());
            // With no arguments the title below names gstyle.sty in the current directory, so the
            // test points that directory at the fresh copy.
            Environment.CurrentDirectory = dir;
            try
            {
                using (Main m = new Main(new string[0]))
                {
                    m.Show();
                    Application.DoEvents();
                    // The title is the full style path, then " :: " and the display type, here
                    // 4.3'.
                    Assert.Equal(Path.Combine(dir, "gstyle.sty") + " :: 4.3'", m.Text);
                    TreeNode root = Tree(m).Nodes[0];
                    // The 40 handler nodes and the four resource groups, in this order, are what
                    // Res and the later tests index into.
                    Assert.Equal(40, root.Nodes[0].Nodes.Count);
                    Assert.Equal(new[] { "images", "sounds", "fonts", "texts" }, root.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Bitmap limits = (Bitmap)Get<PictureBox>(m, "pictureBox1").Image;
                    // Passes if any of the first 40 pixels in column 0 of the preview image is
                    // pure red.
                    Assert.Contains(Enumerable.Range(0, 40), y => limits.GetPixel(0, y).ToArgb() == Color.Red.ToArgb());
                }
            }
            finally { Environment.CurrentDirectory = cwd; }
        }

        [Fact]
        public void Job02_StartOnASavedStyle()
        {
            string sty = NewStyle();
            // An .rsc with a single sound entry; its node text is the id, " -> " and the file
            // name.
            File.WriteAllText(Path.Combine(Dir(sty), "gstyle.rsc"), "<resources><sounds count=\"1\" path=\"sounds\"><sound id=\"0\" file=\"a.wav\" /></sounds></resources>");
            using (Main m = Open(sty))
            {
                Assert.Equal("0 -> a.wav", Res(m, 1).Nodes[0].Text);
                // сохранитьToolStripMenuItem is disabled right after a style is opened.
                Assert.False(Get<ToolStripMenuItem>(m, "сохранитьToolStripMenuItem").Enabled);
            }
            // Queued before the constructor runs, because the box appears while Main is being
            // built with a path that does not exist; the empty text answers Cancel.
            Answer(""); // the message that the style can't be loaded
            // Path.GetFullPath resolves gstyle.sty against the current directory, so the title
            // falls back to the default style there.
            using (Main m = new Main(new[] { Path.Combine(Dir(sty), "none.sty") }))
                Assert.Equal(Path.GetFullPath("gstyle.sty") + " :: 4.3'", m.Text);
        }

        [Fact]
        public void Job03_LoadAStyle()
        {
            string other = NewStyle();
            File.WriteAllText(Path.Combine(Dir(other), "gstyle.rsc"), "<resources><fonts count=\"1\" path=\"fonts\"><font id=\"0\" file=\"f.fnt\" /></fonts></resources>");
            using (Main m = Open(NewStyle()))
            {
                // below the open dialog of загрузитьToolStripMenuItem_Click
                Set(m, "style_fi", new FileInfo(other));
                // LoadStyle and then Tree_LoadStyle on an emptied tree produce the new title and
                // the font node checked below.
                Call(m, "LoadStyle");
                Tree(m).Nodes.Clear();
                Call(m, "Tree_LoadStyle");
                Assert.Equal(other + " :: 4.3'", m.Text);
                Assert.Equal("0 -> f.fnt", Res(m, 2).Nodes[0].Text);

                style st = Get<style>(m, "st");
                // "<style" is not well-formed XML, so LoadStyle throws and reflection wraps the
                // error. Assert.Same then shows that st still holds the same object.
                Set(m, "style_fi", new FileInfo(Txt(Dir(other), "bad.sty", "<style")));
                // Cancels the box shown while the load fails.
                Answer("");
                Assert.Throws<TargetInvocationException>(() => Call(m, "LoadStyle"));
                Assert.Same(st, Get<style>(m, "st"));
            }
        }

        [Fact]
        public void Job04_SaveAStyle()
        {
            string cwd = Environment.CurrentDirectory;
            string dir = Dir(NewStyle());
            // Moves the current directory outside the style directory, so the files checked below
            // can come only from SaveStyle's target.
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                using (Main m = new Main(new string[0]))
                {
                    // below the save dialog of сохранитьToolStripMenuItem_Click
                    Set(m, "style_fi", new FileInfo(Path.Combine(dir, "new.sty")));
                    Call(m, "SaveStyle");
                }
            }
            finally { Environment.CurrentDirectory = cwd; }
            XmlDocument x = new XmlDocument();
            x.Load(Path.Combine(dir, "new.sty"));
            // new.sty names its program file gstyle.pgm, which holds one handler element per
            // handler, 40 here.
            Assert.Equal("gstyle.pgm", x.DocumentElement.GetAttribute("program"));
            x.Load(Path.Combine(dir, "gstyle.pgm"));
            Assert.Equal(40, x.SelectNodes("/program/handler").Count);
            x.Load(Path.Combine(dir, "gstyle.rsc"));
            Assert.Equal("images", ((XmlElement)x.SelectSingleNode("/resources/images")).GetAttribute("path"));
        }

        [Fact]
        public void Job05_EditAHandler()
        {
            string sty = NewStyle();
            // Handler node 1 opens funcs/minutes.fnc, and its name shows in toolStripStatusLabel2.
            using (Main m = Open(sty))
            {
                TextBox tb = Get<TextBox>(m, "textBox1");
                string file = Path.Combine(Dir(sty), "funcs", "minutes.fnc");
                DoubleClick(m, Tree(m).Nodes[0].Nodes[0].Nodes[1]);
                Assert.Equal("minutes.fnc", Get<ToolStripStatusLabel>(m, "toolStripStatusLabel2").Text);
                tb.Text = "clear(1);";
                // Leaving the text box writes its text to the handler file.
                Call(m, "textBox1_Leave", tb, EventArgs.Empty);
                Assert.Equal("clear(1);", File.ReadAllText(file));

                DoubleClick(m, Tree(m).Nodes[0].Nodes[0].Nodes[1]);
                Assert.Equal("clear(1);", tb.Text);
                // Text made only of a space removes the file instead of writing it.
                tb.Text = " ";
                Call(m, "textBox1_Leave", tb, EventArgs.Empty);
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void Job06_FunctionHelp()
        {
            using (Main m = Open(NewStyle()))
            {
                TextBox tb = Get<TextBox>(m, "textBox1");
                DoubleClick(m, Tree(m).Nodes[0].Nodes[0].Nodes[0]);
                tb.Text = "a; icon(1, 2, 3, 4, 5);";
                Application.DoEvents();
                // Character 5 of "a; icon(" is the o inside icon. The cursor is placed 2 pixels
                // into it, and timer1_Tick is run by hand instead of waiting for the timer.
                Point at = tb.GetPositionFromCharIndex(5);
                Cursor.Position = tb.PointToScreen(new Point(at.X + 2, at.Y + 2));
                Call(m, "timer1_Tick", null, EventArgs.Empty);
                // The tooltip's Tag holds the func found under the cursor.
                Assert.Equal("icon", (Get<ToolTip>(m, "toolTip1").Tag as func).name);

                ContextMenuStrip cm = Get<ContextMenuStrip>(m, "contextMenuStrip1");
                Assert.Null(typeof(Control).GetField("context_menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tb)); // Mono's own menu is gone
                // In this order, sound is at index 7.
                Assert.Equal("clear number string stringr stringl icon image sound aborts cls apc aps apn", string.Join(" ", cm.Items.Cast<ToolStripItem>().Select(i => i.Text)));
                tb.Select(0, 0);
                // With an empty selection at 0, the item's text is inserted before "a;" with no
                // space.
                Call(m, "contextMenuStrip1_ItemClicked", cm, new ToolStripItemClickedEventArgs(cm.Items[7]));
                Assert.StartsWith("sounda;", tb.Text);
            }
        }

        [Fact]
        public void Job07_LayersAndGroups()
        {
            string sty = NewStyle();
            // The funcs folder starts empty, so these two files are the only handlers read. Layers
            // = 8 and Groups = 6 are one more than the largest layer value (7 in up.fnc) and the
            // largest group value (5 in dow.fnc).
            Txt(Path.Combine(Dir(sty), "funcs"), "dow.fnc", "icon(1, 2, 3, 4, 5);");
            Txt(Path.Combine(Dir(sty), "funcs"), "up.fnc", "string(0, 1, 2, 3, 7, 2);");
            using (Main m = Open(sty))
            {
                Call(m, "слоиИГруппыToolStripMenuItem_Click", null, EventArgs.Empty);
                // The totals appear in toolStripStatusLabel2 and, as checked after disposal, as
                // the layers and groups attributes of gstyle.pgm.
                Assert.Equal("Layers = 8, Groups = 6", Get<ToolStripStatusLabel>(m, "toolStripStatusLabel2").Text);
            }
            XmlDocument x = new XmlDocument();
            x.Load(Path.Combine(Dir(sty), "gstyle.pgm"));
            Assert.Equal("8", x.DocumentElement.GetAttribute("layers"));
            Assert.Equal("6", x.DocumentElement.GetAttribute("groups"));
        }

        [Fact]
        public void Job08_DisplayType()
        {
            using (Main m = Open(NewStyle()))
            {
                // One call switches to 7' with an 800 pixel wide preview; after three calls the
                // title is back at 4.3'.
                Call(m, "выбратьToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.EndsWith(" :: 7'", m.Text);
                Assert.Equal(800, Get<PictureBox>(m, "pictureBox1").Image.Width);
                Call(m, "выбратьToolStripMenuItem_Click", null, EventArgs.Empty);
                Call(m, "выбратьToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.EndsWith(" :: 4.3'", m.Text);
            }
        }

        [Fact]
        public void Job09_ClearPreview()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                Preview(m, Dir(sty));
                // Preview puts exactly one control on pictureBox1, and the clear handler removes
                // it.
                Assert.Single(Get<PictureBox>(m, "pictureBox1").Controls);
                Call(m, "очиститьToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Empty(Get<PictureBox>(m, "pictureBox1").Controls);
            }
        }

        [Fact]
        public void Job10_ImportASound()
        {
            string sty = NewStyle();
            string src = Path.Combine(Dir(sty), "tone.wav");
            // One second of a 441 Hz sine at half amplitude, 22050 Hz 16-bit stereo, with the same
            // sample written to both channels.
            using (WaveFileWriter w = new WaveFileWriter(src, new WaveFormat(22050, 16, 2)))
                for (int i = 0; i < 22050; i++)
                {
                    float s = (float)Math.Sin(2 * Math.PI * 441 * i / 22050) / 2;
                    w.WriteSample(s);
                    w.WriteSample(s);
                }
            using (Main m = Open(sty))
            {
                // A text file with a .wav name is refused, so the sound count stays 0.
                Drop(m, Res(m, 1), Txt(Dir(sty), "noise.wav", "not audio"));
                Assert.Equal(0, Rs(m).sounds.count);
                Drop(m, Res(m, 1), src);
                Assert.Equal("0 -> tone.wav", Res(m, 1).Nodes[0].Text);
            }
            Assert.Contains("file=\"tone.wav\"", File.ReadAllText(Path.Combine(Dir(sty), "gstyle.rsc")));
            using (WaveFileReader r = new WaveFileReader(Path.Combine(Dir(sty), "sounds", "tone.wav")))
            {
                // The stored copy is converted to 44100 Hz, 8-bit mono and keeps its one-second
                // length within 5 percent.
                Assert.Equal(new WaveFormat(44100, 8, 1), r.WaveFormat);
                Assert.InRange(r.TotalTime.TotalSeconds, 0.95, 1.05);
                byte[] b = new byte[4000];
                r.Read(b, 0, b.Length);
                // a 441 Hz sine at 44100 Hz repeats every 100 samples, around the 8-bit middle 128
                Assert.InRange(b.Skip(1000).Take(100).Max(), 180, 200);
                // Bytes 100 apart are one period apart and may differ by at most 3.
                Assert.InRange(b[1025] - b[1125], -3, 3);
            }
        }

        [Fact]
        public void Job11_PlayASound()
        {
            string sty = NewStyle();
            string played = Path.Combine(Dir(sty), "played.raw");
            // the default ALSA device of this process writes what it plays to a file
            string conf = Txt(Dir(sty), "asound.conf", "pcm.!default { type file slave.pcm \"null\" file \"" + played + "\" format \"raw\" }", "pcm.null { type null }");
            // Set in this process before the sound is played, so the default device reads the
            // configuration above.
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", conf);
            string file = Path.Combine(Dir(sty), "sounds", "beep.wav");
            using (WaveFileWriter w = new WaveFileWriter(file, new WaveFormat(44100, 8, 1)))
                for (int i = 0; i < 44100; i++) w.WriteByte((byte)(i % 2 == 0 ? 100 : 156));
            File.WriteAllText(Path.Combine(Dir(sty), "gstyle.rsc"), "<resources><sounds count=\"1\" path=\"sounds\"><sound id=\"0\" file=\"beep.wav\" /></sounds></resources>");
            // The .rsc is written by hand, so the sound is listed without an import.
            using (Main m = Open(sty))
            {
                DoubleClick(m, Res(m, 1).Nodes[0]);
                // Waits up to 50 × 100 ms = 5 s for played.raw to receive data.
                for (int i = 0; i < 50 && !(File.Exists(played) && new FileInfo(played).Length > 0); i++) Thread.Sleep(100);
                // The first four bytes equal the file's samples, so the bytes reach the device
                // unchanged.
                Assert.Equal(new byte[] { 100, 156, 100, 156 }, File.ReadAllBytes(played).Take(4));
            }
        }

        [Fact]
        public void Job12_ImportAnImage()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                // A PNG import is stored as pic.jpg in images/. Width and height stay 40 by 30,
                // and the node text uses the new name.
                Drop(m, Res(m, 0), Png(Dir(sty), "pic.png", 40, 30, Color.Blue));
                Image i = Rs(m).images.image.Single();
                Assert.Equal("pic.jpg", i.file);
                Assert.Equal(new Size(40, 30), new Size(i.width, i.height));
                Assert.Equal("0 -> pic.jpg", Res(m, 0).Nodes[0].Text);
            }
            // RawFormat shows that the stored file really is a JPEG, not just a renamed PNG.
            using (System.Drawing.Image jpg = System.Drawing.Image.FromFile(Path.Combine(Dir(sty), "images", "pic.jpg")))
                Assert.Equal(ImageFormat.Jpeg, jpg.RawFormat);
        }

        [Fact]
        public void Job13_PreviewAnImage()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                Preview(m, Dir(sty));
                PictureBox p = (PictureBox)Innermost(m);
                // The innermost PictureBox carries the image entry in Tag and shows the 6 by 5
                // picture.
                Assert.Same(Rs(m).images.image[0], p.Tag);
                Assert.Equal(new Size(6, 5), p.Image.Size);

                // Once the image file is deleted, a second double-click leaves the same control in
                // place.
                File.Delete(Path.Combine(Dir(sty), "images", Rs(m).images.image[0].file));
                DoubleClick(m, Res(m, 0).Nodes[0]);
                Assert.Same(p, Innermost(m));
            }
        }

        [Fact]
        public void Job14_AddIconsToASprite()
        {
            string sty = NewStyle();
            string d = Dir(sty);
            using (Main m = Open(sty))
            {
                Sprite(m, d);
                Assert.Equal(2, Res(m, 0).Nodes[0].Nodes.Count);
            }
            XmlDocument x = new XmlDocument();
            x.Load(Path.Combine(d, "gstyle.rsc"));
            // Unlike a plain import (Job12), the sprite's file stays pic.png in the .rsc.
            Assert.Equal("pic.png", ((XmlElement)x.SelectSingleNode("//image")).GetAttribute("file"));
            List<Rectangle> rects = x.SelectNodes("//icon").Cast<XmlElement>().Select(e => new Rectangle(
                int.Parse(e.GetAttribute("x")), int.Parse(e.GetAttribute("y")), int.Parse(e.GetAttribute("width")), int.Parse(e.GetAttribute("height")))).ToList();
            // Icon sizes follow the drop order, and the two rectangles do not overlap.
            Assert.Equal(new[] { new Size(20, 10), new Size(15, 25) }, rects.Select(r => r.Size));
            Assert.False(rects[0].IntersectsWith(rects[1]));
            using (Bitmap sprite = new Bitmap(Path.Combine(d, "images", "pic.png")))
            {
                // The bottom-right pixel of the first rectangle and the top-left pixel of the
                // second carry the icons' colours, so the pictures were copied to the recorded
                // positions.
                Assert.Equal(Color.Red.ToArgb(), sprite.GetPixel(rects[0].Right - 1, rects[0].Bottom - 1).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), sprite.GetPixel(rects[1].X, rects[1].Y).ToArgb());
            }
        }

        [Fact]
        public void Job15_PlaceAnIcon()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                // An 8 by 8 image, smaller than the 20 by 10 icon placed on it.
                Drop(m, Res(m, 0), Png(Dir(sty), "pic.png", 8, 8, Color.Blue));
                Drop(m, Res(m, 0).Nodes[0], Png(Dir(sty), "i1.png", 20, 10, Color.Red));
                DoubleClick(m, Res(m, 0).Nodes[0].Nodes[0]);
                PictureBox p = (PictureBox)Innermost(m);
                // Pressed at 5,5 and dragged far up and left, the icon stops at X -19 and Y -9,
                // that is 1 − 20 and 1 − 10 for a 20 by 10 icon.
                Call(m, "pictureBox_MouseDown", p, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Call(m, "pictureBox_MouseMove", p, new MouseEventArgs(MouseButtons.Left, 0, -100, -100, 0));
                Assert.StartsWith("Min X-19:Y-9;", Get<ToolStripStatusLabel>(m, "toolStripStatusLabel1").Text);
                Call(m, "pictureBox_MouseMove", p, new MouseEventArgs(MouseButtons.Left, 0, 30, 40, 0));
                // Released at 30,40: Min is 30,40, Cen adds half the size (40,45) and Max adds the
                // whole size (50,50). The preview pixel at 30,40 turns red.
                Call(m, "pictureBox_MouseUp", p, new MouseEventArgs(MouseButtons.Left, 1, 30, 40, 0));
                Assert.Equal("Min X30:Y40; Cen X40:Y45; Max X50:Y50", Get<ToolStripStatusLabel>(m, "toolStripStatusLabel1").Text);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)p.Image).GetPixel(30, 40).ToArgb());

                // Once the image file is deleted, a new double-click leaves the preview control
                // unchanged.
                File.Delete(Path.Combine(Dir(sty), "images", Rs(m).images.image[0].file));
                DoubleClick(m, Res(m, 0).Nodes[0].Nodes[0]);
                Assert.Same(p, Innermost(m));
            }
        }

        [Fact]
        public void Job16_ImportAText()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                // Each line becomes a string node "id -> text", and the file is copied to texts/.
                Drop(m, Res(m, 3), Txt(Dir(sty), "floors.txt", "one", "two"));
                Assert.Equal(new[] { "0 -> one", "1 -> two" }, Res(m, 3).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(Path.Combine(Dir(sty), "texts", "floors.txt")));
            Assert.Contains("<string id=\"1\" line=\"1\" text=\"0\" />", File.ReadAllText(Path.Combine(Dir(sty), "gstyle.rsc")));
        }

        [Fact]
        public void Job17_AppendLines()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                Drop(m, Res(m, 3), Txt(Dir(sty), "floors.txt", "one"));
                // Dropping a file on the text node appends more.txt's lines, so line numbers run
                // 0, 1, 2 and the copied file holds all three.
                Drop(m, Res(m, 3).Nodes[0], Txt(Dir(sty), "more.txt", "two", "three"));
                Assert.Equal(new[] { 0, 1, 2 }, Rs(m).strings.str.Select(s => s.line));
                Assert.Equal("2 -> three", Res(m, 3).Nodes[0].Nodes[2].Text);
            }
            Assert.Equal(new[] { "one", "two", "three" }, File.ReadAllLines(Path.Combine(Dir(sty), "texts", "floors.txt")));
        }

        [Fact]
        public void Job18_AddAString()
        {
            string sty = NewStyle();
            string file = Path.Combine(Dir(sty), "texts", "floors.txt");
            using (Main m = Open(sty))
            {
                Drop(m, Res(m, 3), Txt(Dir(sty), "floors.txt", "one"));
                // Cancel adds nothing, so the count stays 1.
                Answer("");
                DoubleClick(m, Res(m, 3).Nodes[0]);
                Assert.Equal(1, Rs(m).strings.count);
                Answer("two");
                DoubleClick(m, Res(m, 3).Nodes[0]);
                Assert.Equal("1 -> two", Res(m, 3).Nodes[0].Nodes[1].Text);
            }
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(file));
            Assert.Contains("<strings count=\"2\">", File.ReadAllText(Path.Combine(Dir(sty), "gstyle.rsc")));
        }

        [Fact]
        public void Job19_EditAString()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                Drop(m, Res(m, 3), Txt(Dir(sty), "floors.txt", "one", "two", "three"));
                Answer("TWO");
                DoubleClick(m, Res(m, 3).Nodes[0].Nodes[1]);
                Assert.Equal("1 -> TWO", Res(m, 3).Nodes[0].Nodes[1].Text);
                string file = Path.Combine(Dir(sty), "texts", "floors.txt");
                Assert.Equal(new[] { "one", "TWO", "three" }, File.ReadAllLines(file));

                // No answer is queued now, so this call returns only if no modal box opens for a
                // string whose file is gone.
                File.Delete(file);
                DoubleClick(m, Res(m, 3).Nodes[0].Nodes[1]);
            }
        }

        [Fact]
        public void Job20_ImportAFont()
        {
            string sty = NewStyle();
            string d = Dir(sty);
            // Writes the page and tf.xml into the style directory before Main opens.
            string fnt = Fnt(d);
            using (Main m = Open(sty))
            {
                // The same XML, but its page points at bad.xml itself, which is not an image; the
                // font count stays 0.
                string bad = Txt(d, "bad.xml", File.ReadAllText(fnt).Replace("fpage.png", "bad.xml"));
                Drop(m, Res(m, 2), bad);
                Assert.Equal(0, Rs(m).fonts.count);
                Drop(m, Res(m, 2), fnt);
                // The good font is stored as tf.fnt with its kerning kept, and its page is saved
                // as 32-bit ARGB.
                Assert.Equal("0 -> tf.fnt", Res(m, 2).Nodes[0].Text);
            }
            Assert.Contains("<kerning first=\"65\" second=\"66\" amount=\"-2\" />", File.ReadAllText(Path.Combine(d, "fonts", "tf.fnt")));
            using (Bitmap page = new Bitmap(Path.Combine(d, "fonts", "fpage.png")))
                Assert.Equal(PixelFormat.Format32bppArgb, page.PixelFormat);
        }

        [Fact]
        public void Job21_PreviewAFont()
        {
            string sty = NewStyle();
            using (Main m = Open(sty))
            {
                Drop(m, Res(m, 2), Fnt(Dir(sty)));
                Answer("ABA");
                DoubleClick(m, Res(m, 2).Nodes[0]);
                // The rendered text bitmap sits in the Tag of the innermost PictureBox.
                Bitmap text = (Bitmap)((PictureBox)Innermost(m)).Tag;
                // A 11, kerning -2, B 9, last A its 10 visible pixels
                Assert.Equal(28, text.Width);
                // B starts at 11 − 2 = 9, so x 9 is cyan; the last A covers 18 to 27, so x 27 is
                // white.
                Assert.Equal(Color.Cyan.ToArgb(), text.GetPixel(9, 8).ToArgb());
                Assert.Equal(Color.White.ToArgb(), text.GetPixel(27, 8).ToArgb());

                File.Delete(Path.Combine(Dir(sty), "fonts", "tf.fnt"));
                Answer("AB", ""); // and the message that the font can't be loaded
                DoubleClick(m, Res(m, 2).Nodes[0]);
                // With the font file deleted, the Tag keeps the earlier bitmap.
                Assert.Same(text, ((PictureBox)Innermost(m)).Tag);
            }
        }

        [Fact]
        public void Job22_RemoveByDraggingOut()
        {
            string sty = NewStyle();
            string d = Dir(sty);
            using (Main m = Open(sty))
            {
                Sprite(m, d);
                resources rs = Rs(m);
                Image img = rs.images.image[0];
                // the steps of treeView1_ItemDrag for the first icon, as when DoDragDrop reports Move
                Call<Icon>(m, "ElementMoveBack", 0, rs.icons.icon);
                // As ElementsKeepDenseIdsWhenOneIsRemoved shows for images, ElementMoveBack(0)
                // exchanges the first element with the last, so the last split bitmap belongs to
                // the first icon.
                object sp = Call(m, "Icons2Split", img);
                List<Bitmap> target = (List<Bitmap>)sp.GetType().GetField("target").GetValue(sp);
                target.RemoveAt(target.Count - 1);
                // Split2Icons rebuilds from what is left: one 15 by 25 icon with id 0, and a
                // sprite shrunk to the same size.
                Call(m, "Split2Icons", sp, img);
                Call(m, "SaveStyle");
                Icon left = rs.icons.icon.Single();
                Assert.Equal(0, left.id);
                Assert.Equal(new Size(15, 25), new Size(left.width, left.height));
                using (Bitmap sprite = new Bitmap(Path.Combine(d, "images", "pic.png")))
                    Assert.Equal(new Size(15, 25), sprite.Size);
                Assert.Contains("<icons count=\"1\">", File.ReadAllText(Path.Combine(d, "gstyle.rsc")));

                // an icon or a string whose file is missing is not dragged out
                Drop(m, Res(m, 3), Txt(d, "floors.txt", "one"));
                File.Delete(Path.Combine(d, "images", "pic.png"));
                File.Delete(Path.Combine(d, "texts", "floors.txt"));
                Call(m, "treeView1_ItemDrag", Tree(m), new ItemDragEventArgs(MouseButtons.Left, Res(m, 0).Nodes[0].Nodes[0]));
                Call(m, "treeView1_ItemDrag", Tree(m), new ItemDragEventArgs(MouseButtons.Left, Res(m, 3).Nodes[0].Nodes[0]));
            }
        }

        [Fact]
        public void Job23_MarkFiles()
        {
            string sty = NewStyle();
            Txt(Path.Combine(Dir(sty), "funcs"), "emergency.fnc", "clear(0);");
            File.WriteAllText(Path.Combine(Dir(sty), "gstyle.rsc"), "<resources><sounds count=\"1\" path=\"sounds\"><sound id=\"0\" file=\"gone.wav\" /></sounds></resources>");
            using (Main m = Open(sty))
            using (Bitmap b = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(b))
            {
                // DrawNode draws into a 10 by 10 bitmap's Graphics. With emergency.fnc written,
                // the first handler node is underlined, the second gets no node font of its own,
                // and the sound whose gone.wav is absent is struck out.
                TreeNode handler = Tree(m).Nodes[0].Nodes[0].Nodes[0], other = Tree(m).Nodes[0].Nodes[0].Nodes[1], sound = Res(m, 1).Nodes[0];
                foreach (TreeNode n in new[] { handler, other, sound })
                    Call(m, "treeView1_DrawNode", Tree(m), new DrawTreeNodeEventArgs(g, n, n.Bounds, TreeNodeStates.Default));
                Assert.Equal(FontStyle.Underline, handler.NodeFont.Style);
                Assert.Null(other.NodeFont);
                Assert.Equal(FontStyle.Strikeout, sound.NodeFont.Style);

                System.Drawing.Font before = sound.NodeFont;
                Call(m, "treeView1_DrawNode", Tree(m), new DrawTreeNodeEventArgs(g, sound, sound.Bounds, TreeNodeStates.Default));
                Assert.Same(before, sound.NodeFont); // no new font, no endless repaint
            }
        }

        [Fact]
        public void ElementsKeepDenseIdsWhenOneIsRemoved()
        {
            using (Main m = Open(NewStyle()))
            {
                resources rs = Rs(m);
                // The three images get ids 0, 1 and 2, and one icon links to image 2.
                foreach (string f in new[] { "a.jpg", "b.jpg", "c.png" }) Call<Image>(m, "AddFsElement", rs.images, new Image(), f);
                rs.icons.icon = new[] { new Icon { id = 0, img = 2 } };
                // the image branch of treeView1_ItemDrag for a.jpg
                Call<Icon>(m, "ReplaceElementsLink", rs.icons.icon, 2, 0);
                Call<Image>(m, "ElementMoveBack", 0, rs.images.image);
                Call<Image>(m, "RemoveLastElement", rs.images);
                // a, b, c becomes c, b, a; dropping the last element leaves c.png as id 0 and
                // b.jpg as id 1, with the icon still on c.png.
                Assert.Equal(new[] { "0 c.png", "1 b.jpg" }, rs.images.image.Select(i => i.id + " " + i.file));
                Assert.Equal(2, rs.images.count);
                Assert.Equal(0, rs.icons.icon[0].img);
            }
        }

        [Fact]
        public void FunctionArgumentsAreMatchedByWholeNameAnyCaseAndSpacing()
        {
            string sty = NewStyle();
            // Upper-case ICON, with spaces around a comma and before the semicolon, still counts.
            // xicon's 90s are ignored because the name must match as a whole.
            Txt(Path.Combine(Dir(sty), "funcs"), "dow.fnc", "ICON (1, 2, 3, 4 ,5) ;", "xicon(1, 2, 3, 90, 90);");
            Txt(Path.Combine(Dir(sty), "funcs"), "up.fnc", "number(0, 1, 2, 3, 6, 1);");
            using (Main m = Open(sty))
            {
                // The largest layer value is number's 6 and the largest group value is ICON's 5;
                // xicon's 90s would exceed both.
                Assert.Equal(6, Call(m, "Func_getMaxArg", "layer"));
                Assert.Equal(5, Call(m, "Func_getMaxArg", "group"));
            }
        }

        [Fact]
        public void FontWidthCountsKerningAndFirstOffset()
        {
            // Built in memory rather than loaded, with each count set to match its array; bytes 65
            // and 66 are A and B, with xoffsets 1 and 2 and pair kerning −3.
            font f = new font();
            f.chars.count = 2;
            f.chars.chr = new[] { new Chr { id = 65, width = 10, xadvance = 11, xoffset = 1 }, new Chr { id = 66, width = 8, xadvance = 9, xoffset = 2 } };
            f.kernings.count = 1;
            f.kernings.kerning = new[] { new Kerning { first = 65, second = 66, amount = -3 } };
            using (Main m = Open(NewStyle()))
            {
                // -1 + 11 (A), -3 + 2 + 8 (last B)
                Assert.Equal(17, Call(m, "bm_get_string_xsize", f, new byte[] { 65, 66 }));
            }
        }
    }
}
