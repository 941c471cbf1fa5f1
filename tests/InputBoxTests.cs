/*
 * Covers the text box subclasses: uppercasing, regular-expression filtering, mirroring between
 * bound boxes, and Enter acting as Tab. It also covers the integer and number boxes, which drop or
 * refuse bad input, turn negative values red and report their values to scripts. Refused text
 * leaves the previous text in place rather than clearing the box.
 */
using System.Drawing;
using System.Windows.Forms;
using XmlWin.Controls;
using Xunit;

namespace XmlWin.Tests
{
    public class InputBoxTests : ProgramTest
    {
        [Fact]
        public void TextBoxExUppercasesFiltersAndMirrors()
        {
            XmlForm form = Load("<form><input name='a' uppercase='true' regex='^[A-Z]*$'/><input name='b'/></form>");
            TextBoxEx a = (TextBoxEx)form.htControls["a"], b = (TextBoxEx)form.htControls["b"];
            // Binding is set only from a to b, yet text typed into b still shows up in a,
            // uppercased by a's rule, so the mirroring works both ways.
            a.Binded = b;
            a.Text = "ab";
            Assert.Equal("AB", a.Text);
            Assert.Equal("AB", b.Text);
            // The trailing 1 fails the regex, so the whole assignment is refused and the box keeps
            // AB.
            a.Text = "AB1";
            Assert.Equal("AB", a.Text);
            b.Text = "x";
            Assert.Equal("X", a.Text);
        }

        [Fact]
        public void EnterMovesToTheNextBoxWhenEnterIsTab()
        {
            ShowMain();
            XmlForm form = Open("e.form.xml", "<form><input name='a' enteristab='true'/><input name='b'/></form>");
            ((Control)form.htControls["a"]).Focus();
            // Simulates a carriage return through the protected key handler; focus must already be
            // on a for it to move on to b.
            Call(form.htControls["a"], "OnKeyPress", new KeyPressEventArgs('\r'));
            Assert.Same(form.htControls["b"], form.ActiveControl);
        }

        [Fact]
        public void TextBoxExIntTakesDigitsAndALeadingMinus()
        {
            XmlForm form = Load("<form><int name='i' value='12'/></form>");
            TextBoxExInt box = (TextBoxExInt)form.htControls["i"];
            box.Text = "12a";
            Assert.Equal("12", box.Text);
            // A minus anywhere but first is dropped like any other non-digit, leaving 12, and a
            // positive value stays black.
            box.Text = "1-2";
            Assert.Equal("12", box.Text);
            Assert.Equal(Color.Black, box.ForeColor);
            box.Text = "-34";
            Assert.Equal(Color.Red, box.ForeColor);
            Assert.Equal(-34, Run(form, "v = i.value", "v"));
            // A lone minus reads as zero.
            box.Text = "-";
            Assert.Equal(0, Run(form, "v = i.value", "v"));
        }

        [Fact]
        public void TextBoxExNumGroupsCutsAndFormats()
        {
            XmlForm form = Load("<form><num name='n' fraction='2'/><num name='d' delimiter='.' fraction='3'/></form>");
            TextBoxExNum box = (TextBoxExNum)form.htControls["n"];
            // Thousands are grouped with spaces and the fraction is cut to two digits, so
            // 1234567,891 becomes 1 234 567,89.
            box.Text = "1234567,891";
            Assert.Equal("1 234 567,89", box.Text);
            Assert.Equal(1234567.89, Run(form, "v = n.value", "v"));
            box.Text = "1 234 567,8,9";
            Assert.Equal("1 234 567,89", box.Text);
            // Text with a letter is refused as a whole, and the box keeps its previous value.
            box.Text = "-1234x";
            Assert.Equal("1 234 567,89", box.Text);
            box.Text = "-1234";
            Assert.Equal("-1 234", box.Text);
            Assert.Equal(Color.Red, box.ForeColor);
            // DoFormat pads the fraction out to the configured two digits.
            box.DoFormat();
            Assert.Equal("-1 234,00", box.Text);
            box.Text = "-123456";
            Assert.Equal("-123 456", box.Text);
            box.Text = "-,5";
            Assert.Equal(-0.5, Run(form, "v = n.value", "v"));
            Assert.Equal(-0.5, box.GetValueOrThrow());
            box.Value = 12.5;
            // The appended letter is refused, so GetValue still returns 12.5.
            box.Text += "x";
            Assert.Equal(12.5, box.GetValue());
            // This box uses a dot as its decimal delimiter and three fraction digits.
            TextBoxExNum dot = (TextBoxExNum)form.htControls["d"];
            dot.Text = "5";
            dot.DoFormat();
            Assert.Equal("5.000", dot.Text);
            dot.Text = "1234.5";
            Assert.Equal(1234.5, Run(form, "v = d.value", "v"));
        }
    }
}
