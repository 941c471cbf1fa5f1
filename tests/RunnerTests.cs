/*
 * Tests the script runner against a small form with a label, an input and two functions. Scripts
 * set controls and variables and call functions by name. Operators are evaluated strictly left to
 * right, and many of them also work on strings. The tests cover branches and loops, growing
 * arrays, text encoding, error reporting and opening forms relative to the running form. Variables
 * live in the shared runner, so each check reads them back with GetVar.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace XmlWin.Tests
{
    public class RunnerTests : ProgramTest
    {
        XmlForm Form()
        {
            // f sets result to 5, so using f as a value gives 5; g adds one to n when run as a
            // statement.
            return Load("<form><label name='lbl' text='L'/><input name='who'/><fn name='f'>result = 5</fn><fn name='g'>n = n + 1</fn></form>");
        }

        object Eval(XmlForm form, string expression)
        {
            // The expression is wrapped in an assignment to v so that its value can be read back.
            return Run(form, "v = " + expression, "v");
        }

        [Fact]
        public void ScriptsSetControlsAndVariablesAndCallFunctions()
        {
            XmlForm form = Form();
            // Lines split on newlines and statements on semicolons. n starts at 1 and g runs
            // twice, giving 3; x is f plus 1, giving 6.
            Run(form, "lbl.text = 'Hi ' + ApVer\nwho = 'Eva'; t = lbl.text; n = 1; g; g\nx = f + 1\nif f = 5 { y = 'five' } else { y = 'other' }", "x");
            Assert.Equal("Hi Dingo Browser 1.1", ((Control)form.htControls["lbl"]).Text);
            Assert.Equal("Eva", ((Control)form.htControls["who"]).Text);
            Assert.Equal("Hi Dingo Browser 1.1", Program.DefRunner.GetVar("t"));
            Assert.Equal(3, Program.DefRunner.GetVar("n"));
            Assert.Equal(6, Program.DefRunner.GetVar("x"));
            Assert.Equal("five", Program.DefRunner.GetVar("y"));
        }

        [Fact]
        public void NumberOperatorsWorkLeftToRight()
        {
            XmlForm form = Form();
            // With no precedence, 7 + 2 is 9 and times 3 gives 27.
            Assert.Equal(27, Eval(form, "7 + 2 * 3"));
            // 7 / 2 is 3 in integers, minus 2 is 1, and 1 % 3 is 1.
            Assert.Equal(1, Eval(form, "7 / 2 - 2 % 3"));
            // 6 & 3 is 2, | 5 gives 7, and ^ 0 leaves 7.
            Assert.Equal(7, Eval(form, "6 & 3 | 5 ^ 0"));
            // and, or and xor act on bits: 5 and 3 is 1, or 4 is 5, xor 1 is 4, and plus 1 gives
            // 5.
            Assert.Equal(5, Eval(form, "5 and 3 or 4 xor 1 + 1"));
            Assert.Equal(5.5, Eval(form, "7.5 - 2"));
            // The comma is the decimal separator, so 2,0 is a real and the division gives 2.5
            // before the negation.
            Assert.Equal(-2.5, Eval(form, "-(5 / 2,0)"));
            // # gives a character's code and $ gives the character for a code.
            Assert.Equal(65, Eval(form, "#'A'"));
            Assert.Equal('B', Eval(form, "$66"));
        }

        [Fact]
        public void StringOperatorsCutSearchAndConvert()
        {
            XmlForm form = Form();
            Assert.Equal("ab1", Eval(form, "'ab' + 1"));
            // On strings, minus cuts n characters from the end and % keeps the first n or finds
            // where a substring starts, cd at 2. # keeps the last n or finds the last occurrence,
            // b at 4. A negative index with | counts from the end, and / drops the first n.
            Assert.Equal("abcd", Eval(form, "'abcdef' - 2"));
            Assert.Equal("ab", Eval(form, "'abcdef' % 2"));
            Assert.Equal(2, Eval(form, "'abcdef' % 'cd'"));
            Assert.Equal("ef", Eval(form, "'abcdef' # 2"));
            Assert.Equal(4, Eval(form, "'abcabc' # 'b'"));
            Assert.Equal("c", Eval(form, "'abc' | -1"));
            Assert.Equal("cdef", Eval(form, "'abcdef' / 2"));
            // :int, :str and :num convert values, so 5:str + 1 concatenates to 51.
            Assert.Equal(13, Eval(form, "'12':int + 1"));
            Assert.Equal("51", Eval(form, "5:str + 1"));
            Assert.Equal(2.5, Eval(form, "'2,5':num"));
            Assert.Equal("a" + System.Environment.NewLine, Eval(form, "'a' + eoln"));
            Assert.Null(Eval(form, "null"));
        }

        [Fact]
        public void ControlFlowBranchesAndLoops()
        {
            XmlForm form = Form();
            // !gt negates gt; s ends at 15, so r stays ok and q is set because r is not null.
            Run(form, "i = 0; s = 0\nwhile i lt 5 {\n i = i + 1; s = s + i\n}\nif s != 15 { r = 'bad' } else { r = 'ok' }\nif s !gt 14 { r = 'bad' }\nif r != null { q = 1 }", "s");
            Assert.Equal(15, Program.DefRunner.GetVar("s"));
            Assert.Equal("ok", Program.DefRunner.GetVar("r"));
            Assert.Equal(1, Program.DefRunner.GetVar("q"));
            // ifset zz is false and ifnotset lbl is false, since a control name counts as set, so
            // c stays unset. unset removes s, and execute runs a script built as a string.
            Run(form, "ifset s { a = 1 }\nifnotset zz { b = 1 }\nifset zz { c = 1 }\nifnotset lbl { c = 1 }\nunset s\nexecute 'd = ' + '2'", "a");
            Assert.Equal(1, Program.DefRunner.GetVar("a"));
            Assert.Equal(1, Program.DefRunner.GetVar("b"));
            Assert.Null(Program.DefRunner.GetVar("c"));
            Assert.Null(Program.DefRunner.GetVar("s"));
            Assert.Equal(2, Program.DefRunner.GetVar("d"));
        }

        [Fact]
        public void ArraysGrowShrinkAndIndex()
        {
            XmlForm form = Form();
            // array[2] makes two empty slots and a[1] fills the second. += appends 7 and -= 0
            // removes index 0, leaving x and 7.
            Run(form, "a = array[2]; a[1] = 'x'; a += 7; a -= 0; n = a.len; e = a[1]; w = 'abc'; k = w.len", "a");
            Assert.Equal(new List<object> { "x", 7 }, Program.DefRunner.GetVar("a"));
            Assert.Equal(2, Program.DefRunner.GetVar("n"));
            Assert.Equal(7, Program.DefRunner.GetVar("e"));
            Assert.Equal(3, Program.DefRunner.GetVar("k"));
        }

        [Fact]
        public void WrapAndCryptRoundTrip()
        {
            XmlForm form = Form();
            // wrap percent-encodes UTF-8 bytes, slash included, and unwrap reverses it.
            Assert.Equal("a%20b%2Fc%C4%8D", Eval(form, "wrap 'a b/cč'"));
            Assert.Equal("a b/cč", Eval(form, "unwrap 'a%20b%2Fc%C4%8D'"));
            Assert.Equal("%E2%82%AC", Eval(form, "wrap '€'"));
            Assert.Equal("€", Eval(form, "unwrap '%E2%82%AC'"));
            // The test only requires crypt to change the text and decrypt to restore it; the
            // encrypted text itself is not checked.
            Run(form, "c = crypt 'secret'; p = decrypt c", "c");
            Assert.NotEqual("secret", Program.DefRunner.GetVar("c"));
            Assert.Equal("secret", Program.DefRunner.GetVar("p"));
        }

        [Fact]
        public void ErrorsAreReportedInError()
        {
            XmlForm form = Form();
            // An unknown command stops the script, but earlier lines keep their effect, so x is
            // still 1.
            Program.DefRunner.Execute("x = 1\nfoo bar", form);
            Assert.Contains("Neznámý příkaz: foo", Program.DefRunner.Error);
            Assert.Equal(1, Program.DefRunner.GetVar("x"));
            Program.DefRunner.Execute("x = nope", form);
            Assert.Contains("Neznámý identifikátor: nope", Program.DefRunner.Error);
            Program.DefRunner.Execute("x = (1 + 2", form);
            Assert.Contains("Očekávám ')'", Program.DefRunner.Error);
            Program.DefRunner.Execute("}", form);
            Assert.Contains("Nadbytečná '}'", Program.DefRunner.Error);
        }
    

        [Fact]
        public void ScriptsOpenGoCloseAndFocusFormsRelativeToTheForm()
        {
            ShowMain();
            Directory.CreateDirectory(Path.Combine(Dir, "sub"));
            Write("sub/b.form.xml", "<form text='B'><input name='i1'/><input name='i2'/></form>");
            Write("c.form.xml", "<form text='C'/>");
            XmlForm a = Open("a.form.xml", "<form text='A'/>");
            // open resolves the relative name against the folder of the form that runs the script.
            Run(a, "open 'sub/b.form.xml'", "x");
            XmlForm b = (XmlForm)Program.frmMain.MdiChildren.Single(f => f.Text == "B");
            Run(b, "focus i2", "x");
            Assert.Same(b.htControls["i2"], b.ActiveControl);
            // go resolves c from b's folder sub, so ../ leads back to the test folder; after a
            // closes, C is the only visible child.
            Run(b, "go '../c.form.xml'", "x");
            Run(a, "close", "x");
            Assert.Equal("C", Assert.Single(Program.frmMain.MdiChildren, f => f.Visible).Text);
        }
    }
}
