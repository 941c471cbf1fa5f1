/*
 * Tests two helpers that need no window. MergeFileName resolves a picture or form name against the
 * address of the form that names it. SymbolReader splits script text into tokens, and it can skip
 * a braced block and step back one token.
 */
using System;
using Xunit;

namespace XmlWin.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void MergeFileNameJoinsRelativeNamesToTheFormAddress()
        {
            Assert.Equal("http://h/x/b.png", Tools.MergeFileName("http://h/x/a.form.xml", "b.png"));
            // Each ../ climbs one folder above the form's folder.
            Assert.Equal("http://h/b.png", Tools.MergeFileName("http://h/x/y/a.form.xml", "../../b.png"));
            Assert.Equal(@"C:\d\b.png", Tools.MergeFileName(@"C:\d\e\a.form.xml", @"..\b.png"));
            Assert.Equal("b.png", Tools.MergeFileName("a.form.xml", "b.png"));
            Assert.Equal("http://h/root.png", Tools.MergeFileName("http://h/x/a.form.xml", "/root.png"));
            Assert.Equal("file:////root.png", Tools.MergeFileName("file:////tmp/a.form.xml", "/root.png"));
            // Two leading slashes name a new host, reached over http.
            Assert.Equal("http://other/p.png", Tools.MergeFileName("file:///C:/a.form.xml", "//other/p.png"));
            Assert.Equal("FILE:///z.png", Tools.MergeFileName("http://h/a", "FILE:///z.png"));
            Assert.Equal(@"file:///C:\z.png", Tools.MergeFileName("http://h/a", @"C:\z.png"));
            Assert.Equal("http://host:8080/z", Tools.MergeFileName("http://h/a", "host:8080/z"));
            Assert.Equal("https://s/z.png", Tools.MergeFileName("http://h/a", "https://s/z.png"));
            Assert.Equal("/z.png", Tools.MergeFileName("a.xml", "/z.png"));
            Assert.Equal("http://h/z.png", Tools.MergeFileName("http://h", "/z.png"));
        }

        [Fact]
        public void SymbolReaderSplitsScriptsIntoTokens()
        {
            SymbolReader sr = new SymbolReader("a = 'x {y}' + \"q\" // note\nb += 1.5 /* skip */ c-=2,5 ++ */ (");
            string[] expected = { "a", "=", "'x {y}'", "+", "\"q\"", ";", ";", "b", "+=", "1.5", "c", "-=", "2,5", "++", "*/", "(", "" };
            foreach (string token in expected) Assert.Equal(token, sr.Read());

            sr = new SymbolReader("if { '}' { } } x");
            sr.Read();
            sr.Read();
            // After if and the opening brace, IgnoreBlock skips to the matching brace and ignores
            // braces inside quotes.
            sr.IgnoreBlock();
            Assert.Equal("x", sr.Read());
            sr.GoBack();
            Assert.Equal("x", sr.Read());
            sr.GoBack();
            // GoBack steps back only one token; a second step in a row throws.
            Assert.Throws<Exception>(() => sr.GoBack());

            // Unterminated quotes and unclosed blocks throw a plain Exception.
            Assert.Throws<Exception>(() => new SymbolReader("'open").Read());
            Assert.Throws<Exception>(() => new SymbolReader("\"open").Read());
            Assert.Throws<Exception>(() => new SymbolReader("{ a").IgnoreBlock());
        }
    }
}
