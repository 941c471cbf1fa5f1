using System.Windows.Forms;
using Xunit;

namespace XmlWin.Tests
{
    public class XmlFormTests : ProgramTest
    {
        [Fact]
        public void LoadXmlBuildsTheControlsWithTheirTexts()
        {
            XmlForm form = Load("<form text='Hello'><label name='lbl' text='Name'/><input name='who' value='Eva'/><button name='btn' text='Greet'/></form>");
            Assert.Equal("Hello", form.Text);
            Assert.IsType<Label>(form.htControls["lbl"]);
            Assert.Equal("Name", ((Control)form.htControls["lbl"]).Text);
            Assert.Equal("Eva", ((Controls.TextBoxEx)form.htControls["who"]).Text);
            Assert.Equal("Greet", ((Button)form.htControls["btn"]).Text);
        }
    }
}
