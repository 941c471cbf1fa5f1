/*
 * Tests the main window: its toolbar images and the address history read from and saved to the ini
 * file in the app folder. It also covers opening form files typed into the address box over http
 * or as file addresses, and reopening the current address with a double-click on the toolbar. The
 * helpers find the toolbar and address box by their designer names.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace XmlWin.Tests
{
    public class MainFormTests : ProgramTest
    {
        static ToolStrip Bar(MainForm main) { return (ToolStrip)main.Controls["toolStrip1"]; }
        static ToolStripComboBox Url(MainForm main) { return (ToolStripComboBox)Bar(main).Items["tstURL"]; }

        static void Enter(MainForm main, string address)
        {
            Url(main).Text = address;
            // Enter is simulated by invoking the private KeyPress handler of the address box with
            // a carriage return.
            Call(main, "tstURL_KeyPress", Url(main), new KeyPressEventArgs('\r'));
        }

        [Fact]
        public void StartsWithToolbarImagesAndTheSavedHistory()
        {
            Write("dingo.ini", "URL=http://last.example/b.form.xml\nI=http://a.example/a.form.xml\nI=http://last.example/b.form.xml\n");
            MainForm main = ShowMain();
            Assert.NotNull(Bar(main).Items["tsbFile"].Image);
            Assert.NotNull(Bar(main).Items["tsbEdit"].Image);
            Assert.Equal("http://last.example/b.form.xml", Url(main).Text);
            Assert.Equal(new[] { "http://last.example/b.form.xml", "http://a.example/a.form.xml" },
                new[] { Url(main).Items[0].ToString(), Url(main).Items[1].ToString() });
        }

        [Fact]
        public void SavedHistoryComesBackInTheSameOrder()
        {
            MainForm main = ShowMain();
            // AddUrl puts each new address first, so after saving, a new MainForm reads the list
            // back as b then a.
            main.AddUrl("a");
            main.AddUrl("b");
            Assert.True(main.SaveCfg());
            using (MainForm again = new MainForm())
                Assert.Equal(new[] { "b", "a" }, Url(again).Items.Cast<object>().Select(o => o.ToString()));
        }

        [Fact]
        public void HistoryKeepsTwentyNewestWithoutRepeats()
        {
            MainForm main = ShowMain();
            // Twenty-five addresses overflow the twenty slots and drop u0 to u4. Adding u20 again
            // moves it to the top without a duplicate, so u24 is second and u5 is last.
            for (int i = 0; i < 25; i++) main.AddUrl("u" + i);
            main.AddUrl("u20");
            Assert.Equal(20, Url(main).Items.Count);
            Assert.Equal("u20", Url(main).Items[0].ToString());
            Assert.Equal("u24", Url(main).Items[1].ToString());
            Assert.Equal("u5", Url(main).Items[19].ToString());
        }

        [Fact]
        public void EnterOpensABareHostAddressOverHttpWithItsPicture()
        {
            new Bitmap(3, 2).Save(Path.Combine(Dir, "pic.png"));
            Write("a.form.xml", "<form x='40' y='30' onload=\"loaded = 'yes'\"><image name='img' src='pic.png'/></form>");
            string host = Serve(0);

            MainForm main = ShowMain();
            Enter(main, host + "a.form.xml");
            while (Program.DefImageBuffer.StillLoading()) Application.DoEvents();

            XmlForm form = (XmlForm)Assert.Single(main.MdiChildren);
            // The form's x and y attributes set its location inside the main window, and its
            // onload script has run.
            Assert.Equal(new Point(40, 30), form.Location);
            Assert.Equal("yes", Program.DefRunner.GetVar("loaded"));
            Assert.Equal(new Size(3, 2), ((PictureBox)form.htControls["img"]).Image.Size);
            Assert.Equal("http://" + host + "a.form.xml", Url(main).Items[0].ToString());
        }

        [Fact]
        public void FileAddressOpensOnEnterAndAgainOnDoubleClick()
        {
            string address = "file:///" + Write("b.form.xml", "<form text='B'/>");
            MainForm main = ShowMain();
            Enter(main, address);
            // Double-clicking the toolbar opens the address in the box again as a second child,
            // while the history keeps a single entry.
            Call(main, "toolStrip1_DoubleClick", Bar(main), EventArgs.Empty);
            Assert.Equal(2, main.MdiChildren.Length);
            Assert.All(main.MdiChildren, f => Assert.Equal("B", f.Text));
            Assert.Equal(address, Assert.Single(Url(main).Items.Cast<object>()).ToString());
        }
    }
}
