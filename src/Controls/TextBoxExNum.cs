namespace XmlWin.Controls
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;

    public class TextBoxExNum : XmlWin.Controls.TextBoxEx, XmlWin.Controls.IControl
    {
        /// <summary>
        /// Last accepted text. A rejected edit is replaced by it, and the change handler does
        /// nothing when the text already equals it.
        /// </summary>
        private string s_OldText;
        /// <summary>
        /// Working copy passed from NoSpaces to CheckText, which may shorten it, and then to
        /// AddSpaces.
        /// </summary>
        private string s_TmpText;
        /// <summary>
        /// Caret index saved when a change starts. It is moved into space-free coordinates for
        /// AddSpaces and then moved back.
        /// </summary>
        private int i_CursorPos;
        /// <summary>
        /// Number of spaces left of the caret. NoSpaces sets it when it strips spaces, and
        /// AddSpaces resets it and counts the spaces it inserts.
        /// </summary>
        private int i_SpacesBeforeCursor;
        /// <summary>
        /// Index of the decimal mark that CheckText found in the space-free text, or -1 when there
        /// is none. AddSpaces groups only the digits left of it.
        /// </summary>
        private int i_DotIndex;
        private bool b_Next;
        private bool b_AfterDelete;
        /// <summary>
        /// Number of digits kept after the decimal mark. CheckText truncates to it and
        /// DoFormatInner pads with zeros up to it.
        /// </summary>
        private int _Fraction;
        private char _Delimiter;
        private bool _CheckKeyPress;
        private bool _AutoFormat;
        private bool _ZeroIsEmptyString;
        private bool _EmptyStringIsNull;
        private bool _MinusIsM1;
        private bool _ApplyColors;
        /// <summary>
        /// Colors are applied only while ColorApply is set: ColorNegative when the text starts with
        /// '-', otherwise ColorPositive.
        /// </summary>
        public Color ColorPositive;
        public Color ColorNegative;

        public int Fraction
        {
            get { return _Fraction; }
            set { _Fraction = value; }
        }

        public char Delimiter
        {
            get { return _Delimiter; }
            set { _Delimiter = value; }
        }

        public bool CheckKeyPress
        {
            get { return _CheckKeyPress; }
            set { _CheckKeyPress = value; }
        }

        public bool AutoFormat
        {
            get { return _AutoFormat; }
            set { _AutoFormat = value; }
        }

        public bool ZeroIsEmptyString
        {
            get { return _ZeroIsEmptyString; }
            set { _ZeroIsEmptyString = value; }
        }

        public bool EmptyStringIsNull
        {
            get { return _EmptyStringIsNull; }
            set { _EmptyStringIsNull = value; }
        }

        public bool MinusIsM1
        {
            get { return _MinusIsM1; }
            set { _MinusIsM1 = value; }
        }

        public bool ColorApply
        {
            get { return _ApplyColors; }
            set { _ApplyColors = value; }
        }

        /// <summary>
        /// Defaults: two fraction digits, ',' as Delimiter, key filtering on, and right alignment.
        /// </summary>
        public TextBoxExNum()
            : base()
        {
           s_OldText = "";
           s_TmpText = "";
           i_CursorPos = 0;
           i_SpacesBeforeCursor = 0;
           i_DotIndex = -1;
           b_Next = false;
           b_AfterDelete = false;
           _Fraction = 2;
           _Delimiter = ',';
           _CheckKeyPress = true;
           _AutoFormat = false;
           _ZeroIsEmptyString = false;
           _EmptyStringIsNull = false;
           _MinusIsM1 = false;
           _ApplyColors = true;
           ColorPositive = Color.Black;
           ColorNegative = Color.Red;
           base.TextChanged += new EventHandler(this.TextBoxExNum_TextChanged);
           base.KeyPress += new KeyPressEventHandler(this.TextBoxExNum_KeyPressed);
           base.LostFocus += new EventHandler(this.TextBoxExNum_LostFocus);
           base.KeyDown += new KeyEventHandler(this.TextBoxExNum_KeyDown);
           base.TextAlign = HorizontalAlignment.Right;
           // The limit counts grouping spaces and the mark as well as digits.
           base.MaxLength = 15;
        }

        /// <summary>
        /// Hides the inherited Value. Reading gives null in design mode, and null for empty text
        /// only when EmptyStringIsNull is set. Otherwise it gives GetValue boxed as a double, so
        /// empty text reads as 0.
        /// </summary>
        public new object Value {
            get {
                if (this.DesignMode) return null;
                if (_EmptyStringIsNull && this.Text == "") return null;
                return GetValue();
            }
            set
            {
                // Updating is held true and its earlier value is restored in finally, so the
                // TextChanged handler skips these assignments. Text written here is therefore not
                // regrouped with spaces.
                bool bUpdating = Updating;
                Updating = true;
                try
                {
                    if (value != null) {
                        double d =Convert.ToDouble(value);
                        if (_ZeroIsEmptyString && d == 0) {
                            this.Text = "";
                        }
                        else {
                            this.Text = d.ToString();
                            if (_AutoFormat) DoFormatInner();
                            if (_ApplyColors) {
                                if (this.Text.Length > 0 && this.Text[0] == '-') {
                                    this.ForeColor = ColorNegative;
                                }
                                else {
                                    this.ForeColor = ColorPositive;
                                }
                            }
                        }
                    }
                    else this.Text = "";
                    // An invalid edit that follows brings back this value, not an older text.
                    s_OldText = this.Text;
                }
                finally
                {
                    Updating = bUpdating;
                }
            }
        }
        /// <summary>
        /// Explicit IControl member that forwards to the inherited Modified.
        /// </summary>
        bool IControl.Modified {
            get {
                return Modified;
            }
            set
            {
                Modified = value;
            }
        }

        /// <summary>
        /// Returns false if any character is not a digit, a '-' at index 0, or a mark, or if more
        /// than one mark appears. Empty text passes. For example, with Fraction 2, "12,345" puts
        /// the mark at index 2 and has 3 fraction digits, so it is cut to "12,34".
        /// </summary>
        private bool CheckText()
        {
           i_DotIndex = -1;
           b_Next = false;
           for (int i = 0; i < s_TmpText.Length; i++)
           {
              if ((s_TmpText[i]<'0' || s_TmpText[i]>'9') &&
                  (i>0 || s_TmpText[i]!='-') &&
                  (s_TmpText[i]!='.' && s_TmpText[i]!=',' && s_TmpText[i]!=_Delimiter))
                 return false;
              if (s_TmpText[i]=='.' || s_TmpText[i]==',' || s_TmpText[i]==_Delimiter)
              {
                 if (i_DotIndex!=-1)
                    return false;
                 i_DotIndex = i;
              }
           }
           if (i_DotIndex!=-1)
           {
              if (s_TmpText.Length-1-i_DotIndex==_Fraction &&
                  SelectionStart==s_TmpText.Length)
                 b_Next = true;
              if (s_TmpText.Length-1-i_DotIndex > _Fraction)
                 s_TmpText = s_TmpText.Substring(0,i_DotIndex+_Fraction+1);
           }
           return true;
        }

        /// <summary>
        /// Walks from the end so that removing a character never shifts an index still to be
        /// visited. Char 160 is the non-breaking space. For example, "1 234" with the caret at 5
        /// gives "1234" and one space before the caret.
        /// </summary>
        private string NoSpaces(string asText,bool abSetSpacesBeforeCursor)
        {
           if (abSetSpacesBeforeCursor)
              i_SpacesBeforeCursor = 0;
           for (int i = asText.Length-1; i >= 0; i--)
           {
              if (asText[i]==' ' || asText[i]==160)
              {
                 if (abSetSpacesBeforeCursor && i<i_CursorPos)
                    i_SpacesBeforeCursor++;
                 asText = asText.Substring(0,i)+asText.Substring(i+1);
              }
           }
           return asText;
        }

        /// <summary>
        /// Inserts a space every three digits left of aiDotIndex, or left of the end when there is
        /// no mark. For example, "1234567" becomes "1 234 567". The loop stops at the first digit,
        /// so a leading '-' never gets a space after it.
        /// </summary>
        private string AddSpaces(string asText,int aiDotIndex)
        {
           i_SpacesBeforeCursor = 0;
           int iCnt = 0;
           if (aiDotIndex<0)
              aiDotIndex = asText.Length;
           // Each insertion at i only shifts text to the right of i, so the indexes still to be
           // visited on the left stay valid.
           for (int i = aiDotIndex-1; i>0 && asText[i-1]!='-'; i--)
           {
              if (++iCnt==3)
              {
                 // Here i_CursorPos is in space-free coordinates, because the caller subtracted
                 // the stripped spaces. This count lets the caller move the caret past the new
                 // spaces.
                 if (i<i_CursorPos)
                    i_SpacesBeforeCursor++;
                 asText = asText.Substring(0,i)+" "+asText.Substring(i);
                 iCnt = 0;
              }
           }
           return asText;
        }

        /// <summary>
        /// Pads the fraction with zeros up to Fraction digits and stores the result in both Text
        /// and s_OldText. It does not set Updating itself; DoFormat and LostFocus wrap it.
        /// </summary>
        public void DoFormatInner()
        {
           if (_Fraction>0 && this.Text!="" && this.Text!= "-")
           {
              // The mark is looked for as ',' first, then '.', then Delimiter.
              int iLen = this.Text.IndexOf(',');
              if (iLen < 0) iLen = this.Text.IndexOf('.');
              if (iLen < 0) iLen = this.Text.IndexOf(_Delimiter);
              StringBuilder oSB = new StringBuilder(this.Text);
              // A lone mark, "-" followed by a mark, or any text that parses to zero becomes empty
              // text and is not padded.
              if (_ZeroIsEmptyString)
              {
                  string sNumbers = this.Text.Replace(',', _Delimiter).Replace('.', _Delimiter);
                  if(sNumbers.Length == 1 && sNumbers[0] == _Delimiter)
                  {
                      s_OldText = this.Text = "";
                      return;
                  }
                  if(sNumbers.Length == 2 && sNumbers[0] == '-' && sNumbers[1] == _Delimiter)
                  {
                      s_OldText = this.Text = "";
                      return;
                  }
                  if(ToDouble(NoSpaces(sNumbers,false)) == 0)
                  {
                      s_OldText = this.Text = "";
                      return;
                  }
              }
              // For example, with Fraction 2, "12" gets Delimiter and two zeros to become "12,00".
              // "12,5" has one fraction digit, so it gains one zero to become "12,50".
              if (iLen < 0)
              {
                 oSB.Append(_Delimiter);
                 iLen = 0;
              }
              else
                 iLen = this.Text.Length-iLen-1;
              while (iLen++<_Fraction)
                 oSB.Append('0');
              s_OldText = this.Text = oSB.ToString();
           }
           // The bound control is formatted through DoFormat, which does nothing while that
           // control is already updating. Two controls bound to each other therefore stop after
           // one round.
           if (Binded != null && Binded is XmlWin.Controls.TextBoxExNum)
              ((XmlWin.Controls.TextBoxExNum) Binded).DoFormat();
        }

        /// <summary>
        /// Parses after turning every mark into Delimiter and removing spaces. A lone mark, a lone
        /// "-" or "-" followed only by a mark gives 0 rather than throwing. A lone "-" gives -1 when
        /// MinusIsM1 is set. The final parse takes Delimiter as the decimal mark.
        /// </summary>
        public double GetValue()
        {
            // Empty text reads as 0 here. Value turns it into null only when EmptyStringIsNull is
            // set.
            if (this.Text.Length == 0) return 0;

            // Nahradí '.' a ',' za '_Delimiter'
            string sValue = this.Text.Replace(',', _Delimiter).Replace('.', _Delimiter);

            // Zruší mezery
            sValue = NoSpaces(sValue,false);

            // Zkontroluje "storná" čísla nebo "jenom" separátor
            if (sValue.Length == 1)
            {
                if (sValue[0] == _Delimiter)
                {
                    return 0;   // '.'
                }
                if (sValue[0] == '-')
                {
                    if(_MinusIsM1)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            else
                if (sValue.Length == 2 && sValue[0] == '-' && sValue[1] == _Delimiter) return 0;   // '-.'

            return ToDouble(sValue);
        }

        /// <summary>
        /// False for empty text, a lone mark, a lone "-" or "-" followed only by a mark. Other text is
        /// not parsed here.
        /// </summary>
        public bool IsValid()
        {
            if (this.Text.Length == 0)
            {
                return false;
            }
            // Nahradí '.' a ',' za '_Delimiter'
            string sValue = this.Text.Replace(',', _Delimiter).Replace('.', _Delimiter);

            // Zruší mezery
            sValue = NoSpaces(sValue, false);

            // Zkontroluje "storná" čísla nebo "jenom" separátor
            if (sValue.Length == 1)
            {
                if (sValue[0] == _Delimiter)
                {
                    return false;   // '.'
                }
                if (sValue[0] == '-')
                {
                    return false;
                }
            }
            else
            {
                if (sValue.Length == 2 && sValue[0] == '-' && sValue[1] == _Delimiter)
                    return false;   // '-.'
            }

            return true;
        }

        /// <summary>
        /// Follows the same normalize-and-parse path as GetValue, but throws FormatException for
        /// the cases GetValue maps to 0 or -1, and for empty text.
        /// </summary>
        public double GetValueOrThrow()
        {
            if (IsValid())
            {
                // Nahradí '.' a ',' za '_Delimiter'
                string sValue = this.Text.Replace(',', _Delimiter).Replace('.', _Delimiter);

                // Zruší mezery
                sValue = NoSpaces(sValue, false);

                return ToDouble(sValue);
            }
            else
            {
                throw new FormatException();
            }
        }

        /// <summary>
        /// Parses text whose only decimal mark is Delimiter, whatever the current culture.
        /// </summary>
        private double ToDouble(string asValue)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = _Delimiter.ToString();
            return Convert.ToDouble(asValue, nfi);
        }

        /// <summary>
        /// Runs only when Updating is false, so resetting it to false in finally restores the state
        /// it found.
        /// </summary>
        public void DoFormat()
        {
           if (!Updating)
           {
              Updating = true;
              try
              {
                 DoFormatInner();
              }
              finally
              {
                 Updating = false;
              }
           }
        }

        private void TextBoxExNum_LostFocus(object sender, EventArgs e)
        {
           // Updating is saved and held so the text assignments in DoFormatInner don't reach the
           // TextChanged handler's regrouping.
           if (_AutoFormat)
           {
              bool bUpdating = Updating;
              Updating = true;
              try
              {
                 DoFormatInner();
              }
              finally
              {
                 Updating = bUpdating;
              }
           }
        }

        /// <summary>
        /// Example: the user types '5' at the end of "1 234", so the text is "1 2345" with the
        /// caret at 6. NoSpaces gives "12345" with one space before the caret, and the caret
        /// becomes 5. AddSpaces gives "12 345" with one space before the caret, so the caret
        /// returns to 6, at the end.
        /// </summary>
        private void TextBoxExNum_TextChanged(object sender, EventArgs e)
        {
           if (!Updating)
           {
              Updating = true;
              // Equal text means nothing new, for example text this control just assigned itself.
              if (this.Text!=s_OldText)
              {
                 i_CursorPos = this.SelectionStart;
                 s_TmpText = NoSpaces(this.Text,true);
                 if (CheckText())
                 {
                    i_CursorPos -= i_SpacesBeforeCursor;
                    s_TmpText = AddSpaces(s_TmpText,i_DotIndex);
                    i_CursorPos += i_SpacesBeforeCursor;
                    // Writing Text again raises TextChanged, but Updating is true, so the handler
                    // returns at once.
                    this.Text = s_OldText = s_TmpText;
                    if (_ApplyColors)
                    {
                       if (s_TmpText.Length>0 && s_TmpText[0]=='-')
                       {
                          this.ForeColor = ColorNegative;
                       }
                       else
                       {
                          this.ForeColor = ColorPositive;
                       }
                    }
                 }
                 else
                    this.Text = s_OldText;
                 // After a rejected edit, the caret goes to the index it had right after that
                 // edit.
                 this.Select(i_CursorPos,0);
              }
              b_AfterDelete = false;
              Updating = false;
           }
        }

        private void TextBoxExNum_KeyDown(object sender, KeyEventArgs e)
        {
           // If the caret sits before a grouping space, it steps over it so Delete removes the
           // digit after the space. Deleting only the space would just be regrouped back.
           if (e.KeyCode==Keys.Delete)
           {
              int iIndex = this.SelectionStart;
              if (iIndex<this.Text.Length)
              {
                 if (this.Text[iIndex]==' ')
                 {
                    this.Select(iIndex+1,0);
                 }
              }
              b_AfterDelete = true;
           }
        }

        private void TextBoxExNum_KeyPressed(object sender, KeyPressEventArgs e)
        {
           // Backspace (char 8) right after a grouping space first moves the caret before the
           // space, so the digit before the space is removed instead.
           if (e.KeyChar==8)
           {
              int iIndex = this.SelectionStart;
              if (iIndex>0)
              {
                 if (this.Text[iIndex-1]==' ')
                 {
                    this.Select(iIndex-1,0);
                 }
              }
              b_AfterDelete = true;
           }
           // Control characters and the space (codes up to ' ') pass, and so do digits, '-',
           // Delimiter, ',' and '.'. Every other key is swallowed. Pasted text doesn't come
           // through KeyPress; CheckText still rejects it on the text change.
           if (_CheckKeyPress)
           {
              if ((e.KeyChar>' ' &&
                   (e.KeyChar<'0' || e.KeyChar>'9') &&
                   e.KeyChar!='-' &&
                   e.KeyChar!=_Delimiter &&
                   e.KeyChar!=',' && e.KeyChar!='.'))
                 e.Handled = true;
           }
        }
    }
}
