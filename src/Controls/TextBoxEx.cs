/*
 * A TextBox that filters and mirrors its own edits. Every text change passes through one handler,
 * which can force upper case, reject text failing an optional regular expression by restoring the
 * last accepted text, flag the value as modified, and copy the text into a bound partner box. The
 * Updating flag marks changes made from code; these neither set the modified flag nor reach the
 * partner. The mode, access and database table and column strings are stored and returned
 * unchanged. The control can also turn Enter into a move to the next control.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Text.RegularExpressions;
using System.Drawing.Design;

namespace XmlWin.Controls
{
    public class TextBoxEx : TextBox, IControl
    {
        /// <summary>
        /// Set while the change handler runs. TextChanged raised by the handler's own Text
        /// assignments, or by a bound partner writing back, then returns at once.
        /// </summary>
        private bool b_Busy = false;
        private TextBoxEx tbx_Binded = null;

        /// <summary>
        /// Binding is two-way. The partner is pointed back here only when it has no partner yet, so
        /// a box already bound elsewhere keeps its link. Setting null unlinks this side only.
        /// </summary>
        public TextBoxEx Binded
        {
            get { return tbx_Binded; }
            set
            {
                tbx_Binded = value;
                if (tbx_Binded != null)
                    if (tbx_Binded.Binded == null)
                    {
                        tbx_Binded.Binded = this;
                    }
            }
        }
        private bool _UpperCase = false;
        public bool UpperCase
        {
            get { return _UpperCase; }
            set
            {
                _UpperCase = value;
            }
        }
        private string rs_reg_ex = "";
        /// <summary>
        /// Last text that passed the pattern; it is restored when a later change fails the pattern.
        /// </summary>
        private string rs_old_text = "";
        /// <summary>
        /// Compiled form of RegEx. It is null when the pattern is empty, and then any text passes.
        /// </summary>
        Regex rre = null;
        public string RegEx
        {
            get { return rs_reg_ex; }
            set
            {
                rs_reg_ex = value;
                if (value == "")
                {
                    rre = null;
                }
                else
                {
                    rre = new Regex(value);
                }
            }
        }
        public TextBoxEx()
        {
            this.TextChanged += new System.EventHandler(this.TextBoxEx_TextChanged);
            this.GotFocus += new System.EventHandler(this.TextBoxEx_GotFocus);

            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxEx_KeyPress);
        }
        /// <summary>
        /// IsMatch looks for a match anywhere in the text, so a pattern must be anchored to limit
        /// the whole text. For example, "[0-9]" accepts "1a", while "^[0-9]*$" rejects it.
        /// </summary>
        private bool CheckText(string asText)
        {
            if (rre == null) 
                return true;

            return rre.IsMatch(asText);
        }
        private string _Mode = "";
        private string _AccessRead = "";
        private string _AccessWrite = "";
        private string _DBTable = "";
        private string _DBColumn = "";
        private bool _Modified = false;
        private bool _Updating = false;
        private bool _EnterIsTab = false;

        /// <summary>
        /// A null value is logged through Program.DefLog and leaves the text as it was. Any other
        /// object is shown by its ToString.
        /// </summary>
        public object Value
        {
            get
            {
                return Text;
            }
            set
            {
                if (value == null)
                {
                    Program.DefLog.LogError("null value for TextBoxEx");
                }
                else
                {
                    Text = value.ToString();
                }
            }
        }
        public string Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                _Mode = value;
            }
        }
        public string AccessRead
        {
            get
            {
                return _AccessRead;
            }
            set
            {
                _AccessRead = value;
            }
        }
        public string AccessWrite
        {
            get
            {
                return _AccessWrite;
            }
            set
            {
                _AccessWrite = value;
            }
        }
        public string DBTable
        {
            get
            {
                return _DBTable;
            }
            set
            {
                _DBTable = value;
            }
        }
        public string DBColumn
        {
            get
            {
                return _DBColumn;
            }
            set
            {
                _DBColumn = value;
            }
        }
        /// <summary>
        /// Only setting true is passed on, marking a parent that implements IControl as modified.
        /// Clearing the flag does not reach the parent.
        /// </summary>
        public bool ValueModified
        {
            get
            {
                return _Modified;
            }
            set
            {
                _Modified = value;
                if (value)
                {
                    if (Parent is IControl)
                    {
                        ((IControl)Parent).Modified = true;
                    }
                }
            }
        }
        public bool Updating
        {
            get
            {
                return _Updating;
            }
            set
            {
                _Updating = value;
            }
        }
        public bool EnterIsTab
        {
            get
            {
                return _EnterIsTab;
            }
            set
            {
                _EnterIsTab = value;
            }
        }

        private void TextBoxEx_TextChanged(object sender, System.EventArgs e)
        {
            if (b_Busy) return;
            if (!_Updating)
            {
                // Edits by the user count as modifications, but assignments made while Updating is
                // set do not. The field is set directly, so the parent is not told here.
                _Modified = true;
            }
            b_Busy = true;
            // The caret position is saved because assigning Text moves the caret; every path below
            // puts it back.
            int pos = this.SelectionStart;
            if (_UpperCase)
            {
                // Conversion happens before the pattern check, so the pattern sees the upper-case
                // text.
                Text = Text.ToUpper();
            }
            // With pattern ^[0-9]*$ and accepted text "12", typing "a" gives "12a". That fails, so
            // the text returns to "12" and the caret goes back to the saved position.
            if (Text != rs_old_text)
            {
                if (rs_reg_ex != "")
                {
                    if (!CheckText(Text))
                    {
                        Text = rs_old_text;
                        this.Select(pos, 0);
                        b_Busy = false;
                        return;
                    }
                }
                rs_old_text = Text;
            }
            // The partner's own handler then runs and tries to copy the text back here, but the
            // busy flag stops that loop.
            if (tbx_Binded != null && !_Updating)
            {
                tbx_Binded.Text = Text;
            }
            this.Select(pos, 0);
            b_Busy = false;
        }

        private void TextBoxEx_GotFocus(object sender, System.EventArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// Maps to the base TextBox.Modified, which is separate from the _Modified field behind
        /// ValueModified.
        /// </summary>
        bool IControl.Modified
        {
            get { return this.Modified; }
            set { this.Modified = value; }
        }

        /// <summary>
        /// Character 13 is Enter. Focus moves forward to the next tab stop, entering nested
        /// containers and wrapping at the end. The key press is not marked handled.
        /// </summary>
        private void TextBoxEx_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (_EnterIsTab)
            {
                if (e.KeyChar == 13)
                    Parent.SelectNextControl(this, true, true, true, true);
            }
        }
    }
}
