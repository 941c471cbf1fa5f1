using System.Windows.Forms;
using Xunit;

namespace XmlWin.Tests
{
    public class MainFormTests : ProgramTest
    {
        [Fact]
        public void StartsWithToolbarImagesAndTheSavedHistory()
        {
            Write("dingo.ini", "URL=http://last.example/b.form.xml\nI=http://a.example/a.form.xml\nI=http://last.example/b.form.xml\n");
            MainForm main = ShowMain();
            ToolStrip bar = (ToolStrip)main.Controls["toolStrip1"];
            Assert.NotNull(bar.Items["tsbFile"].Image);
            Assert.NotNull(bar.Items["tsbEdit"].Image);
            ToolStripComboBox url = (ToolStripComboBox)bar.Items["tstURL"];
            Assert.Equal("http://last.example/b.form.xml", url.Text);
            Assert.Equal(new[] { "http://last.example/b.form.xml", "http://a.example/a.form.xml" },
                new[] { url.Items[0].ToString(), url.Items[1].ToString() });
        }
    }
}
