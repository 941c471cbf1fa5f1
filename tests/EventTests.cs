/*
 * Checks that a script attribute on a form element runs when the matching WinForms event fires.
 * Each test opens a form in the main window and raises the events from code. Each script appends a
 * marker to the shared variable log, which the form's onload clears first. The final value of log
 * shows which handlers ran, in what order, and which sender and control values they saw.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace XmlWin.Tests
{
    public class EventTests : ProgramTest
    {
        [Fact]
        public void ControlEventsRunTheirScriptsWithTheSender()
        {
            ShowMain();
            XmlForm form = Open("e.form.xml", @"<form onload=""log = ''"">
  <button name='b' text='B' onclick=""log = log + 'click ' + sender.text + ';'""/>
  <input name='i' onchange=""log = log + 'input ' + i.value + ';'""/>
  <check name='c' onchange=""log = log + 'check;'""/>
  <radio name='r' onchange=""log = log + 'radio;'""/>
  <combo name='co' onchange=""log = log + 'combo ' + co.value + ';'""><item text='A' value='1'/></combo>
  <date name='d' onchange=""log = log + 'date;'""/>
  <tab name='t' onchange=""log = log + 'tab ' + t.value + ';'""><page/><page/></tab>
  <tree name='tr' onchange=""log = log + 'tree;'"" onexpand=""log = log + 'expand;'"" oncollapse=""log = log + 'collapse;'""><node text='A'><node text='B'/></node></tree>
  <label name='l' onresize=""log = log + 'resize;'"" ondoubleclick=""log = log + 'double;'"" onmouseover=""log = log + 'over;'"" onmouseout=""log = log + 'out;'""/>
</form>");
            // Controls are looked up by their name attribute in the form's name table; the cast
            // fails if an element was not built as a Control.
            Func<string, Control> c = name => (Control)form.htControls[name];
            ((Button)c("b")).PerformClick();
            c("i").Text = "x";
            ((CheckBox)c("c")).Checked = true;
            ((RadioButton)c("r")).Checked = true;
            ((ComboBox)c("co")).SelectedIndex = 0;
            ((DateTimePicker)c("d")).Value = new DateTime(2001, 2, 3);
            ((TabControl)c("t")).SelectedIndex = 1;
            TreeView tree = (TreeView)c("tr");
            // Selecting the node fires the tree's onchange; the expand and the collapse that
            // follow add their own markers in that order.
            tree.SelectedNode = tree.Nodes[0];
            tree.Nodes[0].Expand();
            tree.Nodes[0].Collapse();
            // Changing the width raises resize directly, so onresize needs no reflection.
            c("l").Width += 10;
            // A Label has no public way to raise double-click or mouse enter and leave, so its
            // protected On methods are invoked through Call.
            Call(c("l"), "OnDoubleClick", EventArgs.Empty);
            Call(c("l"), "OnMouseEnter", EventArgs.Empty);
            Call(c("l"), "OnMouseLeave", EventArgs.Empty);
            // The expected text also fixes the order of events: combo reports the item value 1,
            // not its text A, and tab reports the selected index 1.
            Assert.Equal("click B;input x;check;radio;combo 1;date;tab 1;tree;expand;collapse;resize;double;over;out;",
                Program.DefRunner.GetVar("log"));
        }

        [Fact]
        public void ToolStripItemEventsRunTheirScripts()
        {
            ShowMain();
            XmlForm form = Open("ts.form.xml", @"<form onload=""log = ''""><toolstrip name='ts'>
  <tsbutton text='T' onclick=""log = log + 'click ' + sender.text + ';'""/>
  <tsinput onchange=""log = log + 'input ' + sender.text + ';'""/>
  <tscombo onchange=""log = log + 'combo;'""><item text='A'/></tscombo>
</toolstrip></form>");
            // Toolstrip items are not in the name table, so they are reached by their position in
            // the strip's Items.
            ToolStrip strip = (ToolStrip)form.htControls["ts"];
            ((ToolStripButton)strip.Items[0]).PerformClick();
            ((ToolStripTextBox)strip.Items[1]).TextBox.Text = "x";
            ((ToolStripComboBox)strip.Items[2]).SelectedIndex = 0;
            Assert.Equal("click T;input x;combo;", Program.DefRunner.GetVar("log"));
        }
    }
}
