/*
 * Main form of an editor for a style made of three XML files. The style file names a program file
 * and a resources file; all three are loaded together, shown as a tree in treeView1, and written
 * back together after each change. Double-clicking a node previews it on pictureBox1 (images,
 * icons cut from sprite images, strings drawn with bitmap fonts), plays a sound, or opens handler
 * source in textBox1. Files dropped on resource nodes are converted and registered, and nodes
 * dragged out of the tree are removed by swapping the element with the last one so ids stay equal
 * to array positions. Previews stack as nested child boxes that can be moved with the mouse, and a
 * timer shows a tooltip for the call under the cursor in the handler text.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Media;
using System.Xml.Serialization;
using System.Drawing;
using System.Xml;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text;
using Microsoft.VisualBasic;
using NAudio.Wave;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Mapper;

namespace Styler
{
    public partial class Main : Form
    {
        /// <summary>
        /// Calls that handler text can use. The {n} placeholders in clarif follow the order of
        /// args, and that order matters: Func_getMaxArg reads regex group IndexOf(arg)+1. The
        /// constructor adds one context-menu item per entry, and timer1_Tick matches the entries'
        /// names for tooltips.
        /// </summary>
        static readonly func[] call_funcs =
        {
            new func {name = "clear", args = new List<string>{"group"}, clarif = "очистить группу под номером {0}"},
            new func {name = "number", args = new List<string>{"num", "x", "y", "fid", "layer", "group"}, clarif = "поместить цифру {0} по координатам {1}, {2} со шрифтом {3}, на слой {4}, в группу {5}"},
            new func {name = "string", args = new List<string>{"sid", "x", "y", "fid", "layer", "group"}, clarif = "поместить строку {0} по координатам {1}, {2} со шрифтом {3}, на слой {4}, в группу {5} с центральным выравниванием"},
            new func {name = "stringr", args = new List<string>{"sid", "x", "y", "fid", "layer", "group"}, clarif = "поместить строку {0} по координатам {1}, {2} со шрифтом {3}, на слой {4}, в группу {5} с правым выравниванием"},
            new func {name = "stringl", args = new List<string>{"sid", "x", "y", "fid", "layer", "group"}, clarif = "поместить строку {0} по координатам {1}, {2} со шрифтом {3}, на слой {4}, в группу {5} с левым выравниванием"},
            new func {name = "icon", args = new List<string>{"icid", "x", "y", "layer", "group"}, clarif = "поместить иконку {0} по координатам {1}, {2} на слой {3}, в группу {4}"},
            new func {name = "image", args = new List<string>{"imid", "x", "y"}, clarif = "поместить картинку {0} по координатам {1}, {2} (слой всегда нулевой, картинки не прозрачные и не очищаются)"},
            new func {name = "sound", args = new List<string>{"sid", "priority", "volume"}, clarif = "проиграть звук {0} с приоритетом {1} (можно прервать очередь воспроизведения) и громкостью {2}"},
            new func {name = "aborts", args = new List<string>{}, clarif = "очистить текущую очередь воспроизведения звука"},
            new func {name = "cls", args = new List<string>{"sid"}, clarif = "очистить строку {0}"},
            new func {name = "apc", args = new List<string>{"tsid", "chr"}, clarif = "дописать в конец строки {0} символ с кодом {1}"},
            new func {name = "aps", args = new List<string>{"tsid", "fsid"}, clarif = "дописать в конец строки {0} строку {1}"},
            new func {name = "apn", args = new List<string>{"tsid", "num", "digs"}, clarif = "дописать в конец строки {0} число {1} из {2} цифр с левым заполнением 0"}
        };
        /// <summary>
        /// Labels for the display sizes, indexed by display_select in parallel with display_XY.
        /// </summary>
        static readonly string[] display_type = { "4.3'", "7'", "8'"};
        /// <summary>
        /// Pixel sizes of the displays. Draw_DisplayLimits draws each one in both orientations.
        /// </summary>
        static readonly Size[] display_XY = { new Size(480, 272), new Size(800, 480), new Size(800, 600) }; // default, width only for height value select
        
        /// <summary>
        /// The loaded style, program and resources objects. Tree nodes hold references into them
        /// through Tag, so edits made through a tag change these objects directly.
        /// </summary>
        style st;
        program pg;
        resources rs;

        /// <summary>
        /// Location of the style file. The program and resources file names in st, and every
        /// resource subfolder, are resolved relative to its directory.
        /// </summary>
        FileInfo style_fi;

        /// <summary>
        /// Index into display_type and display_XY, cycled by выбратьToolStripMenuItem_Click.
        /// </summary>
        int display_select;

        /// <summary>
        /// Preview box being dragged. It is set by a MouseDown on its object and cleared on
        /// MouseUp.
        /// </summary>
        PictureBox picture_select;
        /// <summary>
        /// Mouse position at the last restart of the tooltip timer.
        /// </summary>
        Point mtip;
        /// <summary>
        /// Last text typed into or offered by an input box. It is reused as the default text of the
        /// next box.
        /// </summary>
        string last_input;

        /// <summary>
        /// Result of cutting a sprite image apart. target holds bitmaps of the icons that belong to
        /// the image, in their order in rs.icons.icon; other holds the records of icons that belong
        /// to other images. Split2Icons packs target back into a sprite and merges it with other.
        /// </summary>
        struct IconsSplit
        {
            public List<Bitmap> target;
            public List<Icon> other;
        }

        /// <summary>
        /// With a command-line argument, loads that style. If the load fails, it falls back to
        /// gstyle.sty in the working directory and keeps the empty default objects.
        /// </summary>
        public Main(string[] args)
        {
            // The InitializeComponent() call is required for Windows Forms designer support.
            InitializeComponent();

            // Handle xml files
            st = new style();
            pg = new program();
            rs = new resources();

            if (args.Length > 0)
			{
                style_fi = new FileInfo(args[0]);
				// LoadStyle throws InvalidDataException when any file fails to load. Resetting
				// style_fi here keeps the path consistent with the default objects.
				try { LoadStyle(); } catch { style_fi = new FileInfo("gstyle.sty"); }
				сохранитьToolStripMenuItem.Enabled = false;
			}
			else
			{
				style_fi = new FileInfo("gstyle.sty");
			}


            // Tree filling
            Tree_LoadStyle();

            // Init display sizes
            display_select = 0;

            // Title format is the full style path, then " :: ", then the display label.
            Text = style_fi.FullName + " :: " + display_type[display_select];
            Draw_DisplayLimits();

            // Init drag drop
            picture_select = null;
            // Lets the form accept Color.Transparent as a back colour. Preview boxes use that
            // colour.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // Init menus:
            textBox1.ContextMenu = null; // Mono's own TextBox menu wins over contextMenuStrip1
            // Each item carries its func in Tag, which contextMenuStrip1_ItemClicked reads back.
            foreach (func fc in call_funcs)
            {
                ToolStripItem ti = contextMenuStrip1.Items.Add(fc.name);
                ti.Tag = fc;
            }
        }

        #region FileFunctions
        /// <summary>
        /// Writes the style file first, then the program and resources files under the names stored
        /// in the style, in the style's directory. save reports its own failures and does not
        /// throw, so one failed file does not stop the others.
        /// </summary>
        void SaveStyle()
        {
            save(st, style_fi.FullName);
            save(pg, Path.Combine(style_fi.DirectoryName, st.program));
            save(rs, Path.Combine(style_fi.DirectoryName, st.resources));
        }
        /// <summary>
        /// Loads into locals and commits all three objects only after every file loads, so a
        /// failure leaves the previous state untouched. load has already shown a message for the
        /// failing file; the exception tells the caller to undo its path change.
        /// </summary>
        void LoadStyle()
        {
            style s = (style)load(st.GetType(), style_fi.FullName);
            if (s == null) throw new InvalidDataException(style_fi.FullName);
            program p = (program)load(pg.GetType(), Path.Combine(style_fi.DirectoryName, s.program));
            resources r = (resources)load(rs.GetType(), Path.Combine(style_fi.DirectoryName, s.resources));
            if (p == null || r == null) throw new InvalidDataException(style_fi.FullName);
            st = s; pg = p; rs = r;
            Text = style_fi.FullName + " :: " + display_type[display_select];
        }
        #endregion

        #region TreeFunctions
        /// <summary>
        /// Full path of a node whose tag is a file element: style directory, then the parent's
        /// Ifselements path, then the element's file. Other tags give null, and so does any
        /// exception, such as a node with no parent or a parent without a path. DrawNode and the
        /// double-click and drag guards rely on this null.
        /// </summary>
        string Tree_fseGetFileName(TreeNode n)
        {
            try
            {
                if (n.Tag is fselement) return Path.Combine(style_fi.DirectoryName, (n.Parent.Tag as Ifselements).path, (n.Tag as fselement).file);
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Same as Tree_fseGetFileName for handler nodes, using pg.path as the folder.
        /// </summary>
        string Tree_hndGetFileName(TreeNode n)
        {
            try
            {
                if (n.Tag is Handler) return Path.Combine(style_fi.DirectoryName, pg.path, (n.Tag as Handler).file);
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Creates a node tagged with its model object and appends it. The node is returned so fill
        /// calls can be nested.
        /// </summary>
        TreeNode Tree_FillNode(TreeNodeCollection c, string name, object t)
        {
            TreeNode n = new TreeNode(name);
            n.Tag = t;
            c.Add(n);
            return n;
        }
        /// <summary>
        /// Adds the root node named after the style file. Callers that reload must clear treeView1
        /// first.
        /// </summary>
        void Tree_LoadStyle()
        {
            Tree_FillStyle(Tree_FillNode(this.treeView1.Nodes, style_fi.Name, st));
        }
        /// <summary>
        /// The program and resources nodes are labelled with the file names stored in st.
        /// </summary>
        void Tree_FillStyle(TreeNode r)
        {
            Tree_FillProgram( Tree_FillNode(r.Nodes, st.program, pg) );
            Tree_FillResources( Tree_FillNode(r.Nodes, st.resources, rs) );
        }
        void Tree_FillProgram(TreeNode r)
        {
            // One node per handler, labelled "source -> file".
            foreach(Handler h in pg.handler) Tree_FillNode(r.Nodes, h.source + " -> " + h.file, h);
        }
        /// <summary>
        /// One node per resource group, labelled with its folder and tagged with the group object.
        /// treeView1_DragDrop picks the import kind by the type of this tag.
        /// </summary>
        void Tree_FillResources(TreeNode r)
        {
            Tree_FillImages( Tree_FillNode(r.Nodes, rs.images.path, rs.images) );
            Tree_FillSounds( Tree_FillNode(r.Nodes, rs.sounds.path, rs.sounds) );
            Tree_FillFonts( Tree_FillNode(r.Nodes, rs.fonts.path, rs.fonts) );
            Tree_FillTexts( Tree_FillNode(r.Nodes, rs.texts.path, rs.texts) );
        }
        /// <summary>
        /// Each text file node also receives its strings as children.
        /// </summary>
        void Tree_FillTexts(TreeNode r)
        {
            if (rs.texts.text != null)
                foreach (Text t in rs.texts.text) Tree_FillStrings(Tree_FillNode(r.Nodes, t.file, t));
        }
        /// <summary>
        /// Adds a child for each Str whose text field equals this Text's id. The label is the
        /// string id and the file line at index s.line. The text file is read again for each
        /// matching string. Text files use Encoding.Default throughout; only font rendering uses
        /// code page 1251.
        /// </summary>
        void Tree_FillStrings(TreeNode r)
        {
            if (rs.strings.str != null)
                foreach (Str s in rs.strings.str)
                    if (s.text == ((Text)r.Tag).id)
                    {
                        string[] sa = File.ReadAllLines(Path.Combine(style_fi.DirectoryName, rs.texts.path, ((Text)r.Tag).file), Encoding.Default);
                        Tree_FillNode(r.Nodes, s.id.ToString() + " -> " + sa[s.line], s);
                    }
        }
        /// <summary>
        /// An image node with icon children is a sprite. Several handlers treat a childless image
        /// node as a plain picture.
        /// </summary>
        void Tree_FillImages(TreeNode r)
        {
            if (rs.images.image != null)
                foreach (Image i in rs.images.image){ Tree_FillIcons(Tree_FillNode(r.Nodes, i.id.ToString() + " -> " + i.file, i)); }
        }
        /// <summary>
        /// Icons belong to the image whose id equals their img field. Each is labelled "id -&gt;
        /// WxH".
        /// </summary>
        void Tree_FillIcons(TreeNode r)
        {
            if (rs.icons.icon != null)
                foreach(Icon ic in rs.icons.icon){
                    if (ic.img == ((Image)r.Tag).id) Tree_FillNode(r.Nodes, ic.id.ToString() + " -> " + ic.width.ToString() + "x" + ic.height.ToString(), ic);
                }
        }
        void Tree_FillSounds(TreeNode r)
        {
            if (rs.sounds.sound != null)
                foreach (Sound s in rs.sounds.sound) Tree_FillNode(r.Nodes, s.id.ToString() + " -> " + s.file, s);
        }
        void Tree_FillFonts(TreeNode r)
        {
            if (rs.fonts.font != null)
                foreach (Font s in rs.fonts.font) Tree_FillNode(r.Nodes, s.id.ToString() + " -> " + s.file, s);
        }
        #endregion

        #region UtillFileFunctions
        /// <summary>
        /// Deserializes an XML file into type t. A null XmlResolver keeps the reader from resolving
        /// external resources. On any failure it shows a message and returns null, so every caller
        /// must check for null.
        /// </summary>
        object load(Type t, string file)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(t);
                using (XmlTextReader r = new XmlTextReader(file) { XmlResolver = null }) return xs.Deserialize(r);
            }
            catch { MessageBox.Show("Failed to load file:" + file); }
            return null;
        }
        /// <summary>
        /// Writes o as indented XML. The empty prefix-to-namespace mapping keeps the serializer
        /// from adding the default xsi and xsd namespace declarations to the root. Failures are
        /// reported by message box and never thrown.
        /// </summary>
        void save(object o, string file)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(o.GetType());
                using (XmlTextWriter w = new XmlTextWriter(file, null) { Formatting = Formatting.Indented })
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    xs.Serialize(w, o, ns);
                }
            }
            catch { MessageBox.Show("Failed to save file:" + file); }
        }
        #endregion

        #region GUIFileFunctions
        /// <summary>
        /// Keeps the previous path so a failed LoadStyle can restore it. The tree is rebuilt only
        /// after a successful load.
        /// </summary>
        void загрузитьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                FileInfo fi = style_fi;
                style_fi = new FileInfo(openFileDialog1.FileName);
                try{ LoadStyle(); } catch { style_fi = fi; return; }
                treeView1.Nodes.Clear();
                Tree_LoadStyle();
                сохранитьToolStripMenuItem.Enabled = false;
            }
        }
        /// <summary>
        /// Save-as: the dialog starts at the current path. The chosen path becomes style_fi, so the
        /// program and resources files are written next to it under the names stored in st.
        /// </summary>
        void сохранитьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveFileDialog1.FileName = style_fi.FullName;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                style_fi = new FileInfo(saveFileDialog1.FileName);
                SaveStyle();
                сохранитьToolStripMenuItem.Enabled = false;
            }
        }
        #endregion

        #region FontToGamePicBox

        /// <summary>
        /// Draws the bitmap held in p.Tag at offset (x, y) into a new image of size (x + width, y +
        /// height), so the image size encodes the position. Example: a 10x8 object at (5, 3) gives
        /// a 15x11 image, and picBoxGetRect recovers 15-10=5 and 11-8=3. A negative x clips the
        /// left part, for example x=-4 with width 10 gives a 6-wide image. x must stay above -width
        /// or the Bitmap size would be zero or negative.
        /// </summary>
        void picBoxDraw(PictureBox p, int x, int y)
        {
            Bitmap obj = (Bitmap)p.Tag;
            Bitmap bmp = new Bitmap(x + obj.Width, y + obj.Height);
            using (Graphics g = Graphics.FromImage(bmp)) g.DrawImage(obj, new Rectangle(x, y, obj.Width, obj.Height), new Rectangle(0, 0, obj.Width, obj.Height), GraphicsUnit.Pixel);
            p.Image = bmp;
        }

        /// <summary>
        /// Scans the glyph table from last to first and returns the index of the glyph with id chr.
        /// An unknown character falls back to index 0.
        /// </summary>
        int getChrPosition(font fnt, int chr)
        {
            for (int i = fnt.chars.count; i-- != 0; ) if (fnt.chars.chr[i].id == chr) return i;
            return 0; // system not have 0 char
        }

        /// <summary>
        /// Linear search for the kerning pair (left, right). A pair that is not listed gives 0.
        /// </summary>
        int getKerningPixels(font fnt, Chr lchr, Chr rchr)
        {
            for (int i = fnt.kernings.count; i-- != 0; )
            {
                Kerning k = fnt.kernings.kerning[i];
                if (k.first == lchr.id && k.second == rchr.id) return k.amount;
            }
            return 0;
        }

        /// <summary>
        /// Pixel width of text, computed by the same steps the font preview uses to draw. The first
        /// glyph subtracts its xoffset, each later glyph adds kerning with its left neighbour,
        /// inner glyphs add xadvance, and the last adds xoffset + width so the bitmap ends at its
        /// right edge. Example: A (xoffset 1, width 6, xadvance 7), B (xoffset 0, width 5), kerning
        /// -1 gives -1+7-1+0+5 = 10.
        /// </summary>
        int bm_get_string_xsize(font fnt, byte[] text)
        {
            int pixels = 0;
            Chr lChar = null;
            int n = 0;
            foreach (byte c in text)
            {
                Chr chr = fnt.chars.chr[getChrPosition(fnt, c)];
                if (lChar != null) pixels += getKerningPixels(fnt, lChar, chr);
                else pixels -= chr.xoffset;
                if (++n == text.Length) pixels += chr.xoffset + chr.width;
                else pixels += chr.xadvance;
                lChar = chr;
            }
            return pixels;
        }
        #endregion

        #region TreeToPictureBox
        /// <summary>
        /// Double-click acts on the type of the node's tag. Each branch has its own guard.
        /// </summary>
        void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // SoundPlayer.Play plays asynchronously, so the UI stays responsive.
            if (e.Node.Tag is Sound && File.Exists(Tree_fseGetFileName(e.Node)))
            {
                Sound s = (Sound)e.Node.Tag;
                SoundPlayer splyr = new SoundPlayer(Path.Combine(style_fi.DirectoryName, rs.sounds.path, s.file));
                splyr.Play();
            }

            // The picture is read from bytes through a MemoryStream, so the file is not kept
            // locked. Its Tag is the resource Image, not a Bitmap, and it has no mouse handlers,
            // so this preview cannot be moved.
            if (e.Node.Tag is Image && e.Node.Nodes.Count == 0 && File.Exists(Tree_fseGetFileName(e.Node))) // only normal image without sprite
            {
                Image i = (Image)e.Node.Tag;

                PictureBox p = new PictureBox();
                p.Dock = DockStyle.Fill;
                p.BackColor = System.Drawing.Color.Transparent;
                p.Image = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(style_fi.DirectoryName, rs.images.path, i.file))));
                p.Tag = i;

                // Descends through first children to the innermost box, so each new preview is
                // nested in, and drawn over, the previous one. The transparent back colour lets
                // lower previews show through.
                Control t = pictureBox1;
                while (t.Controls.Count > 0) t = t.Controls[0];
                t.Controls.Add(p);
            }

            // After the search loop, k is one past the match. Example: ids 0,1,2 with img 1 stops
            // with k=2, so index 1. The icon's rectangle is cut from the sprite file into its own
            // bitmap, which becomes a movable preview.
            if (e.Node.Tag is Icon && File.Exists(Tree_fseGetFileName(e.Node.Parent)))
            {
                Icon ico = (Icon)e.Node.Tag;
                int k = 0;
                while (rs.images.image[k++].id != ico.img) ;
                Image i = rs.images.image[k - 1];

                Bitmap bmp = new Bitmap(ico.width, ico.height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    System.Drawing.Image obj = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(style_fi.DirectoryName, rs.images.path, i.file))));
                    g.DrawImage(obj, new Rectangle(0, 0, ico.width, ico.height), new Rectangle(ico.x, ico.y, ico.width, ico.height), GraphicsUnit.Pixel);
                }

                PictureBox p = new PictureBox();
                p.Dock = DockStyle.Fill;
                p.BackColor = System.Drawing.Color.Transparent;
                p.Tag = bmp;
                picBoxDraw(p, 0, 0);

                p.MouseDown += new MouseEventHandler(pictureBox_MouseDown);
                p.MouseUp += new MouseEventHandler(pictureBox_MouseUp);
                p.MouseMove += new MouseEventHandler(pictureBox_MouseMove);

                Control t = pictureBox1;
                while (t.Controls.Count > 0) t = t.Controls[0];
                t.Controls.Add(p);
            }

            // Binding the handler to textBox1.Tag lets textBox1_Leave write the edited text back
            // to the same file. If the read fails, the box keeps the text it already holds.
            if (e.Node.Tag is Handler)
            {
                Handler h = (Handler)e.Node.Tag;
                try { textBox1.Text = File.ReadAllText(Path.Combine(style_fi.DirectoryName, pg.path, h.file)); }catch {  }
                textBox1.Tag = h;
                toolStripStatusLabel2.Text = h.file;
                textBox1.Enabled = true;
                textBox1.Focus();
            }
            
            // InputBox returns an empty string on cancel, and nothing is changed in that case. The
            // new Str is linked to this text's id and is given the node's current child count,
            // which is the number of strings listed under it, before the tree is refilled.
            if(e.Node.Tag is Text)
            {
                Text t = (Text)e.Node.Tag;
                List<string> ina = new List<string>();
                ina.Add(Interaction.InputBox("Ввведите новую строку", t.file, last_input));
                if (ina[0].Length > 0)
                {
                    File.AppendAllLines(Path.Combine(style_fi.DirectoryName, rs.texts.path, t.file), ina, Encoding.Default);
                    AddLinkElement<Str>(rs.strings, new Str(e.Node.Nodes.Count), t.id);
                    last_input = ina[0];
                    SaveStyle();
                    e.Node.Nodes.Clear();
                    Tree_FillStrings(e.Node);
                }
            }

            // rs.texts.text[t.text] uses the link id as an array index. That works because
            // AddElement and ElementMoveBack keep each id equal to its position. An empty result
            // leaves the line unchanged.
            if (e.Node.Tag is Str && File.Exists(Tree_fseGetFileName(e.Node.Parent)))
            {
                Str t = (Str)e.Node.Tag;
                string fl = Path.Combine(style_fi.DirectoryName, rs.texts.path, rs.texts.text[t.text].file);
                string[] il = File.ReadAllLines(fl, Encoding.Default);
                string ti = Interaction.InputBox("Измените строку", t.id.ToString(), il[t.line]);
                if (ti.Length > 0)
                {
                    il[t.line] = last_input = ti;
                    File.WriteAllLines(fl, il, Encoding.Default);
                    TreeNode n = e.Node.Parent; // recreate subtree
                    n.Nodes.Clear();
                    Tree_FillStrings(n);
                }
            }

            // The prompt's result is stored even when empty; an empty string or an unloadable font
            // draws nothing. The box is added to the stack before drawing, and its Tag is set once
            // the bitmap is complete.
            if (e.Node.Tag is Font)
            {
                Font f = (Font)e.Node.Tag;

                last_input = Interaction.InputBox("Введите строку для отображения", f.file, last_input);

                font fnt = (font)load(typeof(font), Path.Combine(style_fi.DirectoryName, rs.fonts.path, f.file));

                if (fnt != null && last_input.Length > 0)
                {
                    PictureBox p = new PictureBox();
                    p.Dock = DockStyle.Fill;
                    p.BackColor = System.Drawing.Color.Transparent;
                    p.MouseDown += new MouseEventHandler(pictureBox_MouseDown);
                    p.MouseUp += new MouseEventHandler(pictureBox_MouseUp);
                    p.MouseMove += new MouseEventHandler(pictureBox_MouseMove);

                    Control c = pictureBox1;
                    while (c.Controls.Count > 0) c = c.Controls[0];
                    c.Controls.Add(p);

                    int px = 0;
                    Chr lChar = null;
                    // Each code-page-1251 byte is used directly as the glyph id. The bitmap is as
                    // tall as fnt.info.size, and its width comes from bm_get_string_xsize, which
                    // follows the same offset steps as this loop.
                    Encoding in_enc = Encoding.GetEncoding(1251);
                    Bitmap bmp = new Bitmap(bm_get_string_xsize(fnt, in_enc.GetBytes(last_input)), fnt.info.size);
                    foreach (byte c2 /* table codes in_enc */ in in_enc.GetBytes(last_input))
                    {
                        Chr print_char = fnt.chars.chr[getChrPosition(fnt, c2/* table codes fnt */)];
                        if (lChar != null) px += getKerningPixels(fnt, lChar, print_char);
                        else px -= print_char.xoffset;
                        // The glyph's page image is read from disk for every character. The glyph
                        // is drawn at px + xoffset and yoffset from its source rectangle on that
                        // page.
                        using (Graphics g = Graphics.FromImage(bmp))
                            g.DrawImage(System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(
                                Path.Combine(style_fi.DirectoryName, rs.fonts.path, fnt.pages.page[print_char.page].file)))),
                                    new Rectangle(px + print_char.xoffset, print_char.yoffset, print_char.width, print_char.height),
                                    new Rectangle(print_char.x, print_char.y, print_char.width, print_char.height), GraphicsUnit.Pixel);
                        px += print_char.xadvance;
                        lChar = print_char;
                    }
                    p.Tag = bmp;
                    picBoxDraw(p, 0, 0);
                }
            }
        }
        #endregion

        #region Elements
        /// <summary>
        /// New elements take the current count as id before it is incremented, so ids equal array
        /// positions. Example: count 3 gives id 3 and count becomes 4. A null data array is treated
        /// as empty.
        /// </summary>
        void AddElement<T>(elements<T> a, T e)
        {
            (e as element).id = a.count++;
            a.data = (a.data ?? Enumerable.Empty<T>()).Concat(Enumerable.Repeat(e, 1)).ToArray();
        }
        /// <summary>
        /// Sets the element's file name, then appends it.
        /// </summary>
        void AddFsElement<T>(fselements<T> a, T e, string file)
        {
            (e as fselement).file = file;
            AddElement<T>(a, e);
        }
        /// <summary>
        /// Links the element to the owner id l, then appends it.
        /// </summary>
        void AddLinkElement<T>(elements<T> a, T e, int l)
        {
            (e as linkelement).link = l;
            AddElement<T>(a, e);
        }
        /// <summary>
        /// Swaps the element at pos with the last one and fixes both ids so each still equals its
        /// index. Example: [a0,b1,c2] with pos 0 gives [c0,b1,a2]. Callers then drop the last
        /// element with RemoveLastElement. Elements linked to the old last id must first be
        /// relinked with ReplaceElementsLink.
        /// </summary>
        void ElementMoveBack<T>(int pos, T[] a)
        {
            T moved = a[pos];
            a[pos] = a[a.Length - 1];
            (a[pos] as element).id = pos;
            (moved as element).id = a.Length - 1;
            a[a.Length - 1] = moved;
        }
        /// <summary>
        /// Decrements count and drops the element whose id equals the new count, which is the last
        /// one after ElementMoveBack.
        /// </summary>
        void RemoveLastElement<T>(elements<T> a)
        {
            a.count--;
            a.data = a.data.Where(v => (v as element).id != a.count).ToArray();
        }
        #endregion

        #region Sprites
        /// <summary>
        /// Loads the sprite file once and cuts out every icon linked to this image. Icons of other
        /// images are kept as records. Iteration runs over a copy of the array.
        /// </summary>
        IconsSplit Icons2Split(Image i)
        {
            System.Drawing.Image src = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(style_fi.DirectoryName, rs.images.path, i.file))));
            IconsSplit sp = new IconsSplit();
            sp.target = new List<Bitmap>();
            sp.other = new List<Icon>();
            if (rs.icons.icon != null)
            foreach (Icon ic in new List<Icon>(rs.icons.icon))
            {
                if (ic.img == i.id)
                {
                    Bitmap bmp = new Bitmap(ic.width, ic.height);
                    using (Graphics g = Graphics.FromImage(bmp))
                        g.DrawImage(src, new Rectangle(0, 0, ic.width, ic.height), new Rectangle(ic.x, ic.y, ic.width, ic.height), GraphicsUnit.Pixel);
                    sp.target.Add(bmp);
                }
                else sp.other.Add(ic);
            }
            return sp;
        }
        /// <summary>
        /// Packs the bitmaps into a new sprite, then gives each new icon the lowest free id and
        /// inserts it at that index. Example: other ids [0,2,3] give the first new icon id 1,
        /// making [0,1,2,3], and the next icon id 4, appended at the end. Ids stay equal to
        /// positions only if other was already in id order.
        /// </summary>
        void Split2Icons(IconsSplit sp, Image im)
        {
            List<Icon> icons = Icons2Image(im, sp.target);
            int id = 0;
            foreach (Icon ic in icons)
            {
                while (id < sp.other.Count && sp.other[id].id == id) id++; // first free id
                ic.id = id;
                sp.other.Insert(id, ic);
            }
            rs.icons.icon = sp.other.ToArray();
            rs.icons.count = sp.other.Count;
        }
        /// <summary>
        /// With no bitmaps, the sprite file is deleted and no icons are returned. Otherwise the
        /// packer places every bitmap, the image takes the packed size, and each bitmap is drawn at
        /// its position. Bitmaps are drawn in their original order so the returned icons line up
        /// with the input list. The result is saved as a 32-bit ARGB PNG, which keeps transparency.
        /// </summary>
        List<Icon> Icons2Image(Image i, List<Bitmap> lb)
        {
            List<Icon> icons = new List<Icon>();
            string file = Path.Combine(style_fi.DirectoryName, rs.images.path, i.file);
            if (lb.Count == 0)
            {
                File.Delete(file);
                return icons;
            }
            ICanvas canvas = new Canvas();
            IMapper<Sprite> mapper = new MapperOptimalEfficiency<Sprite>(canvas);
            List<ImageInfo> infos = new List<ImageInfo>();
            foreach (Bitmap b in lb) infos.Add(new ImageInfo(b, lb.IndexOf(b)));
            Sprite sprite = mapper.Mapping(infos);
            i.width = sprite.Width;
            i.height = sprite.Height;
            Bitmap bmp = new Bitmap(i.width, i.height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
                foreach (IMappedImageInfo o in sprite.MappedImages.OrderBy(m => (m.ImageInfo as ImageInfo).idx))
                {
                    Point p = new Point(o.X, o.Y);
                    Icon ic = new Icon(p.X, p.Y, o.ImageInfo.Width, o.ImageInfo.Height);
                    ic.img = i.id;
                    icons.Add(ic);
                    g.DrawImage((o.ImageInfo as ImageInfo).bitmap, new Rectangle(p.X, p.Y, o.ImageInfo.Width, o.ImageInfo.Height), new Rectangle(0, 0, o.ImageInfo.Width, o.ImageInfo.Height), GraphicsUnit.Pixel);
                }
            bmp.Save(file, ImageFormat.Png);
            return icons;
        }
        #endregion

        #region DragDrop
        /// <summary>
        /// Only file drops are accepted, as copies.
        /// </summary>
        void treeView1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;
            else e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// The node under the drop point decides the kind of import. For a failing file, break
        /// skips the remaining dropped files; a failing font page returns instead. Each successful
        /// import saves all three files and rebuilds the children of that node.
        /// </summary>
        void treeView1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            string[] data = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            Point ee = ((TreeView)sender).PointToClient(new Point(e.X, e.Y));
            TreeNode n = ((TreeView)sender).GetNodeAt(ee);
            if (n == null) return;

            foreach (string i in data)
            {
                // Converts any readable audio file to a 44100 Hz, 8-bit, mono WAV with the same
                // base name in the sounds folder.
                if (n.Tag is Sounds)
                {
                    FileInfo fi = new FileInfo(Path.ChangeExtension(i, ".wav"));
                    try
                    {
                        using (AudioFileReader rd = new AudioFileReader(i))
                        {
                            WaveFormat wf = new WaveFormat(44100, 8, 1);
                            using (MediaFoundationResampler resampler = new MediaFoundationResampler(rd, wf))
                                WaveFileWriter.CreateWaveFile(Path.Combine(style_fi.DirectoryName, rs.sounds.path, fi.Name), resampler);
                        }
                    }
                    catch { break; }
                    AddFsElement<Sound>(rs.sounds, new Sound(), fi.Name);
                    SaveStyle();
                    n.Nodes.Clear();
                    Tree_FillSounds(n);
                }

                // Re-encodes the picture as JPEG under a .jpg name and records its width and
                // height.
                if (n.Tag is Images)
                {
                    FileInfo fi = new FileInfo(Path.ChangeExtension(i, ".jpg"));
                    System.Drawing.Image img;
                    try
                    {
                        img = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(i)));
                        img.Save(Path.Combine(style_fi.DirectoryName, rs.images.path, fi.Name), ImageFormat.Jpeg);
                    }
                    catch { break; }
                    AddFsElement<Image>(rs.images, new Image(img.Width, img.Height), fi.Name);
                    SaveStyle();
                    n.Nodes.Clear();
                    Tree_FillImages(n);
                }

                // Adds the dropped picture as a new icon of this image. Existing icons are cut
                // out, the new bitmap is appended, and everything is repacked into a PNG sprite.
                // The file name and the node label switch to the .png name.
                if (n.Tag is Image)
                {
                    Image img = (Image)n.Tag;

                    IconsSplit sp = Icons2Split(img);

                    try // is this image
                    {
                        sp.target.Add(new Bitmap(System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(i)))));
                    }
                    catch { break; /* not image */ }
                    FileInfo fi = new FileInfo(Path.ChangeExtension(img.file, ".png"));
                    n.Text = n.Text.Replace(img.file, fi.Name);
                    img.file = fi.Name;
                    Split2Icons(sp, img);
                    SaveStyle();
                    n.Nodes.Clear();
                    Tree_FillIcons(n);
                }

                // Copies the file as .txt and adds one Str per line. The strings are linked to
                // rs.texts.count, the id that AddFsElement gives the Text added right after them.
                if (n.Tag is Texts)
                {
                    FileInfo fi = new FileInfo(Path.ChangeExtension(i, ".txt"));
                    string[] strs;
                    try { strs = File.ReadAllLines(i, Encoding.Default); }
                    catch { break; /* not text */ }
                    File.WriteAllLines(Path.Combine(style_fi.DirectoryName, rs.texts.path, fi.Name), strs, Encoding.Default);
                    int line = 0;
                    foreach(string str in strs) AddLinkElement<Str>(rs.strings, new Str(line++), rs.texts.count); // index from 0
                    AddFsElement<Text>(rs.texts, new Text(), fi.Name);
                    SaveStyle();
                    n.Nodes.Clear();
                    Tree_FillTexts(n);
                }

                // Appends the lines to this text file. New strings continue numbering from the
                // node's current child count.
                if (n.Tag is Text)
                {
                    Text tr = (Text)n.Tag;
                    string[] strs;
                    try { strs = File.ReadAllLines(i, Encoding.Default); }
                    catch { break; /* not text */ }
                    File.AppendAllLines(Path.Combine(style_fi.DirectoryName, rs.texts.path, tr.file), strs, Encoding.Default);
                    int line = n.Nodes.Count;
                    foreach (string str in strs) AddLinkElement<Str>(rs.strings, new Str(line++), tr.id);
                    SaveStyle();
                    n.Nodes.Clear();
                    Tree_FillStrings(n);
                }

                // The dropped file must parse as a font with at least one page. Each page image is
                // read from the dropped file's folder and saved as a 32-bit ARGB PNG under the
                // page's file name in the fonts folder. The font XML is then rewritten with a .fnt
                // name.
                if (n.Tag is Fonts)
                {
                    FileInfo fi = new FileInfo(Path.ChangeExtension(i, ".fnt"));
                    // Is this font
                    font fnt = (font)load(typeof(font), i);
                    if (fnt == null || fnt.common.pages == 0) break;

                    foreach (Page p in fnt.pages.page)
                    {
                        // Is this font image
                        try
                        {
                            System.Drawing.Image src = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(fi.DirectoryName, p.file))));
                            Bitmap dst = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);
                            using (Graphics g = Graphics.FromImage(dst)) g.DrawImage(src, new Point(0, 0));
                            dst.Save(Path.Combine(style_fi.DirectoryName, rs.fonts.path, p.file), ImageFormat.Png);
                        }
                        catch { return; /* Not image file */ }
                    }

                    save(fnt, Path.Combine(style_fi.DirectoryName, rs.fonts.path, fi.Name));
                    AddFsElement<Font>(rs.fonts, new Font(), fi.Name);
                    SaveStyle();
                    n.Nodes.Clear();
                    Tree_FillFonts(n);
                }
            }
        }
        #endregion

        #region DisplayEmul

        /// <summary>
        /// The bitmap is square, with the width as its side, so both a landscape WxH and a portrait
        /// HxW dashed rectangle fit. Example: 480x272 gives a 480x480 bitmap. Nested previews draw
        /// over this image.
        /// </summary>
        void Draw_DisplayLimits()
        {
            Bitmap bmp = new Bitmap(display_XY[display_select].Width, display_XY[display_select].Width);
            Graphics g = Graphics.FromImage(bmp);
            Pen pen = new Pen(Brushes.Red, 2);
            pen.DashStyle = DashStyle.Dash;
            g.DrawRectangle(pen, 0, 0, display_XY[display_select].Width, display_XY[display_select].Height);
            g.DrawRectangle(pen, 0, 0, display_XY[display_select].Height, display_XY[display_select].Width);
            pictureBox1.Image = bmp;

        }
        /// <summary>
        /// Advances to the next display and wraps to 0 after the last.
        /// </summary>
        void выбратьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (++display_select >= display_type.Length) display_select = 0;
            this.Text = style_fi.FullName + " :: " + display_type[display_select];
            Draw_DisplayLimits();
        }
        #endregion

        #region MoveNode
        /// <summary>
        /// Relinks every element pointing at from so it points at to. Callers run it before
        /// ElementMoveBack moves the last owner into the removed owner's slot and id.
        /// </summary>
        void ReplaceElementsLink<T>(T[] a, int from, int to)
        {
            foreach (T e in a) if ((e as linkelement).link == from) (e as linkelement).link = to;
        }
        /// <summary>
        /// Drags a node out as files. A Move result removes the element from the model. AllowDrop
        /// is off during the drag so the tree ignores its own drag. DoDragDrop returns only when
        /// the drop ends, and AllowDrop is restored after that.
        /// </summary>
        void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            (sender as TreeView).AllowDrop = false;
            TreeNode tn = (TreeNode)e.Item;
            string[] data;
            if (tn.Tag is Sound)
            {
                data = new string[] { Path.Combine(style_fi.DirectoryName, rs.sounds.path, (tn.Tag as Sound).file) };
                if(DoDragDrop(new System.Windows.Forms.DataObject(DataFormats.FileDrop, data), DragDropEffects.Move).HasFlag(DragDropEffects.Move))
                { TreeNode n = tn.Parent; ElementMoveBack<Sound>((tn.Tag as Sound).id, rs.sounds.sound); RemoveLastElement<Sound>(rs.sounds); SaveStyle(); n.Nodes.Clear(); Tree_FillSounds(n); }
            }

            // Icons linked to the last image are relinked to the removed image's id, because the
            // swap gives that image the removed id.
            if(tn.Tag is Image && tn.Nodes.Count == 0) // only normal image without sprite
            {
                Image img = (Image)tn.Tag; // images have links with icons!
                data = new string[] { Path.Combine(style_fi.DirectoryName, rs.images.path, img.file) };
                if(DoDragDrop(new System.Windows.Forms.DataObject(DataFormats.FileDrop, data), DragDropEffects.Move).HasFlag(DragDropEffects.Move))
                { TreeNode n = tn.Parent; if (rs.icons.icon != null) ReplaceElementsLink<Icon>(rs.icons.icon, rs.images.image[rs.images.image.Length - 1].id, img.id); ElementMoveBack<Image>(img.id, rs.images.image); RemoveLastElement<Image>(rs.images); SaveStyle(); n.Nodes.Clear(); Tree_FillImages(n); }
            }

            // The icon bitmap is exported as name_index.png. The icon record is first moved to the
            // end of the icon array, so its bitmap is the last in sp.target. The two reversals
            // take it off the list and leave the others in order. This swap happens before the
            // drag result is known.
            if(tn.Tag is Icon && File.Exists(Tree_fseGetFileName(tn.Parent)))
            {
                TreeNode pn = tn.Parent; // root node to refill icons
                Image img = (Image)pn.Tag; // root node image
                int idx = pn.Nodes.IndexOf(tn); // sprite num
                data = new string[] { Path.Combine(style_fi.DirectoryName, rs.images.path, Path.GetFileNameWithoutExtension( img.file ) + "_" + idx.ToString() + ".png") };

                ElementMoveBack<Icon>((tn.Tag as Icon).id, rs.icons.icon);
                IconsSplit sp = Icons2Split(img);
                sp.target.Reverse(); // move first node to last position
                sp.target[0].Save(data[0]); // save it for copy/move out
                sp.target.RemoveAt(0);
                sp.target.Reverse(); // return normal order

                if(DoDragDrop(new System.Windows.Forms.DataObject(DataFormats.FileDrop, data), DragDropEffects.Move).HasFlag(DragDropEffects.Move))
                {
                    Split2Icons(sp, img);
                    TreeNode n = pn.Parent; // Parent node of root
                    // With the image's only icon gone, Icons2Image has already deleted the sprite
                    // file, so the image record is removed as well.
                    if (pn.Nodes.Count == 1) // last sprite
                    {
                        ReplaceElementsLink<Icon>(rs.icons.icon, rs.images.image[rs.images.image.Length-1].id, img.id);

                        ElementMoveBack<Image>(img.id, rs.images.image);
                        RemoveLastElement<Image>(rs.images);
                    }
                    
                    SaveStyle();
                    n.Nodes.Clear();
                    Tree_FillImages(n);
                }
            }

            // Exports the line as name_line.txt. On a move, the file's last line fills the gap,
            // and the Str that pointed at the last line is given the freed line index, mirroring
            // the swap-with-last used for elements.
            if(tn.Tag is Str && File.Exists(Tree_fseGetFileName(tn.Parent)))
            {
                TreeNode pn = tn.Parent;
                Text txt = (Text)pn.Tag;
                Str str = (Str)tn.Tag;

                string[] slna = File.ReadAllLines(Path.Combine(style_fi.DirectoryName, rs.texts.path, txt.file),Encoding.Default); // text lines
                data = new string[] { Path.Combine(style_fi.DirectoryName, rs.texts.path, Path.GetFileNameWithoutExtension(txt.file) + "_" + str.line.ToString() + ".txt") };
                File.WriteAllText(data[0], slna[str.line], Encoding.Default);

                if(DoDragDrop(new System.Windows.Forms.DataObject(DataFormats.FileDrop, data), DragDropEffects.Move).HasFlag(DragDropEffects.Move))
                {
                    foreach(Str tstr in rs.strings.str)
                        if ( tstr.text == txt.id && tstr.line == slna.Length - 1 ) { tstr.line = str.line; break; }
                    slna[str.line] = slna[slna.Length - 1]; Array.Resize(ref slna, slna.Length - 1);
                    ElementMoveBack<Str>(str.id, rs.strings.str);
                    RemoveLastElement<Str>(rs.strings);
                    // If this was the file's only string, the text file is deleted and its Text
                    // record is removed, with strings of the last text relinked first.
                    if (pn.Nodes.Count == 1) // last string
                    {
                        File.Delete(Path.Combine(style_fi.DirectoryName, rs.texts.path, txt.file));
                        ReplaceElementsLink<Str>(rs.strings.str, rs.texts.text[rs.texts.text.Length - 1].id, txt.id);
                        ElementMoveBack<Text>(txt.id, rs.texts.text);
                        RemoveLastElement<Text>(rs.texts);
                    }
                    else File.WriteAllLines(Path.Combine(style_fi.DirectoryName, rs.texts.path, txt.file), slna, Encoding.Default);

                    TreeNode n = pn.Parent;
                    SaveStyle();
                    n.Nodes.Clear();

                    Tree_FillTexts(n);
                }
            }


            // A font drags out as its XML file plus every page image it lists.
            if(tn.Tag is Font)
            {
                List<string> dd = new List<string>(); // font file and its pages
                dd.Add(Path.Combine(style_fi.DirectoryName, rs.fonts.path, (tn.Tag as Font).file));
                font fnt = (font)load(typeof(font), dd[0]);
                if (fnt != null) foreach (Page p in fnt.pages.page) dd.Add(Path.Combine(style_fi.DirectoryName, rs.fonts.path, p.file));
                if(DoDragDrop(new System.Windows.Forms.DataObject(DataFormats.FileDrop, dd.ToArray()), DragDropEffects.Move).HasFlag(DragDropEffects.Move))
                { TreeNode n = tn.Parent; ElementMoveBack<Font>((tn.Tag as Font).id, rs.fonts.font); RemoveLastElement<Font>(rs.fonts); SaveStyle(); n.Nodes.Clear(); Tree_FillFonts(n); }
            }
            (sender as TreeView).AllowDrop = true;
        }
        #endregion

        #region MoveIcons
        /// <summary>
        /// The object sits at the bottom-right of pb.Image, because picBoxDraw sizes the image as
        /// offset plus object size.
        /// </summary>
        Rectangle picBoxGetRect(PictureBox pb)
        {
            Bitmap obj = (Bitmap)pb.Tag;
            return new Rectangle(pb.Image.Width - obj.Width, pb.Image.Height - obj.Height, obj.Width, obj.Height);
        }

        /// <summary>
        /// Draws the frame twice, white and then black, with the dash offset equal to the dash
        /// length, so the black dashes fill the white gaps. The rectangle is shrunk by the pen
        /// width so its right and bottom edges fall inside the image. The next picBoxDraw replaces
        /// the image and so removes the frame.
        /// </summary>
        void picBoxDrawSelection(PictureBox pb)
        {
            Graphics g = Graphics.FromImage(pb.Image);
            Pen pen = new Pen(Brushes.White);
            pen.DashPattern = new float[] { 3, 3 };
            Rectangle obj_r = picBoxGetRect(pb);

            obj_r.Width = obj_r.Width - (int)pen.Width;
            obj_r.Height = obj_r.Height - (int)pen.Width;

            g.DrawRectangle(pen, obj_r);

            pen.Brush = Brushes.Black;
            pen.DashOffset = pen.DashPattern[0];

            g.DrawRectangle(pen, obj_r);

            pb.Invalidate();
        }

        /// <summary>
        /// The click reaches the topmost nested box. The loop walks up through parents whose Tag is
        /// a Bitmap until one's object contains the point, and selects that box.
        /// </summary>
        void pictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
                while (pb.Tag is Bitmap)
                {
                    if (picBoxGetRect(pb).Contains(new Point(e.X, e.Y)))
                    {
                        picBoxDrawSelection(pb);

                        Rectangle pbr = picBoxGetRect(pb);

                        // Moving the cursor to the object's top-left makes later MouseMove
                        // coordinates equal to the new top-left position.
                        Cursor.Position = pb.PointToScreen(new Point(pbr.X, pbr.Y));
                        Cursor.Current = Cursors.Cross;
                        toolStripStatusLabel1.Text = string.Format("Min X{0}:Y{1}; Cen X{2}:Y{3}; Max X{4}:Y{5}", pbr.X, pbr.Y, pbr.X + pbr.Width/2, pbr.Y + pbr.Height/2, pbr.X + pbr.Width, pbr.Y + pbr.Height);

                        picture_select = pb;
                        return;
                    }
                    pb = (PictureBox)pb.Parent;
                }
        }
        /// <summary>
        /// Redraws the object at its current offset without the selection frame and ends the drag.
        /// </summary>
        void pictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (picture_select != null)
            {
                Rectangle r = picBoxGetRect(picture_select);
                picBoxDraw(picture_select, r.X, r.Y);
                picture_select = null;
                Cursor.Current = Cursors.Default;
            }
        }
        void pictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (picture_select != null)
            {
                // Example: an object 10 wide clamps x to at least -9, giving a 1-pixel-wide image.
                Bitmap obj = (Bitmap)picture_select.Tag; // a pixel of it stays, an empty bitmap can't be made
                picBoxDraw(picture_select, Math.Max(e.X, 1 - obj.Width), Math.Max(e.Y, 1 - obj.Height));
                picBoxDrawSelection(picture_select);


                Rectangle pbr = picBoxGetRect(picture_select);

                toolStripStatusLabel1.Text = string.Format("Min X{0}:Y{1}; Cen X{2}:Y{3}; Max X{4}:Y{5}", pbr.X, pbr.Y, pbr.X + pbr.Width / 2, pbr.Y + pbr.Height / 2, pbr.X + pbr.Width, pbr.Y + pbr.Height);

            }
        }
        #endregion

        #region TextBoxEdit
        /// <summary>
        /// Writes the handler source back when the box loses focus. Empty or whitespace-only text
        /// deletes the file. The box is then cleared, unbound and disabled until another handler is
        /// opened.
        /// </summary>
        void textBox1_Leave(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Tag is Handler)
            {
                Handler h = (Handler)tb.Tag;
                string tar_file = Path.Combine(style_fi.DirectoryName, pg.path, h.file);
                if (string.IsNullOrWhiteSpace(tb.Text)) File.Delete(tar_file);
                else File.WriteAllText(tar_file, tb.Text);
                tb.Text = "";
                tb.Tag = null;
                tb.Enabled = false;
            }
        }
        #endregion

        #region ClearPictureBox1
        /// <summary>
        /// Removes every nested preview. The display limits image of pictureBox1 stays.
        /// </summary>
        void очиститьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            pictureBox1.Controls.Clear();
        }
        #endregion

        #region SelectInvalidNodes
        /// <summary>
        /// Strikes out file nodes whose file is missing and underlines handlers whose file exists.
        /// All other nodes get no special font. DrawDefault lets the tree draw the text with
        /// NodeFont.
        /// </summary>
        void treeView1_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            System.Drawing.Font nf = null;
            string file = Tree_fseGetFileName(e.Node);
            if (file != null && !File.Exists(file))
                nf = new System.Drawing.Font(e.Node.TreeView.Font, FontStyle.Strikeout);
            else
            {
                file = Tree_hndGetFileName(e.Node);
                if (file != null && File.Exists(file))
                    nf = new System.Drawing.Font(e.Node.TreeView.Font, FontStyle.Underline);
            }
            if (!Equals(e.Node.NodeFont, nf)) e.Node.NodeFont = nf; // Mono repaints the tree on every set
            e.DrawDefault = true;
        }
        #endregion

        #region RecalcLayerGroups
        /// <summary>
        /// Scans every readable handler file for calls that take arg and returns the largest value
        /// found, or 0. Group s+1 is read because group 0 is the whole match. For example, "layer"
        /// is index 4 for number, so group 5 is read, and index 3 for icon, so group 4. A value
        /// that is not a number shows a message and returns 0.
        /// </summary>
        int Func_getMaxArg(string arg)
        {
            int m = 0;
            foreach(Handler h in pg.handler)
            {
                string hn;
                try { hn = File.ReadAllText(Path.Combine(style_fi.DirectoryName, pg.path, h.file)); } catch { continue; }
                foreach (func f in call_funcs)
                {
                    int s = f.args.IndexOf(arg);
                    if (s >= 0)
                    {
                        Regex r = new Regex(f.get_full_regex(), RegexOptions.IgnoreCase);
                        foreach (Match v in r.Matches(hn))
                            try { m = Math.Max(m, Convert.ToInt32(v.Groups[s+1].Value)); }
                            catch { MessageBox.Show(String.Format("Используйте цифры в качестве аргумента {0}. Автоматический подсчет невозможен из-за {1}", arg, v.Value)); return 0; }
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Counts are the highest index plus one, since indices start at 0. Example: a highest
        /// layer of 2 gives 3 layers. A result of 0 leaves the stored count unchanged.
        /// </summary>
        void слоиИГруппыToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int m;
            if ((m = Func_getMaxArg("layer")) != 0) pg.layers = m + 1;
            if ((m = Func_getMaxArg("group")) != 0) pg.groups = m + 1;

            toolStripStatusLabel2.Text = string.Format("Layers = {0}, Groups = {1}", pg.layers, pg.groups);
            SaveStyle();
        }
        #endregion

        #region FunctionTip
        /// <summary>
        /// One-shot timer. It finds the character under the cursor and the call name whose match
        /// covers it. toolTip1.Tag remembers the shown func, so the tooltip is not reopened while
        /// the cursor stays on the same call. The tip is placed one line below the match's top:
        /// font height times (1 + descent/em). Example: height 13 and a ratio of 0.25 give
        /// round(16.25) = 16 pixels.
        /// </summary>
        void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            int i = textBox1.GetCharIndexFromPosition(textBox1.PointToClient(Cursor.Position));
            foreach (func f in call_funcs)
            {
                Regex r = new Regex(f.get_name_regex(), RegexOptions.IgnoreCase);
                foreach (Match v in r.Matches(textBox1.Text))
                    if (v.Index <= i && i <= v.Index + v.Length)
                    {
                        if (!(toolTip1.Tag == f))
                        {
                            toolTip1.Tag = f;
                            Point t = textBox1.GetPositionFromCharIndex(v.Index);
                            float d = textBox1.Font.FontFamily.GetCellDescent(textBox1.Font.Style);
                            float h = textBox1.Font.FontFamily.GetEmHeight(textBox1.Font.Style);
                            t.Y += (int)Math.Round((1 + d / h) * textBox1.Font.Height);
                            toolTip1.Show(f.get_fullTip(), textBox1, t);
                        }
                        return;
                    }
            }
            toolTip1.Hide(textBox1);
            toolTip1.Tag = null;
        }

        /// <summary>
        /// The 500 ms timer restarts only after the mouse leaves the hover rectangle around the
        /// last restart point. The tip therefore appears after the mouse rests.
        /// </summary>
        void textBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if((Math.Abs(e.X-mtip.X) > SystemInformation.MouseHoverSize.Width || Math.Abs(e.Y-mtip.Y) > SystemInformation.MouseHoverSize.Height))
            {
                timer1.Stop();
                mtip = new Point(e.X, e.Y);
                timer1.Start();

            }
        }
        /// <summary>
        /// Paste inserts the call name at the caret and replaces any selection.
        /// </summary>
        void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            func f = e.ClickedItem.Tag as func;
            textBox1.Paste(f.name);
        }

        #endregion
    }
}
