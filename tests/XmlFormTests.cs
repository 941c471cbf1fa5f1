/*
 * Tests how XmlForm turns form XML into WinForms controls and back. LoadXml reads a file or an
 * XmlReader and builds a control for each element. It registers named controls in htControls and
 * fn bodies in htFunctions, and it collects problems in Error rather than failing. Property tests
 * cover colours, fonts, sizes in percent of the primary screen and layout, and child elements fill
 * tabs, splits, trees and combos. SaveXml writes a file that LoadXml reads back, LoadXmlControl
 * builds one control tree from a string, and bad files either return false or throw.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace XmlWin.Tests
{
    public class XmlFormTests : ProgramTest
    {
        [Fact]
        public void LoadXmlBuildsTheControlsWithTheirTexts()
        {
            // On an input, value fills the text just as text does on the other elements.
            XmlForm form = Load("<form text='Hello'><label name='lbl' text='Name'/><input name='who' value='Eva'/><button name='btn' text='Greet'/></form>");
            Assert.Equal("Hello", form.Text);
            Assert.IsType<Label>(form.htControls["lbl"]);
            Assert.Equal("Name", ((Control)form.htControls["lbl"]).Text);
            Assert.Equal("Eva", ((Controls.TextBoxEx)form.htControls["who"]).Text);
            Assert.Equal("Greet", ((Button)form.htControls["btn"]).Text);
        }

        [Fact]
        public void EveryElementTypeIsBuiltAndUnknownOnesAreLogged()
        {
            XmlForm form = new XmlForm();
            // Names a to w follow the same order as the types array below, so the loop checks each
            // type by letter; f1 is a function and z only carries an unknown attribute.
            Assert.True(form.LoadXml(Write("all.form.xml", @"<form>
  <text name='a'/><int name='b'/><num name='c'/><edit name='d'/><button name='e'/><check name='f'/>
  <radio name='g'/><combo name='h'><item text='A'/></combo><label name='i'/><date name='j'/>
  <progres name='k'/><image name='l'/><tab name='m'><page name='n'/></tab><group name='o'/>
  <split name='p'/><panel name='q'/><list name='r'/><grid name='s'/><tree name='t'/><toolbar name='u'/>
  <toolstrip name='v'><tsbutton/><tsinput/><tscombo/><tslabel/><tssep/></toolstrip>
  <fn name='f1'>x = 1</fn><blink name='w'/><label name='z' blinking='yes'/>
</form>")));
            // text and edit both build TextBoxEx, edit with Multiline set. The last entry shows
            // that the unknown blink element still yields a plain Control under its name.
            Type[] types = { typeof(Controls.TextBoxEx), typeof(Controls.TextBoxExInt), typeof(Controls.TextBoxExNum),
                typeof(Controls.TextBoxEx), typeof(Button), typeof(CheckBox), typeof(RadioButton), typeof(ComboBox),
                typeof(Label), typeof(DateTimePicker), typeof(ProgressBar), typeof(PictureBox), typeof(TabControl),
                typeof(TabPage), typeof(GroupBox), typeof(SplitContainer), typeof(Panel), typeof(ListView),
                typeof(DataGridView), typeof(TreeView), typeof(ToolBar), typeof(ToolStrip), typeof(Control) };
            for (int i = 0; i < types.Length; i++)
                Assert.IsType(types[i], form.htControls[((char)('a' + i)).ToString()]);
            Assert.True(((Controls.TextBoxEx)form.htControls["d"]).Multiline);
            Assert.Equal(new[] { typeof(ToolStripButton), typeof(ToolStripTextBox), typeof(ToolStripComboBox), typeof(ToolStripLabel), typeof(ToolStripSeparator) },
                Array.ConvertAll(new object[] { 0, 1, 2, 3, 4 }, n => ((ToolStrip)form.htControls["v"]).Items[(int)n].GetType()));
            // A function body is stored as its raw script text.
            Assert.Equal("x = 1", form.htFunctions["f1"]);
            // Unknown elements and attributes are logged in Error in upper case but do not make
            // LoadXml fail.
            Assert.Contains("Neznámý typ ovládacího prvku: BLINK", form.Error);
            Assert.Contains("Neznámá vlastnost: BLINKING", form.Error);
        }

        [Fact]
        public void PropertiesReadColoursFontsPercentSizesAndLayout()
        {
            // Colours come as a name, as #rrggbb or as a bracketed triple. Percent values are
            // taken of the primary screen width, and f and 0 both read as false.
            XmlForm form = Load(@"<form><label name='a' backcolor='red' forecolor='#10A0ff' font='Serif;12;b;i'
  x='10%' y='20' w='50%' anchor='top, right' cursor='hand' enabled='f' visible='0' tabindex='3'/>
  <panel name='b' backcolor='(300, 50%, 7)' dock='fill'/></form>");
            Control a = (Control)form.htControls["a"], b = (Control)form.htControls["b"];
            int screen = Screen.PrimaryScreen.Bounds.Width;
            Assert.Equal(Color.Red, a.BackColor);
            Assert.Equal(Color.FromArgb(0x10, 0xA0, 0xFF), a.ForeColor);
            // In the triple 300 becomes 255, and 50% of 255 gives 127.
            Assert.Equal(Color.FromArgb(255, 127, 7), b.BackColor);
            // GetControlProperty returns a named colour by its name and any other colour as a
            // triple.
            Assert.Equal("red", form.GetControlProperty(a, "backcolor"));
            Assert.Equal("(16,160,255)", form.GetControlProperty(a, "forecolor"));
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, a.Font.Style);
            Assert.Equal(12f, a.Font.Size);
            // x is 10% of the screen width while y stays in pixels.
            Assert.Equal(new Point(10 * screen / 100, 20), a.Location);
            Assert.Equal(50 * screen / 100, a.Width);
            Assert.Equal(AnchorStyles.Top | AnchorStyles.Right, a.Anchor);
            Assert.Equal(Cursors.Hand, a.Cursor);
            Assert.False(a.Enabled);
            Assert.False(a.Visible);
            Assert.Equal(3, a.TabIndex);
            Assert.Equal(DockStyle.Fill, b.Dock);
            Assert.Equal("", form.Error);
            // SetControlProperty also logs an unknown colour name in Error instead of throwing.
            form.SetControlProperty(a, "backcolor", "chartreuse");
            Assert.Contains("Neznámý název barvy: CHARTREUSE", form.Error);
        }

        [Fact]
        public void TabSplitAndTreeAreFilledFromTheirChildren()
        {
            // Tab pages come from page children, and selectedindex picks the second. The contents
            // of each panel child land in Panel1 and Panel2 in order. Nested node elements become
            // child nodes, a node without text shows its name, and expand opens the node.
            XmlForm form = Load(@"<form>
  <tab name='t' selectedindex='1'><page text='A'/><page text='B'/></tab>
  <split name='s'><panel><label name='l1'/></panel><panel><label name='l2'/></panel></split>
  <tree name='tr'><node text='A' expand='true'><node name='B'/></node><node text='C'/></tree>
</form>");
            TabControl tab = (TabControl)form.htControls["t"];
            Assert.Equal(2, tab.TabCount);
            Assert.Equal(1, tab.SelectedIndex);
            SplitContainer split = (SplitContainer)form.htControls["s"];
            Assert.Same(form.htControls["l1"], Assert.Single(split.Panel1.Controls.Cast<Control>()));
            Assert.Same(form.htControls["l2"], Assert.Single(split.Panel2.Controls.Cast<Control>()));
            TreeView tree = (TreeView)form.htControls["tr"];
            Assert.Equal(2, tree.Nodes.Count);
            Assert.True(tree.Nodes[0].IsExpanded);
            Assert.Equal("B", tree.Nodes[0].Nodes[0].Text);
            Assert.Equal("C", tree.Nodes[1].Text);
            Assert.Equal("", form.Error);
        }

        [Fact]
        public void ComboValueReadsAndSelectsTheItemValue()
        {
            XmlForm form = Load("<form><combo name='c'><item text='A' value='1'/><item text='B' value='2'/></combo></form>");
            ComboBox combo = (ComboBox)form.htControls["c"];
            combo.SelectedIndex = 1;
            // value on a combo reads the selected item's value, and setting it selects the item
            // whose value matches.
            Assert.Equal("2", Run(form, "x = c.value", "x"));
            Run(form, "c.value = '1'", "x");
            Assert.Equal("A", combo.Text);
        }

        [Fact]
        public void SaveXmlWritesAFormThatLoadsBack()
        {
            // SaveXml cannot write the group; it logs that in Error and still returns true, so the
            // reloaded form has no g.
            XmlForm form = Load("<form text='S'><label name='l' text='L' x='5' y='6' w='70' h='20' backcolor='blue'/><input name='i' text='t' uppercase='true'/><check name='c' checked='true'/><group name='g'/></form>");
            string saved = Path.Combine(Dir, "saved.form.xml");
            Assert.True(form.SaveXml(saved));
            Assert.Contains("Neznámý typ ovládacího prvku g", form.Error);

            XmlForm back = new XmlForm();
            Assert.True(back.LoadXml(saved), back.Error);
            Control l = (Control)back.htControls["l"];
            // Bounds, text and colour survive the round trip, as do uppercase and checked.
            Assert.Equal(new Rectangle(5, 6, 70, 20), l.Bounds);
            Assert.Equal("L", l.Text);
            Assert.Equal(Color.Blue, l.BackColor);
            Assert.True(((Controls.TextBoxEx)back.htControls["i"]).UpperCase);
            Assert.Equal("t", ((Control)back.htControls["i"]).Text);
            Assert.True(((CheckBox)back.htControls["c"]).Checked);
            Assert.Null(back.htControls["g"]);
        }

        [Fact]
        public void LoadXmlControlBuildsOneControlTree()
        {
            XmlForm form = new XmlForm();
            // The code element is skipped without an error, and only the group becomes a child of
            // the panel.
            Control panel = form.LoadXmlControl("<panel name='p'><code><x/></code><group name='g'><button name='b' text='B'/></group></panel>");
            Assert.IsType<Panel>(panel);
            Control group = Assert.Single(panel.Controls.Cast<Control>());
            Assert.Equal("g", group.Name);
            Assert.Equal("B", Assert.Single(group.Controls.Cast<Control>()).Text);
            Assert.Equal("", form.Error);

            // Combos, trees and toolstrips built alone still get their items, nodes and buttons.
            Assert.Equal("A", Assert.IsType<ComboBox>(form.LoadXmlControl("<combo><item text='A' value='1'/></combo>")).Items[0].ToString());
            Assert.Equal("A", Assert.IsType<TreeView>(form.LoadXmlControl("<tree><node text='A'/></tree>")).Nodes[0].Text);
            Assert.Equal("T", Assert.IsType<ToolStrip>(form.LoadXmlControl("<toolstrip><tsbutton text='T'/></toolstrip>")).Items[0].Text);
        }

        [Fact]
        public void LoadErrorsAreReportedOrThrown()
        {
            XmlForm form = new XmlForm();
            // A missing file returns false with a not-found message, and a root element other than
            // form is refused.
            Assert.False(form.LoadXml(Path.Combine(Dir, "missing.form.xml")));
            Assert.Contains("Soubor nenalezen: ", form.Error);
            Assert.False(form.LoadXml(Write("no.form.xml", "<page/>")));
            Assert.Contains("Xml soubor neobsahuje form!", form.Error);
            // The flag chooses how malformed XML is handled: false logs the exception type in
            // Error and returns false, and true lets the XmlException propagate.
            Assert.False(form.LoadXml(XmlReader.Create(new StringReader("<form><label></form>")), false));
            Assert.Contains("XmlException", form.Error);
            Assert.Throws<XmlException>(() => form.LoadXml(XmlReader.Create(new StringReader("<form><label></form>")), true));
            // The same form can still load well-formed XML after the failed loads.
            Assert.True(form.LoadXml(XmlReader.Create(new StringReader("<form><label name='ok'/></form>")), true));
            Assert.NotNull(form.htControls["ok"]);
        }
    }
}
