/*
 * Builds a Windows Forms window from an XML description and can write a subset of it back. LoadXml
 * reads a form element whose attributes and nested elements become controls: CreateControl makes
 * each one, SetControlProperty turns attribute text into typed values through the Get* converters,
 * and AddControl attaches it to its parent while a stack remembers the enclosing parents. Event
 * attributes such as onclick store script text in the control's Tag hashtable and subscribe
 * handlers that pass that text to Program.DefRunner, but not while bUpdating is set during loading
 * and Show. fn elements fill htFunctions, the onload scripts wait for DoOnLoad, and after loading
 * htControls maps names to controls. Problems are collected into the Error text instead of being
 * thrown, unless a caller asks for exceptions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;

namespace XmlWin
{
  /// <summary> Formulář načtený ze souboru .form.xml </summary>
  public class XmlForm : Form
  {
    #region CHYBOVÉ HLÁŠKY

    /// <summary>
    /// Message texts that LogError appends to the Error buffer; the ones ending in a colon and
    /// space have the offending value concatenated after them.
    /// </summary>
    private const string csNullInt = "Nelze přetypovat null na integer";
    private const string csNullDouble = "Nelze přetypovat null na double";
    private const string csNullStr = "Nelze přetypovat null na string";
    private const string csNullBool = "Nelze přetypovat null na boolean";
    private const string csInvalidBool = "Neplatná hodnota pro boolean";
    private const string csNullChar = "Nelze přetypovat null na char";
    private const string csEmptyChar = "Nelze přetypovat prázdný řetězec na char";
    private const string csNotDigit = "Není číslice: ";
    private const string csNullColor = "Nelze přetypovat null na color";
    private const string csRGBError = "Chyba v barvě (R,G,B)";
    private const string csRGBInvalidChar = "Neplatný znak v barvě (R,G,B): ";
    private const string csUnkColor = "Neznámý název barvy: ";
    private const string csInvalidColor = "Neplatná barva";
    private const string csInvalidTextAlignment = "Neplatný textalign: ";
    private const string csInvalidScrollBars = "Neplatný scrollbars: ";
    private const string csInvalidOrient = "Neplatná orientation: ";
    private const string csInvalidAnchor = "Neplatná anchor: ";
    private const string csInvalidDock = "Neplatný dock: ";
    private const string csInvalidCursor = "Neplatný cursor: ";
    private const string csErrorCaption = "Chyba";
    private const string csUnkControlType = "Neznámý typ ovládacího prvku: ";
    private const string csImageNotFound = "Obrázek nenalezen: ";
    private const string csCantLoadImage = "Nejde načíst obrázek: ";
    private const string csUnkProperty = "Neznámá vlastnost: ";
    private const string csPageXTab = "Page neodpovídá tab: ";
    private const string csPanelXSplit = "Panel neodpovídá split: ";
    private const string csUnkTSItem = "Neznámý typ položky v toolstrip: ";
    private const string csUnkTSAlignment = "Neznámý toolstripitem align: ";
    private const string csExpNode = "Očekávám node: ";
    private const string csUnkNodeAtr = "Neznámý atribut node: ";
    private const string csUnkComboAtr = "Neznámý atribut komba: ";
    private const string csDuplControlName = "Duplicitní název ovládacího prvku: ";
    private const string csNotForm = "Xml soubor neobsahuje form!";
    private const string csDuplFn = "Duplicitní název funkce: ";
    private const string csNotPanel = "Ve splitu musí být panel: ";
    private const string csTooManyPanels = "Příliš mnoho panelů ve splitu";
    private const string csUnkControlTypeOf = "Neznámý typ ovládacího prvku ";
    private const string csFileNotFound = "Soubor nenalezen: ";
    private const string csInvalidFont = "Neplatný font: ";

    #endregion

    #region deklarace

    // v tomto mi segmentu jsou deklarovány proměnné a metody, které jsou používané 
    // níže v kódu

    #region jména souborů a objektu

    private string sFormFileName = "";
    /// <summary> Název souboru .form.xml </summary>
    public string FormFileName
    {
      // The setter only stores the name; it becomes the base for relative image paths in
      // GetFileName and is shown by the Activated handler.
      get { return sFormFileName; }
      set { sFormFileName = value; }
    }
    /// <summary> Hashtable objektu controls  </summary>
    public Hashtable htControls = null;
    /// <summary> Hashtable uživatelských funkcí  </summary>
    public Hashtable htFunctions = null;

    # endregion

    // // // // // // // // // // // // // // // // // // // // //

    #region logování chyby

    private string sError = "";
    /// <summary> Vrací z bufferu poslední chybové hlášky </summary>
    public string Error
    {
      // Holds every message logged since the last ClearError, each followed by two newlines;
      // LoadXml, LoadXmlControl and SaveXml clear it before they start.
      get { return sError; }
    }
    private void ClearError() { sError = ""; }
    /// <summary>
    /// Appends rather than replaces, so one load can report many problems while carrying on past
    /// each of them.
    /// </summary>
    private void LogError(string asError) { sError += asError + Environment.NewLine + Environment.NewLine; }

    #endregion

    /// <summary> Načítání barev přiřazuje barvám názvy, aby se s nimi
    /// lépe pracovalo. Hashtable vrací barvu podle názvu. </summary>
    private static Hashtable htNamedColors = null;

    #region převod dat

    /// <summary> Pokud je tohle false, LoadXml, SaveXml a barvy 
    /// neřeší, jestli jsou barvy známé. Čte a zapisuje hexadecimální 
    /// nebo (R,G,B). To se hodí, jestliže chceme zvláštní 
    /// formát barvy pro konkrétní formulář </summary>
    private bool bTranslateColors = true;

    /// <summary> Pokud se nahrávají objekty ze souboru, 
    /// tahle proměnná je true. </summary>
    private bool bUpdating = false;

    #region getters

    /// <summary> Vrací objekt beze změny </summary>
    private object Immediate(object ao)
    {
      // The string branch is empty, so every value comes back unchanged; the converters still call
      // it before parsing.
      if (ao is string)
      {
        // neřešíme zde proměnné
      }

      return ao;
    }

    /// <summary>
    /// Converts an attribute value to an int, using max as the base for percentages: "50%" with max
    /// 1920 gives 50 * 1920 / 100 = 960, because the multiplication happens before the integer
    /// division. The word default (any case) and any parse failure give -1, while null is logged
    /// and gives 0.
    /// </summary>
    private int GetInt(object ao, int max)
    {
      int res = 0;
      string sao;

      // Null gives 0, not -1 like a bad string, so callers cannot tell a missing value from a real
      // zero.
      if (ao == null) { LogError(csNullInt); return 0; }
      if (ao is int) return (int)ao;
      // Convert.ToInt32 rounds a double to the nearest integer, taking the even one on a tie, so
      // 2.5 becomes 2 and 3.5 becomes 4.
      if (ao is double) return Convert.ToInt32(ao);

      ao = Immediate(ao);

      try
      {
        // Upper-casing lets "Default" and "default" match; an empty string fails on the
        // last-character index below and ends in the catch as -1.
        sao = ao.ToString().ToUpper();

        if (sao == "DEFAULT") res = -1;
        else if (sao[sao.Length - 1] == '%') 
          res = Convert.ToInt32(sao.Substring(0, sao.Length - 1)) * max / 100;
        else res = Convert.ToInt32(sao);
      }
      catch (Exception e)
      {
        // The whole exception text, stack trace included, goes into the Error buffer.
        LogError(e.ToString());
        res = -1;
      }

      return res;
    }

    private double GetNum(object ao)
    {
      double res = 0.0;

      if (ao == null) { LogError(csNullDouble); return 0.0; }
      if (ao is double) return (double)ao;
      if (ao is decimal) return Convert.ToDouble(ao);

      ao = Immediate(ao);

      try
      {
        res = Convert.ToDouble(ao);
      }
      catch (Exception e)
      {
        LogError(e.ToString());
        res = -1;
      }

      return res;
    }

    /// <summary>
    /// Null is logged and becomes an empty string; any other object becomes its ToString text.
    /// </summary>
    private string GetStr(object ao)
    {
      if (ao == null) { LogError(csNullStr); return ""; }

      ao = Immediate(ao);

      return ao.ToString();
    }

    /// <summary> Jméno souboru, tak jak je zadáno v atributu src 
    /// se případně sloučí do jednoho jména s adresářem 
    /// formuláře. Metoda je vcelku vhodná pro práci s obrázky </summary>
    private string GetFileName(object ao)
    {
      if (ao == null) { LogError(csNullStr); return ""; }

      ao = Immediate(ao);

      // The value is combined with the form's file name by Tools.MergeFileName, so an src
      // attribute can be written relative to the .form.xml file.
      return Tools.MergeFileName(sFormFileName, ao.ToString());
    }

    /// <summary>
    /// Accepts a bool, the strings TRUE, FALSE, T, F, 1 and 0 in any case, or an int where anything
    /// but 0 is true. Anything else, for example "yes", is logged and gives false.
    /// </summary>
    private bool GetBool(object ao)
    {
      string sao;

      if (ao == null) { LogError(csNullBool); return false; }
      if (ao is bool) return (bool)ao;

      ao = Immediate(ao);

      if (ao is string)
      {
        sao = ao.ToString().ToUpper();
        if (sao == "TRUE") return true;
        if (sao == "FALSE") return false;
        if (sao == "T") return true;
        if (sao == "F") return false;
        if (sao == "1") return true;
        if (sao == "0") return false;
      }

      if (ao is int) return ((int)ao != 0);

      LogError(csInvalidBool);
      return false;
    }

    /// <summary>
    /// A string gives its first character, so "," gives ',' and ",." also gives ','; an empty
    /// string or null is logged and gives '?'.
    /// </summary>
    private char GetChar(object ao)
    {
      string sao;

      if (ao == null) { LogError(csNullChar); return '?'; }
      if (ao is char) return (char)ao;

      sao = ao.ToString();

      if (sao.Length > 0) return sao[0];

      LogError(csEmptyChar);
      return '?';
    }

    #region barvy

    /// <summary> Vrací číselnou hodnotu zadaného znaku </summary>
    private int GetHexVal(char chr)
    {
      // Returns the value of one hexadecimal digit, so 'c' and 'C' both give 12; any other
      // character is logged and counts as 0.
      if (chr <= '9' && chr >= '0') return chr - '0';
      if (chr >= 'A' && chr <= 'F') return chr - 'A' + 10;
      if (chr >= 'a' && chr <= 'f') return chr - 'a' + 10;

      LogError(csNotDigit + chr);
      return 0;
    }

    /// <summary> Pokud je moc velká hodnote r, g, b, buď 
    /// dostane zkrácenou hodnotu, nebo rovnou 255. 
    /// Opoak se týká neplatných záporných hodnot </summary>
    private Color MakeColorSafe(int r, int g, int b)
    {
      // Clamps each channel into 0..255 instead of letting Color.FromArgb throw, so (300, -5, 128)
      // becomes (255, 0, 128).
      if (r > 255) r = 255;
      if (r < 0) r = 0;
      if (g > 255) g = 255;
      if (g < 0) g = 0;
      if (b > 255) b = 255;
      if (b < 0) b = 0;
      return Color.FromArgb(r, g, b);
    }

    /// <summary>
    /// A string is upper-cased and read in one of three forms: "(r,g,b)" in decimal, "#rrggbb" in
    /// hexadecimal, or a name from htNamedColors. A Color object passes through unchanged;
    /// everything else is logged and gives black.
    /// </summary>
    private Color GetColor(object ao)
    {
      int r, g, b;
      string sao;
      int i;

      if (ao == null) { LogError(csNullColor); return Color.Black; }

      ao = Immediate(ao);

      if (ao is string)  // jinak, může to být object
      {
        sao = ao.ToString().ToUpper();
        // A value that starts with a quote loses its first and last character, so "\"red\""
        // becomes RED before the checks below.
        if (sao.Length > 1 && sao[0] == '"')
          sao = sao.Substring(1, sao.Length - 2);

        // RGB hodnota beru číselnou hodnotu po jednom pismenku
        // a ukládám ji do proměnné val, v proměnné n se uloží index 
        // hodnoty

        if (sao.Length > 6 && sao[0] == '(')
        {
          r = g = b = 0;

          int val = 0, n = 0;

          // Digits build up val; each comma or closing parenthesis stores val in the next channel
          // and resets it. A percent sign scales the digits read so far to 0..255, so
          // "(50%,0,100)" gives r = 50 * 255 / 100 = 127, g = 0, b = 100. Spaces are skipped.
          for (i = 1; i < sao.Length; i++)
          {
            if (sao[i] >= '0' && sao[i] <= '9')
            {
              val = val * 10 + (sao[i] - '0');
            }
            else if (sao[i] == ',' || sao[i] == ')')
            {
              // A fourth number, as in "(1,2,3,4)", is logged as an RGB error; the first three
              // channels are still used.
              if (n == 0) r = val; else if (n == 1) g = val; else if (n == 2) b = val;
              else LogError(csRGBError);
              n++;
              val = 0;
            }
            else if (sao[i] == '%')
            {
              val = val * 255 / 100;
            }
            else if (sao[i] != ' ') // bíle mezery :-)
            {
              LogError(csRGBInvalidChar + sao[i]);
            }
          }
          // Channels that never got a value stay 0, so "(10,20)  " gives (10, 20, 0).
          return MakeColorSafe(r, g, b);
        }
        else if (sao.Length > 6 && sao[0] == '#')
        {
          // Exactly the six characters after '#' are read and any further ones are ignored, so
          // "#FF8000" gives r = 15 * 16 + 15 = 255, g = 8 * 16 + 0 = 128, b = 0.
          r = GetHexVal(sao[1]) * 16 + GetHexVal(sao[2]);
          g = GetHexVal(sao[3]) * 16 + GetHexVal(sao[4]);
          b = GetHexVal(sao[5]) * 16 + GetHexVal(sao[6]);
          return MakeColorSafe(r, g, b);
        }
        else if (htNamedColors.Contains(sao)) // jménná hodnota je v bychlé hashtable
          return (Color)htNamedColors[sao];
        else { LogError(csUnkColor + sao); return Color.Black; }
      }

      // Reached only for non-string values, for example a Color passed in directly from script
      // code.
      if (ao is Color) return (Color)ao;

      LogError(csInvalidColor); return Color.Black;
    }

    #endregion

    /// <summary>
    /// Matches left, center and right in any case; null or any other text is logged and gives Left.
    /// </summary>
    private HorizontalAlignment GetTextAlignment(object ao)
    {
      string sao = "";

      if (ao != null)
      {
        ao = Immediate(ao);

        sao = ao.ToString().ToUpper();

        if (sao == "LEFT") return HorizontalAlignment.Left;
        if (sao == "CENTER") return HorizontalAlignment.Center;
        if (sao == "RIGHT") return HorizontalAlignment.Right;
      }
      LogError(csInvalidTextAlignment + sao);
      return HorizontalAlignment.Left;
    }

    /// <summary>
    /// Matches both, none, horizontal and vertical in any case; anything else is logged and gives
    /// None.
    /// </summary>
    private ScrollBars GetScrollBars(object ao)
    {
      string sao = "";

      if (ao != null)
      {
        ao = Immediate(ao);

        sao = ao.ToString().ToUpper();

        if (sao == "BOTH") return ScrollBars.Both;
        if (sao == "NONE") return ScrollBars.None;
        if (sao == "HORIZONTAL") return ScrollBars.Horizontal;
        if (sao == "VERTICAL") return ScrollBars.Vertical;
      }
      LogError(csInvalidScrollBars + sao);
      return ScrollBars.None;
    }

    /// <summary>
    /// Unknown text and null are logged and fall back to Vertical.
    /// </summary>
    private Orientation GetOrientation(object ao)
    {
      string sao = "";

      if (ao != null)
      {
        ao = Immediate(ao);
        sao = ao.ToString().ToUpper();
        if (sao == "HORIZONTAL") return Orientation.Horizontal;
        if (sao == "VERTICAL") return Orientation.Vertical;
      }
      LogError(csInvalidOrient + sao);
      return Orientation.Vertical;
    }

    /// <summary> Dokáže prozpoznat kombinace anchorů 
    /// stylem LEFT, TOP apod... </summary>
    private AnchorStyles GetAnchor(object ao)
    {
      // Splits on commas and ORs the flags together, so "top, left" gives Top | Left. NONE adds
      // nothing, an unknown word is logged while the others still count, and null returns None
      // without logging.
      AnchorStyles res = AnchorStyles.None;
      string sao;

      if (ao != null)
      {
        ao = Immediate(ao);

        sao = ao.ToString().ToUpper();

        foreach (string st in sao.Split(','))
        {
          string s = st.Trim();
          // Because AnchorStyles.ToString writes combined flags as "Top, Left", the text that
          // GetControlProperty returns for ANCHOR parses back here.
          if (s == "TOP") res |= AnchorStyles.Top;
          else if (s == "BOTTOM") res |= AnchorStyles.Bottom;
          else if (s == "LEFT") res |= AnchorStyles.Left;
          else if (s == "RIGHT") res |= AnchorStyles.Right;
          else if (s == "NONE") { }
          else LogError(csInvalidAnchor + s);
        }
      }
      return res;
    }

    /// <summary>
    /// Accepts the DockStyle names in any case; unknown text and null are logged and give None.
    /// </summary>
    private DockStyle GetDock(object ao)
    {
      string sao = "";

      if (ao != null)
      {
        ao = Immediate(ao);

        sao = ao.ToString().ToUpper();

        if (sao == "NONE") return DockStyle.None;
        if (sao == "TOP") return DockStyle.Top;
        if (sao == "BOTTOM") return DockStyle.Bottom;
        if (sao == "LEFT") return DockStyle.Left;
        if (sao == "RIGHT") return DockStyle.Right;
        if (sao == "FILL") return DockStyle.Fill;
      }
      LogError(csInvalidDock + sao);
      return DockStyle.None;
    }

    private Cursor GetCursor(object ao)
    {
      string sao = "";

      if (ao != null)
      {
        ao = Immediate(ao);

        sao = ao.ToString().ToUpper();

        if (sao == "DEFAULT") return Cursors.Default;
        if (sao == "ARROW") return Cursors.Arrow;
        if (sao == "APPSTARTING") return Cursors.AppStarting;
        if (sao == "CROSS") return Cursors.Cross;
        if (sao == "HAND") return Cursors.Hand;
        if (sao == "HELP") return Cursors.Help;
        if (sao == "HSPLIT") return Cursors.HSplit;
        if (sao == "IBEAM" || sao == "I") return Cursors.IBeam;
        if (sao == "NO") return Cursors.No;
        if (sao == "NOMOVE2D") return Cursors.NoMove2D;
        if (sao == "NOMOVEHORIZ") return Cursors.NoMoveHoriz;
        if (sao == "NOMOVEVERT") return Cursors.NoMoveVert;
        if (sao == "PANEAST") return Cursors.PanEast;
        if (sao == "PANNE") return Cursors.PanNE;
        if (sao == "PANNORTH") return Cursors.PanNorth;
        if (sao == "PANNW") return Cursors.PanNW;
        if (sao == "PANSE") return Cursors.PanSE;
        if (sao == "PANSOUTH") return Cursors.PanSouth;
        if (sao == "PANSW") return Cursors.PanSW;
        if (sao == "PANWEST") return Cursors.PanWest;
        if (sao == "SIZEALL") return Cursors.SizeAll;
        if (sao == "SIZENESW") return Cursors.SizeNESW;
        if (sao == "SIZENS") return Cursors.SizeNS;
        if (sao == "SIZENWSE") return Cursors.SizeNWSE;
        if (sao == "SIZEWE") return Cursors.SizeWE;
        if (sao == "UPARROW") return Cursors.UpArrow;
        if (sao == "VSPLIT") return Cursors.VSplit;
        if (sao == "WAITCURSOR" || sao == "WAIT") return Cursors.WaitCursor;
      }

      LogError(csInvalidCursor + sao);
      return Cursors.Default;
    }

    /// <summary>
    /// Reads "name;flag;flag;size". The name comes first, and the other parts may appear in any
    /// order: b, i, u and s add bold, italic, underline and strikeout, and anything else is parsed
    /// as the size. For example "name;b;12" gives a 12 point bold font. Without a size the font is
    /// 8 point regular, and null returns null without logging.
    /// </summary>
    private Font GetFont(object ao)
    {
      if (ao == null) return null;

      string s = ao.ToString();

      string[] ss = s.Split(';');

      string name = ss[0];
      float size = 8;
      FontStyle style = FontStyle.Regular;

      for (int i = 1; i < ss.Length; i++)
      {
        s = ss[i].ToUpper();

        if (s == "B") style |= FontStyle.Bold;
        else if (s == "I") style |= FontStyle.Italic;
        else if (s == "U") style |= FontStyle.Underline;
        else if (s == "S") style |= FontStyle.Strikeout;
        else
        {
          try
          {
            // The size is parsed with the current culture, so a decimal size must use that
            // culture's separator; an unparsable part is logged and the previous size is kept.
            size = (float)Convert.ToDouble(s);
          }
          catch (Exception)
          {
            LogError(csInvalidFont + s);
          }
        }
      }

      return new Font(name, size, style);
    }

    #endregion

    #region setters

    /// <summary>
    /// With translation on, a color that equals an entry in the named table is written as that name
    /// in lower case, so the lowercase name parses back in GetColor. Color equality also compares
    /// whether a color is named, so a color built from numbers is written as "(r,g,b)" even when
    /// its channels match a named entry. The alpha channel is not written.
    /// </summary>
    private string ColorToString(Color co)
    {
      if (bTranslateColors)
        foreach (DictionaryEntry de in htNamedColors)
          if ((Color)de.Value == co)
            return de.Key.ToString().ToLower();

      return "(" + co.R.ToString() + "," + co.G.ToString() + "," + co.B.ToString() + ")";
    }

    private string BoolToString(bool ab)
    {
      if (ab) return "true"; else return "false";
    }

    /// <summary>
    /// The lowercase words match what GetTextAlignment accepts, so saved values load back.
    /// </summary>
    private string TextAlignToString(HorizontalAlignment aha)
    {
      switch (aha)
      {
        case HorizontalAlignment.Left: return "left";
        case HorizontalAlignment.Center: return "center";
        case HorizontalAlignment.Right: return "right";
        default: return "none";
      }
    }

    /// <summary>
    /// None and any value not listed are written as none, which GetScrollBars reads back as
    /// ScrollBars.None.
    /// </summary>
    private string ScrollBarsToString(ScrollBars asb)
    {
      switch (asb)
      {
        case ScrollBars.Both: return "both";
        case ScrollBars.Horizontal: return "horizontal";
        case ScrollBars.Vertical: return "vertical";
        default: return "none";
      }
    }

    #endregion


    #endregion
    #endregion

    ///////////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////
    #region proměnné a jejich modifikování a funkce na zpracování obrázků

    #region bufferování obrázků

    /// <summary> Názvy načítaných obrázků. </summary>
    private List<string> lsImageFileNames = null;

    /// <summary> Seznam ovládacích prvků, které potřebují načítat obrázek 
    /// sdostupného v souboru. </summary>
    private List<Control> lsImageControls = null;

    #endregion

    /// <summary>
    /// Size of the primary screen, taken in the constructor; it is the base when x, y, w or h is
    /// given as a percentage.
    /// </summary>
    private int iMaxX = 0; // size primary monitoru
    private int iMaxY = 0;

    /// <summary>
    ///  Vlastnost form nemá vlastnost onload v době vytváření formuláře. K zavolání 
    /// slouží proměnná sOnLoad
    /// </summary>
    private string sOnLoad = "";

    #endregion    
    ///////////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////
    #region metody loadování a zjišťování jmen controls

    public XmlForm()
      : base()
    {
      // The color table is static and shared by all forms, so it is built only when the first form
      // is constructed; ReloadColors rebuilds it.
      if (htNamedColors == null) LoadColorsInner();

      // Percentages are always taken from the primary screen, whatever screen the form later
      // appears on.
      Rectangle dimensions = Screen.PrimaryScreen.Bounds;
      iMaxX = dimensions.Width;
      iMaxY = dimensions.Height;
      // Both handlers tie the form to Program.frmMain, which tracks the active form and its file
      // name.
      this.Activated += new EventHandler(XmlForm_Activated);
      this.FormClosed += new FormClosedEventHandler(XmlForm_FormClosed);
    }

    private void XmlForm_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Closing tells the main form to drop this form and stops the shared image buffer from
      // loading more images.
      Program.frmMain.UndoCurrentForm(this);
      Program.DefImageBuffer.AbortLoading();
    }

    private void XmlForm_Activated(object sender, EventArgs e)
    {
      // Whenever the form gains focus the main form shows its file name and treats it as the
      // current form.
      MainForm f = Program.frmMain;
      f.SetURL(sFormFileName);
      f.CurrentForm = this;
    }

    #region myšy a klávesy

    /// <summary>
    /// Every control handler follows the same steps: it publishes the sender to the runner as the
    /// variable sender, then runs the script stored under its key in the control's Tag. A control
    /// without that key gives null to Execute.
    /// </summary>
    private void ctl_Click(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONCLICK"));
    }

    private void ctl_Changed(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONCHANGE"));
    }

    private void ctl_Resize(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONRESIZE"));
    }

    private void ctl_MouseEnter(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONMOUSEENTER"));
    }

    private void ctl_MouseLeave(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONMOUSELEAVE"));
    }

    private void ctl_DoubleClick(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONDOUBLECLICK"));
    }

    /// <summary>
    /// TreeView events use TreeViewEventArgs, but only the sender and the stored ONEXPAND script
    /// are used.
    /// </summary>
    private void ctl_AfterExpand(object sender, TreeViewEventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONEXPAND"));
    }

    private void ctl_AfterCollapse(object sender, TreeViewEventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTag((Control)sender, "ONCOLLAPSE"));
    }
    #endregion

    #region TOOLSTRIP

    /// <summary>
    /// ToolStrip items are not Controls, so these handlers read the script through GetTagTS from
    /// the item's own Tag.
    /// </summary>
    private void tsi_Click(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTagTS((ToolStripItem)sender, "ONCLICK"));
    }

    private void tsi_SelectedIndexChanged(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTagTS((ToolStripItem)sender, "ONCHANGE"));
    }

    /// <summary>
    /// Text changes and selection changes of toolstrip items both run the script stored under
    /// ONCHANGE.
    /// </summary>
    private void tsi_TextChanged(object sender, EventArgs e)
    {
      Program.DefRunner.SetVar("sender", sender);
      Execute(GetTagTS((ToolStripItem)sender, "ONCHANGE"));
    }

    #endregion

    #region onchange apod.

    /// <summary> Uloží hodnotu pod daným jménem do hashtable 
    /// v Tagu ovládacího prvku. </summary>
    public void SetTag(Control c, string sName, object oValue)
    {
      // Tag is created as a Hashtable on first use; the cast that follows requires that nothing
      // else was ever stored in Tag.
      if (c.Tag == null) c.Tag = new Hashtable();
      Hashtable ht = (Hashtable)c.Tag;

      // An existing key is overwritten, so setting the same script attribute twice keeps only the
      // later text.
      if (ht.Contains(sName))
      {
        ht[sName] = oValue;
      }
      else ht.Add(sName, oValue);
    }

    /// <summary> Vrací hodnotu s daným jménem z hashtable v Tagu 
    /// ovládacího prvku. Pokud control nemá tag, vrací null </summary>
    public object GetTag(Control c, string sName)
    {
      // Both a control without a Tag and a missing key give null, since the Hashtable indexer
      // returns null for an absent key.
      if (c.Tag == null) return null; // ten control nemá tag

      Hashtable htTag = (Hashtable)c.Tag;

      return htTag[sName];
    }

    #endregion

    #region vytváření a spouštění

    /// <summary>
    /// Maps an element name, in any case and with several aliases, to a new control. An unknown
    /// name is logged and gives a plain Control, so loading carries on and the element's attributes
    /// and children still have a target.
    /// </summary>
    public Control CreateControl(string asControlType)
    {
      string sCType = asControlType.ToUpper();

      // TextBoxu je několik druhů. Type datetimepicker je pro datum a čas.

      if (sCType == "INT" || sCType == "TEXTBOXINT") return new XmlWin.Controls.TextBoxExInt();
      if (sCType == "NUM" || sCType == "TEXTBOXNUM") return new XmlWin.Controls.TextBoxExNum();
      if (sCType == "TEXT" || sCType == "TEXTBOX" || sCType == "INPUT") return new XmlWin.Controls.TextBoxEx();
      if (sCType == "EDIT")
      {
        // edit is a multiline text box with both scroll bars and no word wrap, for longer text.
        XmlWin.Controls.TextBoxEx tbx = new XmlWin.Controls.TextBoxEx();
        tbx.Multiline = true;
        tbx.ScrollBars = ScrollBars.Both;
        tbx.WordWrap = false;
        return tbx;
      }
      if (sCType == "BUTTON") return new Button();
      if (sCType == "CHECK" || sCType == "CHECKBOX") return new CheckBox();
      if (sCType == "RADIO" || sCType == "RADIOBUTTON") return new RadioButton();
      if (sCType == "COMBO" || sCType == "COMBOBOX") return new ComboBox();
      if (sCType == "LABEL") return new Label();
      if (sCType == "DATE" || sCType == "DATETIMEPICKER") return new DateTimePicker();
      if (sCType == "PROGRES" || sCType == "PROGRESSBAR")
      {
        // The progress bar starts with the range 0..100, which matches the base that GetInt uses
        // for percentages of value, min and max.
        ProgressBar p = new ProgressBar();
        p.Minimum = 0;
        p.Maximum = 100;
        return p;
      }
      if (sCType == "IMG" || sCType == "IMAGE" || sCType == "PICTUREBOX")
      {
        // BeginInit is paired with the EndInit in AddControl, which runs once the picture box is
        // added to its parent.
        PictureBox p = new PictureBox();
        ((ISupportInitialize)p).BeginInit();

        return p;
      }
      if (sCType == "TAB" || sCType == "TABCONTROL") return new TabControl();
      if (sCType == "PAGE" || sCType == "TABPAGE") return new TabPage();
      if (sCType == "GROUP" || sCType == "GROUPBOX") return new GroupBox();
      if (sCType == "SPLIT" || sCType == "SPLITCONTAINER") return new SplitContainer();
      if (sCType == "PANEL") return new Panel();
      if (sCType == "LIST" || sCType == "LISTVIEW") return new ListView();
      if (sCType == "GRID" || sCType == "DATAGRIDVIEW") return new DataGridView();
      if (sCType == "TREE" || sCType == "TREEVIEW") return new TreeView();

      // The old ToolBar and the newer ToolStrip are both available; LoadXmlInner reads child items
      // only for ToolStrip.
      if (sCType == "TOOLBAR") return new ToolBar();
      if (sCType == "TOOLSTRIP") return new ToolStrip();

      if (sCType == "FORM") return new Form();
      if (sCType == "CONTROL") return new Control();

      // The name is logged in upper case, as it was compared.
      LogError(csUnkControlType + sCType);
      return new Control();
    }

    /// <summary> Testuje název každého name, nastavuje odpovídající 
    /// vlastnosti ovládacího prvku aCtl </summary>
    public int SetControlProperty(Control actl, string asPropName, object aoPropValue)
    {
      // Returns 0 when the property was applied, 2 when the name is known but does not fit this
      // control type, and 1 for an unknown name, which is also logged. The loaders in this file
      // ignore the result, so only case 1 leaves a trace in Error.
      string sName = asPropName.ToUpper();

      Control ic = actl;

      // VALUE means something different for each type: text for a text box, the checked state for
      // check and radio buttons, the position for a progress bar, the item with the matching value
      // for a combo box, and the page index for a tab control.
      if (sName == "VALUE")
      {
        // default hodnota různých controlú. 
        if (ic is TextBox) ic.Text = GetStr(aoPropValue);
        else if (ic is CheckBox) ((CheckBox)ic).Checked = GetBool(aoPropValue);
        else if (ic is RadioButton) ((RadioButton)ic).Checked = GetBool(aoPropValue);
        else if (ic is ProgressBar) ((ProgressBar)ic).Value = GetInt(aoPropValue, 100);
        else if (ic is ComboBox)
        {
          // Items are compared by the string form of their Value, so value 5 matches item value
          // "5"; if several items match, the last one stays selected. An item that is not a
          // ComboBoxItemEx makes the loop throw, and the exception is logged.
          try
          {
            foreach (Tools.ComboBoxItemEx cbie in ((ComboBox)ic).Items)
              if (Convert.ToString(cbie.Value) == Convert.ToString(aoPropValue)) ((ComboBox)ic).SelectedItem = cbie;
          }
          catch (Exception eCombo)
          {
            LogError(eCombo.ToString());
          }
        }
        else if (ic is TabControl)
        {
          // For a TabControl the value is a page index, and a percentage is taken of the page
          // count. Out-of-range indexes are ignored. While the form loads there are no pages yet,
          // so the value is kept as SELECTEDINDEX is.
          if (((TabControl)ic).TabCount == 0) return SetControlProperty(ic, "SELECTEDINDEX", aoPropValue);
          // The base for a percentage is the number of pages, so "50%" with 4 pages gives page 2.
          int iIndex = GetInt(aoPropValue, ((TabControl)ic).TabPages.Count);
          if (iIndex >= 0 && iIndex < ((TabControl)ic).TabCount)
            ((TabControl)ic).SelectedIndex = iIndex;
        }
        else return 2;
        // Reached by every VALUE case except the TabControl with no pages, which returns what the
        // SELECTEDINDEX branch returns.
        return 0;
      }

      if (sName == "TEXT")
      {
        ic.Text = GetStr(aoPropValue);
        return 0;
      }

      if (sName == "NAME")
      {
        ic.Name = GetStr(aoPropValue);
        return 0;
      }
      // Each of x, y, w and h changes one coordinate and keeps the other, so attribute order does
      // not matter; percentages are of the screen width or height, and w="50%" on a 1920 pixel
      // screen gives 960.
      if (sName == "X")
      {
        ic.Location = new Point(GetInt(aoPropValue, iMaxX), ic.Location.Y);
        return 0;
      }
      if (sName == "Y")
      {
        ic.Location = new Point(ic.Location.X, GetInt(aoPropValue, iMaxY));
        return 0;
      }
      if (sName == "W")
      {
        // A "default" width gives -1 here, and AddControl later uses a negative size to size a
        // picture box from its image.
        ic.Size = new Size(GetInt(aoPropValue, iMaxX), ic.Size.Height);
        return 0;
      }
      if (sName == "H")
      {
        ic.Size = new Size(ic.Size.Width, GetInt(aoPropValue, iMaxY));
        return 0;
      }
      if (sName == "BACKCOLOR")
      {
        ic.BackColor = GetColor(aoPropValue);
        return 0;
      }
      if (sName == "FORECOLOR")
      {
        ic.ForeColor = GetColor(aoPropValue);
        return 0;
      }
      if (sName == "TABINDEX")
      {
        // The base of 100 matters only for a percentage; "3" sets tab index 3.
        ic.TabIndex = GetInt(aoPropValue, 100);
        return 0;
      }
      if (sName == "TABSTOP")
      {
        ic.TabStop = GetBool(aoPropValue);
        return 0;
      }
      if (sName == "ENABLED")
      {
        ic.Enabled = GetBool(aoPropValue);
        return 0;
      }
      if (sName == "VISIBLE")
      {
        ic.Visible = GetBool(aoPropValue);
        return 0;
      }

      if (sName == "ANCHOR")
      {
        ic.Anchor = GetAnchor(aoPropValue);
        return 0;
      }
      if (sName == "DOCK")
      {
        ic.Dock = GetDock(aoPropValue);
        return 0;
      }
      if (sName == "CURSOR")
      {
        ic.Cursor = GetCursor(aoPropValue);
        return 0;
      }
      if (sName == "FONT")
      {
        // GetFont returns null for a null value, and the result is assigned as it is.
        actl.Font = GetFont(aoPropValue);
        return 0;
      }

      // The script text is stored in the Tag and the shared handler is subscribed; each call
      // subscribes again, so the handler runs once for each subscription.
      if (sName == "ONCLICK")
      {
        SetTag(actl, "ONCLICK", aoPropValue);
        actl.Click += new EventHandler(ctl_Click);
        return 0;
      }
      // The script is stored before the type check, so a control with no change event keeps the
      // text but returns 2 and never runs it.
      if (sName == "ONCHANGE")
      {
        SetTag(actl, "ONCHANGE", aoPropValue);
        if (actl is TextBox)
        {
          ((TextBox)actl).TextChanged += new EventHandler(ctl_Changed);
          return 0;
        }
        if (actl is CheckBox)
        {
          ((CheckBox)actl).CheckedChanged += new EventHandler(ctl_Changed);
          return 0;
        }
        if (actl is RadioButton)
        {
          ((RadioButton)actl).CheckedChanged += new EventHandler(ctl_Changed);
          return 0;
        }
        if (actl is ComboBox)
        {
          ((ComboBox)actl).SelectedIndexChanged += new EventHandler(ctl_Changed);
          return 0;
        }
        if (actl is DateTimePicker)
        {
          ((DateTimePicker)actl).ValueChanged += new EventHandler(ctl_Changed);
          return 0;
        }
        if (actl is TabControl)
        {
          ((TabControl)actl).SelectedIndexChanged += new EventHandler(ctl_Changed);
          return 0;
        }
        if (actl is TreeView)
        {
          ((TreeView)actl).AfterSelect += new TreeViewEventHandler(ctl_Changed);
          return 0;
        }
        return 2;
      }

      if (sName == "ONRESIZE")
      {
        SetTag(actl, "ONRESIZE", aoPropValue);
        actl.Resize += new EventHandler(ctl_Resize);
        return 0;
      }
      if (sName == "ONDOUBLECLICK")
      {
        SetTag(actl, "ONDOUBLECLICK", aoPropValue);
        actl.DoubleClick += new EventHandler(ctl_DoubleClick);
        return 0;
      }
      if (sName == "ONMOUSEOVER")
      {
        // The attribute is onmouseover, but the script is stored under ONMOUSEENTER, the key that
        // ctl_MouseEnter reads.
        SetTag(actl, "ONMOUSEENTER", aoPropValue);
        actl.MouseEnter += new EventHandler(ctl_MouseEnter);
        return 0;
      }
      if (sName == "ONMOUSEOUT")
      {
        // Likewise onmouseout is stored under ONMOUSELEAVE for ctl_MouseLeave.
        SetTag(actl, "ONMOUSELEAVE", aoPropValue);
        actl.MouseLeave += new EventHandler(ctl_MouseLeave);
        return 0;
      }
      // onload scripts from any element are joined with ';' into one script and are not run here;
      // two onload attributes "a()" and "b()" give "a();b()", which DoOnLoad runs later.
      if (sName == "ONLOAD")
      {
        if (sOnLoad != "") sOnLoad += ";";
        sOnLoad += aoPropValue.ToString();
        return 0;
      }
      if (sName == "ONEXPAND")
      {
        // Expand and collapse scripts apply only to tree views; on any other control they return 2
        // and are not stored.
        if (ic is TreeView)
        {
          SetTag(actl, "ONEXPAND", aoPropValue);
          ((TreeView)ic).AfterExpand += new TreeViewEventHandler(ctl_AfterExpand);
          return 0;
        }
        return 2;
      }
      if (sName == "ONCOLLAPSE")
      {
        if (ic is TreeView)
        {
          SetTag(actl, "ONCOLLAPSE", aoPropValue);
          ((TreeView)ic).AfterCollapse += new TreeViewEventHandler(ctl_AfterCollapse);
          return 0;
        }
        return 2;
      }

      if (sName == "MAXLEN")
      {
        if (ic is TextBox)
        {
          ((TextBox)ic).MaxLength = GetInt(aoPropValue, 100);
          return 0;
        }
        return 2;
      }
      if (sName == "MULTILINE")
      {
        if (ic is TextBox)
        {
          ((TextBox)ic).Multiline = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }
      if (sName == "TEXTALIGN")
      {
        if (ic is TextBox)
        {
          ((TextBox)ic).TextAlign = GetTextAlignment(aoPropValue);
          return 0;
        }
        return 2;
      }
      if (sName == "READONLY")
      {
        if (ic is TextBox)
        {
          ((TextBox)ic).ReadOnly = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }
      if (sName == "SCROLLBARS")
      {
        if (ic is TextBox)
        {
          ((TextBox)ic).ScrollBars = GetScrollBars(aoPropValue);
          return 0;
        }
        return 2;
      }

      // uppercase, regex and enteristab need a TextBoxEx or a derived type; delimiter and fraction
      // need the numeric TextBoxExNum.
      if (sName == "UPPERCASE")
      {
        if (ic is XmlWin.Controls.TextBoxEx)
        {
          ((XmlWin.Controls.TextBoxEx)ic).UpperCase = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }

      if (sName == "REGEX")
      {
        if (ic is XmlWin.Controls.TextBoxEx)
        {
          ((XmlWin.Controls.TextBoxEx)ic).RegEx = GetStr(aoPropValue);
          return 0;
        }
        return 2;
      }

      if (sName == "DELIMITER")
      {
        if (ic is XmlWin.Controls.TextBoxExNum)
        {
          ((XmlWin.Controls.TextBoxExNum)ic).Delimiter = GetChar(aoPropValue);
          return 0;
        }
        return 2;
      }

      if (sName == "FRACTION")
      {
        if (ic is XmlWin.Controls.TextBoxExNum)
        {
          ((XmlWin.Controls.TextBoxExNum)ic).Fraction = GetInt(aoPropValue, 100); 
          return 0;
        }
        return 2;
      }
      if (sName == "ENTERISTAB")
      {
        if (ic is XmlWin.Controls.TextBoxEx)
        {
          ((XmlWin.Controls.TextBoxEx)ic).EnterIsTab = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }


      if (sName == "CHECKED")
      {
        if (ic is CheckBox)
        {
          ((CheckBox)ic).Checked = GetBool(aoPropValue);
          return 0;
        }
        if (ic is RadioButton)
        {
          ((RadioButton)ic).Checked = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }

      // The keywords short, long and time choose a built-in format. Any other text becomes a
      // custom pattern and keeps its original case, because in a pattern such as "dd.MM.yyyy" MM
      // means months while mm means minutes.
      if (sName == "FORMAT")
      {
        string s = GetStr(aoPropValue);
        string su = s.ToUpper();
        if (su == "SHORT") ((DateTimePicker)ic).Format = DateTimePickerFormat.Short;
        else if (su == "LONG") ((DateTimePicker)ic).Format = DateTimePickerFormat.Long;
        else if (su == "TIME") ((DateTimePicker)ic).Format = DateTimePickerFormat.Time;
        else
        {
          ((DateTimePicker)ic).CustomFormat = s;
          ((DateTimePicker)ic).Format = DateTimePickerFormat.Custom;
        }
        return 0;
      }

      // max and min set the progress bar range, with percentages of 100.
      if (sName == "MAX")
      {
        ((ProgressBar)ic).Maximum = GetInt(aoPropValue, 100);
        return 0;
      }

      if (sName == "MIN")
      {
        ((ProgressBar)ic).Minimum = GetInt(aoPropValue, 100);
        return 0;
      }

      // The index is only stored in the Tag here; AddControl applies it when the tab control is
      // added to its parent, because only then have its pages been added.
      if (sName == "SELECTEDINDEX")
      {
        if (ic is TabControl)
        {
          SetTag(ic, "SELECTEDINDEX", GetInt(aoPropValue, ((TabControl)ic).TabPages.Count));
          return 0;
        }
        return 2;
      }

      if (sName == "ORIENTATION")
      {
        if (ic is SplitContainer)
        {
          ((SplitContainer)ic).Orientation = GetOrientation(aoPropValue);
          return 0;
        }
        return 2;
      }
      // Percentages for the splitter width, increment and minimum panel sizes are all of the
      // container's width, whatever its orientation.
      if (sName == "SPLITTERWIDTH")
      {
        if (ic is SplitContainer)
        {
          ((SplitContainer)ic).SplitterWidth = GetInt(aoPropValue, ((SplitContainer)ic).Size.Width);
          return 0;
        }
        return 2;
      }
      if (sName == "SPLITTERDISTANCE")
      {
        if (ic is SplitContainer)
        {
          // A horizontal splitter moves up and down, so a percentage is of the height.
          ((SplitContainer)ic).SplitterDistance = GetInt(aoPropValue, ((SplitContainer)ic).Orientation == Orientation.Horizontal ? ((SplitContainer)ic).Size.Height : ((SplitContainer)ic).Size.Width);
          return 0;
        }
        return 2;
      }
      if (sName == "SPLITTERINCREMENT")
      {
        if (ic is SplitContainer)
        {
          ((SplitContainer)ic).SplitterIncrement = GetInt(aoPropValue, ((SplitContainer)ic).Size.Width);
          return 0;
        }
        return 2;
      }
      if (sName == "PANEL1MINSIZE")
      {
        if (ic is SplitContainer)
        {
          ((SplitContainer)ic).Panel1MinSize = GetInt(aoPropValue, ((SplitContainer)ic).Size.Width);
          return 0;
        }
        return 2;
      }
      // Collapsing one panel gives the other panel the whole area.
      if (sName == "PANEL1COLLAPSED")
      {
        if (ic is SplitContainer)
        {
          ((SplitContainer)ic).Panel1Collapsed = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }
      if (sName == "PANEL2MINSIZE")
      {
        if (ic is SplitContainer)
        {
          ((SplitContainer)ic).Panel2MinSize = GetInt(aoPropValue, ((SplitContainer)ic).Size.Width);
          return 0;
        }
        return 2;
      }
      if (sName == "PANEL2COLLAPSED")
      {
        if (ic is SplitContainer)
        {
          ((SplitContainer)ic).Panel2Collapsed = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }

      if (sName == "AUTOSCROLL")
      {
        if (ic is Panel)
        {
          ((Panel)ic).AutoScroll = GetBool(aoPropValue);
          return 0;
        }
        return 2;
      }

      // src, image and img are the same property. The path is resolved relative to the form file
      // and given to the shared image buffer, which either sets the image or queues it;
      // LoadXmlInner starts the queue with StartLoading after the whole file is read.
      if (sName == "SRC" || sName == "IMAGE" || sName == "IMG")
      {
        if (ic is PictureBox)
        {
          string sFile = GetFileName(aoPropValue);
          Program.DefImageBuffer.SetImageOrAddToQueue(sFile, (PictureBox)ic);
          return 0;
        }
        return 2;
      }

      LogError(csUnkProperty + sName);
      return 1;
    }

    /// <summary>
    /// Mirrors SetControlProperty for reading. Colors come back as strings in the same format that
    /// GetColor reads, and enums as their ToString text. Unlike the setter, an unknown name, or a
    /// name that does not fit the control type, throws instead of logging.
    /// </summary>
    public object GetControlProperty(Control actl, string asPropName)
    {
      string s = asPropName.ToUpper();

      // A VALUE request for a type not listed here falls through the other checks and reaches the
      // final throw.
      if (s == "VALUE")
      {
        // The numeric text boxes are tested before TextBox so that their typed GetValue result
        // wins over plain text.
        if (actl is XmlWin.Controls.TextBoxExNum) return ((XmlWin.Controls.TextBoxExNum)actl).GetValue();
        if (actl is XmlWin.Controls.TextBoxExInt) return ((XmlWin.Controls.TextBoxExInt)actl).GetValue();
        if (actl is TextBox) return actl.Text;
        if (actl is CheckBox) return ((CheckBox)actl).Checked;
        if (actl is RadioButton) return ((RadioButton)actl).Checked;
        if (actl is ProgressBar) return ((ProgressBar)actl).Value;
        // Gives the Value of the selected item, or null when nothing is selected or the item is
        // not a ComboBoxItemEx.
        if (actl is ComboBox) return (((ComboBox)actl).SelectedItem as Tools.ComboBoxItemEx)?.Value;
        if (actl is TabControl) return ((TabControl)actl).SelectedIndex;
      }

      if (s == "TEXT") return actl.Text;

      if (s == "NAME") return actl.Name;
      if (s == "X") return actl.Location.X;
      if (s == "Y") return actl.Location.Y;
      if (s == "W") return actl.Size.Width;
      if (s == "H") return actl.Size.Height;
      if (s == "BACKCOLOR") return ColorToString(actl.BackColor);
      if (s == "FORECOLOR") return ColorToString(actl.ForeColor);
      if (s == "TABINDEX") return actl.TabIndex;
      if (s == "TABSTOP") return actl.TabStop;
      if (s == "ENABLED") return actl.Enabled;
      if (s == "VISIBLE") return actl.Visible;

      if (s == "ANCHOR") return actl.Anchor.ToString();
      if (s == "DOCK") return actl.Dock.ToString();
      if (s == "CURSOR") return actl.Cursor.ToString();
      // Builds "name;b;i;u;s;size" with only the flags that apply, a form that GetFont can read
      // back; the size is written with the current culture.
      if (s == "FONT")
      {
        Font f = actl.Font;
        string sRes = f.Name;
        if (f.Bold) sRes += ";b";
        if (f.Italic) sRes += ";i";
        if (f.Underline) sRes += ";u";
        if (f.Strikeout) sRes += ";s";
        sRes += ";" + f.Size.ToString();
        return sRes;
      }


      if (s == "MAXLEN")
      {
        if (actl is TextBox)
          return ((TextBox)actl).MaxLength;
      }

      if (s == "MULTILINE")
      {
        if (actl is TextBox)
          return ((TextBox)actl).Multiline;
      }
      if (s == "TEXTALIGN")
      {
        if (actl is TextBox)
          return ((TextBox)actl).TextAlign.ToString();
      }
      // readonly comes back as the string "True" or "False" rather than a bool; GetBool still
      // accepts it because it compares upper-cased text.
      if (s == "READONLY")
      {
        if (actl is TextBox)
          return ((TextBox)actl).ReadOnly.ToString();
      }
      if (s == "SCROLLBARS")
      {
        if (actl is TextBox)
          return ((TextBox)actl).ScrollBars.ToString();
      }

      if (s == "UPPERCASE")
      {
        if (actl is XmlWin.Controls.TextBoxEx)
          return ((XmlWin.Controls.TextBoxEx)actl).UpperCase;
      }
      if (s == "REGEX")
      {
        if (actl is XmlWin.Controls.TextBoxEx)
          return ((XmlWin.Controls.TextBoxEx)actl).RegEx;
      }
      if (s == "DELIMITER")
      {
        if (actl is XmlWin.Controls.TextBoxExNum)
          return ((XmlWin.Controls.TextBoxExNum)actl).Delimiter.ToString();
      }
      if (s == "FRACTION")
      {
        if (actl is XmlWin.Controls.TextBoxExNum)
          return ((XmlWin.Controls.TextBoxExNum)actl).Fraction;
      }
      if (s == "ENTERISTAB")
      {
        if (actl is XmlWin.Controls.TextBoxEx)
          return ((XmlWin.Controls.TextBoxEx)actl).EnterIsTab;
      }
      if (s == "CHECKED")
      {
        if (actl is CheckBox)
          return ((CheckBox)actl).Checked;
        else
          if (actl is RadioButton)
            return ((RadioButton)actl).Checked;
      }
      if (s == "FORMAT")
      {
        if (((DateTimePicker)actl).Format == DateTimePickerFormat.Custom)
          return ((DateTimePicker)actl).CustomFormat;
        else
          return ((DateTimePicker)actl).Format.ToString();
      }
      if (s == "MAX")
      {
        return ((ProgressBar)actl).Maximum;
      }
      if (s == "MIN")
      {
        return ((ProgressBar)actl).Minimum;
      }
      if (s == "SELECTEDINDEX")
      {
        if (actl is TabControl) return ((TabControl)actl).SelectedIndex;
      }
      if (s == "ORIENTATION")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).Orientation.ToString();
      }
      if (s == "SPLITTERWIDTH")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).SplitterWidth;
      }
      if (s == "SPLITTERDISTANCE")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).SplitterDistance;
      }
      if (s == "SPLITTERINCREMENT")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).SplitterIncrement;
      }
      if (s == "PANEL1MINSIZE")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).Panel1MinSize;
      }
      if (s == "PANEL1COLLAPSED")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).Panel1Collapsed;
      }
      if (s == "PANEL2MINSIZE")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).Panel2MinSize;
      }
      if (s == "PANEL2COLLAPSED")
      {
        if (actl is SplitContainer) return ((SplitContainer)actl).Panel2Collapsed;
      }
      if (s == "AUTOSCROLL")
      {
        if (actl is Panel) return ((Panel)actl).AutoScroll;
      }

      if (s == "SRC" || s == "IMAGE" || s == "IMG")
      {
        if (actl is PictureBox) return ((PictureBox)actl).Image;
      }

      // Every name that matched no branch, or matched but not for this control's type, ends here.
      throw new Exception(csUnkProperty + s);
    }

    /// <summary> Vloží control c do rodičovského controlu cParent. 
    /// Stránky vkládá do tabu, panely splitu se nevkládají. </summary>
    public bool AddControl(Control c, Control cParent)
    {
      // Pairs a tab page with a tab control. Either one without the other is logged and refused,
      // and a valid page is added to TabPages rather than Controls.
      if (c is TabPage || cParent is TabControl)
      {
        if (!(c is TabPage && cParent is TabControl))
        {
          LogError(csPageXTab + cParent.Name + "." + c.Name);
          return false;
        }
        ((TabControl)cParent).TabPages.Add((TabPage)c);
      }
      else if (cParent is SplitContainer)
      {
        // A split container accepts only panels and adds nothing. The loaders hand it its own
        // Panel1 or Panel2, which are Panels and already belong to it.
        if (!(c is Panel)) throw new Exception(csPanelXSplit + cParent.Name + "." + c.Name);
      }
      else
      {
        if (c is TabControl)
        {
          TabControl tab = (TabControl)c;
          // Applies the index that SELECTEDINDEX stored earlier, now that the pages exist; an
          // index outside the page range is ignored.
          object oIndex = GetTag(c, "SELECTEDINDEX");
          if (oIndex != null)
          {
            int n = Convert.ToInt32(oIndex);
            if (n >= 0 && n < tab.TabPages.Count) tab.SelectedIndex = n;
          }
        }
        else if (c is GroupBox)
        {
          // Layout of the group box and its parent is suspended while it is added and resumed
          // right after, so the layout runs once.
          c.SuspendLayout();
          if (cParent != null) cParent.SuspendLayout();
        }
        else if (c is PictureBox)
        {
          // A negative size comes from w or h given as "default" or as text that failed to parse;
          // if the image is already loaded, the picture box takes the image's size.
          if (c.Size.Width < 0 || c.Size.Height < 0)
          {
            PictureBox pic = (PictureBox)c;
            if (pic.Image != null) c.Size = new Size(pic.Image.Width, pic.Image.Height);
          }
          if (cParent != null) cParent.SuspendLayout();
        }

        cParent.Controls.Add(c);

        if (c is GroupBox)
        {
          c.ResumeLayout(false);
          c.PerformLayout();
          cParent.ResumeLayout(false);
        }
        if (c is PictureBox)
        {
          ((ISupportInitialize)c).EndInit();
          cParent.ResumeLayout(false);
        }
      }
      return true;
    }

    #endregion

    #region TOOLSTRIP

    ///////////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////
    #region parametry ToolStripu

    /// <summary> Uloží hodnotu pod daným jménem do hashtable 
    /// v Tagu položky toolstripu. </summary>
    public void SetTagTS(ToolStripItem tsi, string sName, object oValue)
    {
      // Works like SetTag, but on ToolStripItem.Tag, since toolstrip items are not Controls.
      if (tsi.Tag == null) tsi.Tag = new Hashtable();
      Hashtable ht = (Hashtable)tsi.Tag;

      if (ht.Contains(sName))
      {
        ht[sName] = oValue;
      }
      else ht.Add(sName, oValue);
    }

    public object GetTagTS(ToolStripItem tsi, string sName)
    {
      if (tsi.Tag == null) return null; // ten control nemá tag

      Hashtable htTag = (Hashtable)tsi.Tag;

      return htTag[sName];
    }

    #endregion

    #region vytváření

    /// <summary>
    /// Element names inside a toolstrip map to item types in any case; an unknown name is logged
    /// and becomes a button labelled "(noname)", so the item still shows.
    /// </summary>
    public ToolStripItem CreateTSI(string sName)
    {
      string sCType = sName.ToUpper();

      if (sCType == "TSBUTTON" || sCType == "TOOLSTRIPBUTTON") return new ToolStripButton();
      if (sCType == "TSINPUT" || sCType == "TOOLSTRIPTEXTBOX") return new ToolStripTextBox();
      if (sCType == "TSCOMBO" || sCType == "TOOLSTRIPCOMBOBOX") return new ToolStripComboBox();
      if (sCType == "TSLABEL" || sCType == "TOOLSTRIPLABEL") return new ToolStripLabel();
      if (sCType == "TSSEP" || sCType == "TOOLSTRIPSEPARATOR") return new ToolStripSeparator();

      LogError(csUnkTSItem + sCType);
      return new ToolStripButton("(noname)");
    }

    #endregion

    #region otevírání

    /// <summary>
    /// Returns 0 when the property was applied and 2 otherwise. Unlike SetControlProperty, an
    /// unknown name returns 2 without logging.
    /// </summary>
    public int SetTSIProperty(ToolStripItem tsi, string sPropName, object oPropValue)
    {
      string sName = sPropName.ToUpper();
      string sa;

      if (sName == "TEXT")
      {
        tsi.Text = GetStr(oPropValue);
      }
      else if (sName == "NAME")
      {
        tsi.Name = GetStr(oPropValue);
      }
      else if (sName == "W")
      {
        // A fixed width needs AutoSize off; the height is always set to 20 pixels.
        tsi.AutoSize = false;
        tsi.Size = new Size(GetInt(oPropValue, iMaxX), 20);
      }
      else if (sName == "ALIGN")
      {
        sa = oPropValue.ToString().ToUpper();
        if (sa == "LEFT") tsi.Alignment = ToolStripItemAlignment.Left;
        else if (sa == "RIGHT") tsi.Alignment = ToolStripItemAlignment.Right;
        else LogError(csUnkTSAlignment + sa);
      }
      else if (sName == "BACKCOLOR")
      {
        tsi.BackColor = GetColor(oPropValue);
      }
      else if (sName == "FORECOLOR")
      {
        tsi.ForeColor = GetColor(oPropValue);
      }
      else if (sName == "CANSELECT")
      {
        // canselect sets CheckOnClick, so the button toggles its checked state each time it is
        // clicked.
        if (tsi is ToolStripButton) { ((ToolStripButton)tsi).CheckOnClick = GetBool(oPropValue); return 0; }
        return 2;
      }

      else if (sName == "CHECKED")
      {
        if (tsi is ToolStripButton) { ((ToolStripButton)tsi).Checked = GetBool(oPropValue); return 0; }
        return 2;
      }

      else if (sName == "ONCLICK")
      {
        SetTagTS(tsi, "ONCLICK", oPropValue);
        tsi.Click += new EventHandler(tsi_Click);
      }

      else if (sName == "ONCHANGE")
      {
        // Like the control version, the script is stored even when the item type has no change
        // event and 2 is returned.
        SetTagTS(tsi, "ONCHANGE", oPropValue);
        if(tsi is ToolStripTextBox)
        {
          ((ToolStripTextBox)tsi).TextChanged += new EventHandler(tsi_TextChanged);
          return 0;
        }
        if (tsi is ToolStripComboBox)
        {
          ((ToolStripComboBox)tsi).SelectedIndexChanged += new EventHandler(tsi_SelectedIndexChanged);
          return 0;
        }
        return 2;
      }

      else return 2;

      return 0;
    }

    /// <summary>
    /// Reads a toolstrip item's properties, with colors as GetColor-readable strings; unknown names
    /// throw.
    /// </summary>
    public object GetTSIProperty(ToolStripItem tsi, string sPropName)
    {
      string s = sPropName.ToUpper();

      if (s == "TEXT") return tsi.Text;
      if (s == "NAME") return tsi.Name;
      if (s == "W") return tsi.Size.Width;
      if (s == "ALIGN") return tsi.Alignment.ToString();

      if (s == "BACKCOLOR") return ColorToString(tsi.BackColor);
      if (s == "FORECOLOR") return ColorToString(tsi.ForeColor);

      if (s == "CANSELECT") return tsi.CanSelect;

      if (s == "CHECKED")
      {
        if (tsi is ToolStripButton) return ((ToolStripButton)tsi).Checked;
      }

      throw new Exception(csUnkProperty + sPropName);
    }
    #endregion
    #endregion

    #region ukládání

    ///////////////////////////////////////////////////////////////
    #region xw

    /// <summary> Zapisuje všechny základní atributy controlu 
    /// jako atributy XmlWriter  </summary>
    private void WriteAtrControl(Control ctl, XmlWriter xw)
    {
      // Writes the eight common attributes under the names SetControlProperty reads, so a saved
      // form can be loaded again.
      xw.WriteAttributeString("name", ctl.Name);
      xw.WriteAttributeString("text", ctl.Text);
      xw.WriteAttributeString("x", ctl.Location.X.ToString());
      xw.WriteAttributeString("y", ctl.Location.Y.ToString());
      xw.WriteAttributeString("w", ctl.Size.Width.ToString());
      xw.WriteAttributeString("h", ctl.Size.Height.ToString());
      xw.WriteAttributeString("backcolor", ColorToString(ctl.BackColor));
      xw.WriteAttributeString("forecolor", ColorToString(ctl.ForeColor));
    }

    /// <summary>
    /// Values are written through the lowercase helpers so they match the words the Get* parsers
    /// accept.
    /// </summary>
    private void WriteAtrTextBox(System.Windows.Forms.TextBox tbx, XmlWriter xw)
    {
      xw.WriteAttributeString("maxlen", tbx.MaxLength.ToString());
      xw.WriteAttributeString("multiline", BoolToString(tbx.Multiline));
      xw.WriteAttributeString("textalign", TextAlignToString(tbx.TextAlign));
      xw.WriteAttributeString("scrollbars", ScrollBarsToString(tbx.ScrollBars));
    }

    private void WriteAtrTextBoxEx(XmlWin.Controls.TextBoxEx tbx, XmlWriter xw)
    {
      xw.WriteAttributeString("uppercase", BoolToString(tbx.UpperCase));
      xw.WriteAttributeString("regex", tbx.RegEx);
    }

    /// <summary>
    /// enteristab is written from the IControl interface, so it is saved for every text box type
    /// that SaveXmlInner casts to it.
    /// </summary>
    private void WriteAtrIControl(XmlWin.Controls.IControl ictl, XmlWriter xw)
    {
      xw.WriteAttributeString("enteristab", BoolToString(ictl.EnterIsTab));
    }

    private void WriteAtrCheckBox(CheckBox chb, XmlWriter xw)
    {
      xw.WriteAttributeString("checked", BoolToString(chb.Checked));
    }

    private void WriteAtrRadioButton(RadioButton rbt, XmlWriter xw)
    {
      xw.WriteAttributeString("checked", BoolToString(rbt.Checked));
    }

    #endregion

    #region načítání xr

    ///////////////////////////////////////////////////////////////

    /// <summary> Načítá continues seznam elementů node 
    /// a přídává jej do tree node collection tnc </summary>
    private bool LoadNodes(TreeNodeCollection tnc, XmlReader xr)
    {
      // Reads node elements into tnc until the end element that closes the enclosing element.
      // uroven counts elements open at this level: each node returns it to 0, either at once when
      // empty or after the recursive call has consumed its children and its end tag. An end tag
      // seen at 0 therefore belongs to the parent, and true is returned. The end of input gives
      // false.
      int uroven = 0;
      while (xr.Read())
      {
        switch (xr.NodeType)
        {
          case XmlNodeType.Element:
            uroven++;
            bool bEmpty = xr.IsEmptyElement;
            // A non-node element is logged but still counted, so its own end tag lowers uroven
            // back and reading continues.
            if (xr.Name.ToUpper() != "NODE") LogError(csExpNode + xr.Name);
            else
            {
              TreeNode tn = new TreeNode();
              bool bExpand = false;
              for (int i = 0; i < xr.AttributeCount; i++)
              {
                xr.MoveToAttribute(i);
                string sName = xr.Name.ToUpper();
                // name sets both the text and the Name, so attribute order matters: text="A"
                // name="b" ends with text b, while name="b" text="A" ends with text A.
                if (sName == "NAME") { tn.Text = tn.Name = GetStr(xr.Value); }
                else if (sName == "TEXT") { tn.Text = GetStr(xr.Value); }
                else if (sName == "TAG") { tn.Tag = GetStr(xr.Value); }
                else if (sName == "EXPAND") { bExpand = GetBool(xr.Value); }
                else LogError(csUnkNodeAtr + xr.Name);
              }
              // A node with neither text nor name is shown as "(noname)".
              if (tn.Text == "") tn.Text = "(noname)";
              tnc.Add(tn);
              if (!bEmpty)
              {
                // nemůže to skončit, jestliže tam není odpovídající node
                LoadNodes(tn.Nodes, xr);
                uroven--;
              }
              // Expanding after the children are added lets the node actually open, since a node
              // with no children has nothing to show.
              if (bExpand) tn.Expand();
            }
            if (bEmpty) uroven--;
            break;
          case XmlNodeType.EndElement:
            if (uroven == 0) return true;
            uroven--;
            break;
        }
      }
      return false;
    }

    /// <summary>
    /// Replaces the items with one ComboBoxItemEx for each child element, whatever the child's
    /// name, and stops at the first end tag, which closes the combo element itself. text sets both
    /// the shown name and the value, and value overrides only the value, so text="A" value="1"
    /// shows A with value "1".
    /// </summary>
    private void LoadCombo(ComboBox.ObjectCollection oc, XmlReader xr)
    {
      oc.Clear();
      while (xr.Read() && xr.NodeType != XmlNodeType.EndElement)
      {
        if (xr.NodeType == XmlNodeType.Element)
        {
          bool bEmpty = xr.IsEmptyElement;

          Tools.ComboBoxItemEx cbie = new Tools.ComboBoxItemEx();

          for (int i = 0; i < xr.AttributeCount; i++)
          {
            xr.MoveToAttribute(i);
            string s = xr.Name.ToUpper();
            if (s == "TEXT")
            {
              cbie.Value = cbie.Name = xr.Value;
            }
            else if (s == "VALUE")
            {
              cbie.Value = xr.Value;
            }
            else LogError(csUnkComboAtr + s);
          }

          oc.Add(cbie);

          // The content of a non-empty item element is skipped up to its end tag, so that end tag
          // does not stop the outer loop.
          if (!bEmpty) do { } while (xr.Read() && xr.NodeType != XmlNodeType.EndElement);
        }
      }
    }

    /// <summary>
    /// Each child element's name is the item type and its attributes go through SetTSIProperty; the
    /// loop stops at the toolstrip's own end tag.
    /// </summary>
    private void LoadTS(ToolStrip ts, XmlReader xr)
    {
      ts.Items.Clear();

      while (xr.Read() && xr.NodeType != XmlNodeType.EndElement)
      {
        if (xr.NodeType == XmlNodeType.Element)
        {
          bool bEmpty = xr.IsEmptyElement;

          ToolStripItem tsi = CreateTSI(xr.Name);

          for (int i = 0; i < xr.AttributeCount; i++)
          {
            xr.MoveToAttribute(i);
            SetTSIProperty(tsi, xr.Name, xr.Value);
          }

          ts.Items.Add(tsi);

          if (!bEmpty)
          {
            // A toolstrip combo box reads its nested items with the same LoadCombo as a ComboBox,
            // because both use ComboBox.ObjectCollection.
            if (tsi is ToolStripComboBox)
            {
              LoadCombo(((ToolStripComboBox)tsi).Items, xr);
            }
            else
              do { } while (xr.Read() && xr.NodeType != XmlNodeType.EndElement);
          }
        }
      }
    }

    #endregion


    #region otevirani

    ///////////////////////////////////////////////////////////////
    #region zjišťování controls
    
    /// <summary> Prázdné texty ignoruje. V jmenném seznamu pouze objekty controls 
    /// (tj. ke jménu přes Controls.Find najde bud nula, nebo jeden control) </summary>
    private void GetControlNamesRecurse(Control.ControlCollection cc)
    {
      // Walks the whole control tree, including panels inside containers, and maps each non-empty
      // Name to its control. A duplicate name is logged and its entry set to null, so a lookup by
      // that name finds neither control rather than either one.
      foreach (Control c in cc)
      {
        if (c.Name != "")
        {
          if (htControls.Contains(c.Name))
          {
            LogError(csDuplControlName + c.Name);
            htControls[c.Name] = null;
          }
          else htControls.Add(c.Name, c);
        }
        if (c.Controls != null && c.Controls.Count > 0) GetControlNamesRecurse(c.Controls);
      }
    }

    /// <summary>
    /// Builds a fresh table each time, so names always reflect the latest load.
    /// </summary>
    private void GetControlNames()
    {
      htControls = new Hashtable();
      GetControlNamesRecurse(this.Controls);
    }

    #endregion

    // xr je pro zkrácení dioponuje metodami
    // * Close closes the stream
    // * Read reads the next node from the stream
    // * IsEOF checks the end of the stream status

    /// <summary> Volající nezapomene xr na konci uzavřít </summary>
    private bool LoadXmlInner(XmlReader xr)
    {
      // actl is the parent of the element being read and acts is the control being built. A start
      // element pushes the old parent, makes the current control the new parent and creates a
      // child. Its end element adds the child to the parent and pops back. At the start acts is
      // the form itself and actl is null, so the form's own end element adds nothing.
      bool bEmpty = false;
      bool isform = true;

      Control actl = null;
      Control acts = null;
      Stack<Control> stk = new Stack<Control>();
      string sNodeName = null;
      string sName = "";

      // Functions and image lists are reset for every load, so functions from an earlier file do
      // not remain.
      htFunctions = new Hashtable();

      lsImageFileNames = new List<string>();
      lsImageControls = new List<Control>();

      // Reloading replaces all controls, functions and the pending onload script of the form. The
      // old controls are disposed, which also takes them out of Controls.
      while (this.Controls.Count > 0) this.Controls[0].Dispose();

      // An earlier onload script that DoOnLoad has not yet run is dropped.
      sOnLoad = "";

      acts = this;
      isform = true;

      while (xr.Read())
      {
        switch (xr.NodeType)
        {
          case XmlNodeType.Element:

            if (isform)
            {
              sNodeName = xr.Name.ToUpper();
              // The root element must be form; otherwise the reader is closed here and the load
              // fails with nothing built.
              if (sNodeName != "FORM") { LogError(csNotForm); xr.Close(); return false; }
              if (xr.HasAttributes)
              {
                for (int i = 0; i < xr.AttributeCount; i++)
                {
                  xr.MoveToAttribute(i);

                  // The form element's attributes are applied to this form, so x, y, w, h, text
                  // and event scripts configure the window itself.
                  SetControlProperty(acts, xr.Name, xr.Value);
                }

              }

              isform = false;
            }
            else
            {
              bEmpty = xr.IsEmptyElement;

              sName = xr.Name.ToUpper();
              // fn elements define named script functions and create no control. The value of the
              // first attribute is the name, whatever that attribute is called, and the text
              // content is the body.
              if (sName == "FN")
              {
                string sFuncName = "";
                if (xr.AttributeCount > 0)
                {
                  xr.MoveToAttribute(0);
                  sFuncName = xr.Value;
                }
                // Moves from the fn start tag to its content, which should be the body text.
                xr.Read();
                // xr.NodeType = Text
                if (xr.NodeType == XmlNodeType.Text)
                {
                  if (htFunctions.Contains(sFuncName))
                  {
                    LogError(csDuplFn + sFuncName);
                    // A duplicate name is logged and set to null, so neither body is kept under
                    // that name.
                    htFunctions[sFuncName] = null; // pouze nuceně 
                  }
                  else
                  {
                    htFunctions.Add(sFuncName, xr.Value);
                  }
                }
                // Advances to the fn end tag so the EndElement case below never sees it and the
                // control stack stays unchanged.
                do { } while (xr.NodeType != XmlNodeType.EndElement && xr.Read());
              }
              else
              {
                // vytváření controlu a připojování k rodičovskému 
                // controlu acts     

                stk.Push(actl);
                // The element that just started becomes a child of the control that was current,
                // which is now its parent.
                actl = acts;
                // Inside a split container a panel element creates no control; it selects Panel1,
                // or Panel2 once Panel1 holds controls. The choice depends on Controls.Count, so a
                // first panel with no child controls leaves Panel1 as the target for the next one.
                if (actl is SplitContainer)
                {
                  if (sName != "PANEL") { LogError(csNotPanel + sName); break; }

                  SplitContainer split = (SplitContainer)actl;
                  if (split.Panel1.Controls.Count == 0)
                  {
                    acts = split.Panel1;
                  }
                  else if (split.Panel2.Controls.Count == 0)
                  {
                    acts = split.Panel2;
                  }
                  else
                  {
                    LogError(csTooManyPanels);
                    acts = null; break;
                  }
                }
                else
                {
                  acts = CreateControl(sName);
                }

                // Attributes are applied before the control is added to its parent and before its
                // children are read, so a parent's size and percentages are set first.
                if (xr.HasAttributes)
                {
                  for (int i = 0; i < xr.AttributeCount; i++)
                  {
                    xr.MoveToAttribute(i);
                    SetControlProperty(acts, xr.Name, xr.Value);
                  }
                }

                // XmlReader reports no end tag for an empty element, so the control is added and
                // the parent restored at once.
                if (bEmpty)
                {
                  if (actl != null) AddControl(acts, actl);
                  acts = actl;
                  actl = stk.Pop();
                }
                else
                {
                  // A tree view is added first and then LoadNodes consumes everything up to its
                  // end tag, which therefore never reaches the EndElement case. BeginUpdate and
                  // EndUpdate keep the tree from redrawing after every node.
                  if (acts is TreeView)
                  {
                    if (actl != null) AddControl(acts, actl);
                    TreeView tree = (TreeView)acts;
                    tree.BeginUpdate();
                    if (LoadNodes(tree.Nodes, xr))
                    {
                      acts = actl;
                      actl = stk.Pop();
                    }
                    tree.EndUpdate();
                  }
                  else if (acts is ComboBox)
                  {
                    // A combo box's item elements are read by LoadCombo up to its end tag; only
                    // then is it added and the parent restored.
                    LoadCombo(((ComboBox)acts).Items, xr);
                    if (actl != null) AddControl(acts, actl);
                    acts = actl;
                    actl = stk.Pop();
                  }
                  else
                    if (acts is ToolStrip)
                    {
                      // The same applies to a toolstrip and its item elements.
                      LoadTS((ToolStrip)acts, xr);
                      if (actl != null) AddControl(acts, actl);
                      acts = actl;
                      actl = stk.Pop();
                    }
                }
              }
            }
            break;
          case XmlNodeType.EndElement:
            // The control being built is complete: it goes into its parent and the parent becomes
            // current again.
            if (actl != null)
            {
              if (acts != null) AddControl(acts, actl);
              acts = actl;
              actl = stk.Pop();

            }
            break;
          case XmlNodeType.Text:
            break;
          case XmlNodeType.XmlDeclaration:
            break;
          case XmlNodeType.Attribute:
            break;
          case XmlNodeType.EndEntity:
            break;

        }
      }

      // The name table is built only after the whole tree exists, so a name that appears twice
      // anywhere in the file is detected.
      GetControlNames();

      // Images queued by src attributes during parsing start loading now.
      Program.DefImageBuffer.StartLoading();

      return true;
    }

    /// <summary> Teprve až po SaveXmlInner se odchytí XmlException, aby se 
    /// toto XML zavřelo a mohlo se pokračovat dále. Je nutný Close </summary>
    private bool SaveXmlInner(Control ac, XmlWriter xw)
    {
      // Writes a control and its children as elements under the names the loader reads back. Only
      // forms, buttons, the TextBoxEx family, check boxes, radio buttons and labels are written;
      // any other type is logged and skipped together with all its children.
      string sNodeName = "";

      if (ac is Form)
      {
        sNodeName = "form";
        xw.WriteStartElement(sNodeName);
        WriteAtrControl(ac, xw);
      }
      else if (ac is Button)
      {
        sNodeName = "button";
        xw.WriteStartElement(sNodeName);
        WriteAtrControl(ac, xw);
      }
      else if (ac is XmlWin.Controls.TextBoxEx)
      {
        // Derived text box types are tested before the base case, because "is TextBoxEx" also
        // matches TextBoxExNum and TextBoxExInt.
        if (ac is XmlWin.Controls.TextBoxExNum)
        {
          sNodeName = "num";
          xw.WriteStartElement(sNodeName);
          WriteAtrControl(ac, xw);
          WriteAtrTextBox((TextBox)ac, xw);
          WriteAtrTextBoxEx((XmlWin.Controls.TextBoxEx)ac, xw);
          WriteAtrIControl((XmlWin.Controls.IControl)ac, xw);
        }
        else if (ac is XmlWin.Controls.TextBoxExInt)
        {
          sNodeName = "int";
          xw.WriteStartElement(sNodeName);
          WriteAtrControl(ac, xw);
          WriteAtrTextBox((TextBox)ac, xw);
          WriteAtrTextBoxEx((XmlWin.Controls.TextBoxEx)ac, xw);
          WriteAtrIControl((XmlWin.Controls.IControl)ac, xw);
        }
        else
        {
          sNodeName = "input";
          xw.WriteStartElement(sNodeName);
          WriteAtrControl(ac, xw);
          WriteAtrTextBox((TextBox)ac, xw);
          WriteAtrTextBoxEx((XmlWin.Controls.TextBoxEx)ac, xw);
          WriteAtrIControl((XmlWin.Controls.IControl)ac, xw);
        }
      }
      else if (ac is CheckBox)
      {        
        sNodeName = "checkbox";
        xw.WriteStartElement(sNodeName);
        WriteAtrControl(ac, xw);
        WriteAtrCheckBox((CheckBox)ac, xw);
      }
      else if (ac is RadioButton)
      {
        sNodeName = "radio";
        xw.WriteStartElement(sNodeName);
        WriteAtrControl(ac, xw);
        WriteAtrRadioButton((RadioButton)ac, xw);
      }
      else if (ac is Label)
      {
        sNodeName = "label";
        xw.WriteStartElement(sNodeName);
        WriteAtrControl(ac, xw);
      }

      // Nothing has been written for an unknown type, so returning here leaves the XML well
      // formed; the parent's loop ignores the false result.
      if (sNodeName == "")
      {
        LogError(csUnkControlTypeOf + ac.Name);
        return false;
      }

      if (ac.Controls != null && ac.Controls.Count > 0)
      {
        // The newlines are written as text content for readability; LoadXmlInner ignores text
        // nodes outside fn elements.
        xw.WriteString(Environment.NewLine);
        foreach (Control c in ac.Controls)
        {
          SaveXmlInner(c, xw);
        }
      }

      // Always writes a separate end tag, so even a control without children is saved as start and
      // end tag.
      xw.WriteFullEndElement();
      xw.WriteString(Environment.NewLine);

      return true;
    }
    #endregion

    /// <summary> Představuje jeden control ovládacího prvku, aniž by musel být formulář ač.
    /// Jako výsledek vrací položku type Control, kterou se do něj/formu vkládá. Takový objekt 
    /// by neměl obsahovat prvky type ONLOAD </summary>
    private Control LoadXmlControlInner(XmlReader xr)
    {
      // Builds a detached control tree from XML without a form element. Unlike LoadXmlInner it
      // leaves the form's controls and functions alone, skips code elements, and returns the
      // outermost control without adding it anywhere. Because the first control's parent is null,
      // the end tag that closes it adds nothing and leaves acts pointing at it.
      bool bEmpty = false;
      Control actl = null;
      Control acts = null;
      Stack<Control> stk = new Stack<Control>();
      int depth = 0;
      string sName = "";

      lsImageFileNames = new List<string>();
      lsImageControls = new List<Control>();

      while (xr.Read())
      {
        switch (xr.NodeType)
        {
          case XmlNodeType.Element:

            bEmpty = xr.IsEmptyElement;
            sName = xr.Name.ToUpper();

            // CODE elements are skipped completely. depth counts open non-empty elements inside
            // them and reaches 0 at the closing CODE tag.
            if (sName == "CODE")
            {
              if (!bEmpty)
              {
                // depth counts open non-empty elements from the code start tag, so
                // <code><a>x</a></code> goes 1, 2, 1 and reaches 0 at </code>.
                depth = 1;
                while (depth > 0 && xr.Read())
                {
                  switch (xr.NodeType)
                  {
                    case XmlNodeType.Element:
                      if (!xr.IsEmptyElement) depth++;
                      break;
                    case XmlNodeType.EndElement:
                      depth--;
                      break;
                    case XmlNodeType.Text:
                      break;
                    case XmlNodeType.Attribute:
                      break;
                  }
                }
              }
            }
            else
            {
              stk.Push(actl);
              actl = acts;
              if (actl is SplitContainer)
              {
                if (sName != "PANEL") { LogError(csNotPanel + sName); break; }

                SplitContainer split = (SplitContainer)actl;
                if (split.Panel1.Controls.Count == 0)
                {
                  acts = split.Panel1;
                }
                else if (split.Panel2.Controls.Count == 0)
                {
                  acts = split.Panel2;
                }
                else
                {
                  LogError(csTooManyPanels);
                  acts = null; break;
                }
              }
              else
              {
                acts = CreateControl(sName);
              }

              if (xr.HasAttributes)
              {
                for (int i = 0; i < xr.AttributeCount; i++)
                {
                  xr.MoveToAttribute(i);
                  SetControlProperty(acts, xr.Name, xr.Value);
                }
              }

              if (bEmpty)
              {
                // acts changes only when there is a parent; for the outermost element it stays on
                // the new control, which is what the method returns.
                if (actl != null)
                {
                  AddControl(acts, actl);
                  acts = actl;
                }
                actl = stk.Pop();
              }
              else
              {
                if (acts is TreeView)
                {
                  if (actl != null) AddControl(acts, actl);
                  TreeView tree = (TreeView)acts;
                  tree.BeginUpdate();
                  if (LoadNodes(tree.Nodes, xr))
                  {
                    // Once the tree's end tag is consumed, acts returns to the parent only when
                    // one exists, so a top-level tree is itself the result.
                    if (actl != null) acts = actl;
                    actl = stk.Pop();
                  }
                  tree.EndUpdate();
                }
                else if (acts is ComboBox)
                {
                  LoadCombo(((ComboBox)acts).Items, xr);
                  if (actl != null)
                  {
                    AddControl(acts, actl);
                    acts = actl;
                  }
                  actl = stk.Pop();
                }
                else
                  if (acts is ToolStrip)
                  {
                    LoadTS((ToolStrip)acts, xr);
                    if (actl != null)
                    {
                      AddControl(acts, actl);
                      acts = actl;
                    }
                    actl = stk.Pop();
                  }
              }
            }
            break;
          case XmlNodeType.EndElement:
            if (actl != null)
            {
              if (acts != null) AddControl(acts, actl);
              acts = actl;
              actl = stk.Pop();
            }
            break;
        }
      }

      // podobně jako v LoadXmlInner, ale nevolat GetControlNames

      Program.DefImageBuffer.StartLoading();

      // Null when the input held no control element.
      return acts;
    }
    #endregion
    ///////////////////////////////////////////////////////////////////
    ///////////////////////////////////////////////////////////////////
    #region verejne API
    #region nacitani a ukladani ze souboru
    public bool LoadXml(XmlReader xr, bool throwException)
    {
      // bUpdating makes Execute ignore events raised while attributes are applied, for example
      // TextChanged when a value is set after onchange. The reader is closed on both paths. When
      // exceptions are requested, bUpdating is reset before rethrowing.
      bool bRes = false;

      ClearError();

      bUpdating = true;

      try
      {
        bRes = LoadXmlInner(xr);
        xr.Close();
      }
      catch (Exception e)
      {
        xr.Close();
        if (throwException) { bUpdating = false; throw; }
        LogError(e.ToString());
        bRes = false;
      }

      bUpdating = false;

      return bRes;
    }

    /// <summary>
    /// Loads a .form.xml file, with "demo.form.xml" when the name is empty. The file name is stored
    /// before parsing so relative image paths resolve against it. Exceptions are always logged and
    /// give false, and a missing file is reported with just its name.
    /// </summary>
    public bool LoadXml(string fileName)
    {
      bool bRes = false;

      XmlTextReader xr = null;

      if (fileName == "") fileName = "demo.form.xml";

      ClearError();

      bUpdating = true;

      try
      {
        xr = new XmlTextReader(fileName);
        // With no XmlResolver the reader does not fetch external DTDs or entities that the file
        // refers to.
        xr.XmlResolver = null;
        sFormFileName = fileName;
        bRes = LoadXmlInner(xr);
        xr.Close();
      }
      catch (Exception e)
      {
        xr.Close();
        if (e is FileNotFoundException)
        {
          LogError(csFileNotFound + fileName);
        }
        else
        {
          LogError(fileName + '\n' + e.ToString());
        }
        bRes = false;
      }

      bUpdating = false;

      return bRes;
    }

    /// <summary>
    /// The caller runs this after loading, since LoadXml only collects the onload scripts. It runs
    /// them once against this form, shows any runner error, and clears the script so a second call
    /// does nothing.
    /// </summary>
    public void DoOnLoad()
    {
      if (sOnLoad != "")
      {
        Program.DefRunner.Execute(sOnLoad, this);
        if (Program.DefRunner.Error != "")
          MessageBox.Show(Program.DefRunner.Error,
              csErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        sOnLoad = "";
      }
    }

    /// <summary>
    /// Errors are logged or rethrown as with LoadXml; when an exception is caught the result is
    /// null.
    /// </summary>
    public Control LoadXmlControl(XmlReader xr, bool throwException)
    {
      Control ctlRes = null;

      ClearError();

      bUpdating = true;

      try
      {
        ctlRes = LoadXmlControlInner(xr);
        xr.Close();
      }
      catch (Exception e)
      {
        xr.Close();
        if (throwException) { bUpdating = false; throw; }
        LogError(e.ToString());
      }

      bUpdating = false;

      return ctlRes;
    }

    /// <summary> Přijímá vstup, jako by to bylo načítání ze souboru </summary>
    public Control LoadXmlControl(string s)
    {
      // Reads the XML from a string instead of a file, with external resolution off; problems go
      // to Error instead of being thrown.
      XmlTextReader xr = new XmlTextReader(new StringReader(s));
      xr.XmlResolver = null;
      return LoadXmlControl(xr, false);
    }


    /// <summary>
    /// Saves frm as XML in UTF-8, to "save.form.xml" when the name is empty. The form's file name
    /// changes to the save target, so later relative image paths resolve against it.
    /// </summary>
    public bool SaveXml(Form frm, string fileName, bool throwException)
    {
      bool bRes = false;

      XmlTextWriter xw = null;

      if (fileName == "") fileName = "save.form.xml";

      ClearError();

      try
      {
        xw = new XmlTextWriter(fileName, Encoding.UTF8);
        sFormFileName = fileName;
        SaveXmlInner(frm, xw);
        xw.Close();
        bRes = true;
      }
      catch (Exception e)
      {
        if (xw != null) xw.Close();
        if (throwException) throw;
        LogError(e.ToString());
        bRes = false;
      }

      return bRes;
    }

    /// <summary>
    /// Saves this form and never throws; check the result and Error.
    /// </summary>
    public bool SaveXml(string fileName)
    {
      return SaveXml(this, fileName, false);
    }

    #endregion
    /// <summary>
    /// Hides Form.Show with new, so the flag is set only when Show is called through an XmlForm
    /// reference. While the form first appears, events such as Resize do not run scripts.
    /// </summary>
    public new void Show()
    {
      bUpdating = true;
      base.Show();
      bUpdating = false;
    }

    /// <summary> Zavolat po změně formátu barev </summary>
    public static void ReloadColors()
    {
      // Rebuilds the static table, which is shared by every form.
      LoadColorsInner();
    }

    /// <summary> Načítání barev přiřazuje barvám názvy, aby se s nimi
    /// lépe pracovalo. Hashtable vrací barvu podle názvu. </summary>
    private static void LoadColorsInner()
    {
      // Keys are upper case because GetColor upper-cases its input before looking up, and
      // ColorToString lowers them again when writing.
      htNamedColors = new Hashtable();
      htNamedColors.Add("BLACK", Color.Black);
      htNamedColors.Add("WHITE", Color.White);
      htNamedColors.Add("BLUE", Color.Blue);
      htNamedColors.Add("GREEN", Color.Green);
      htNamedColors.Add("RED", Color.Red);
      htNamedColors.Add("YELLOW", Color.Yellow);
      htNamedColors.Add("GRAY", Color.Gray);
      htNamedColors.Add("DARKGRAY", Color.DarkGray);
      htNamedColors.Add("DARKBLUE", Color.DarkBlue);
      htNamedColors.Add("DARKGREEN", Color.DarkGreen);
      htNamedColors.Add("DARKRED", Color.DarkRed);
      htNamedColors.Add("LIGHTGRAY", Color.LightGray);
      htNamedColors.Add("LIGHTBLUE", Color.LightBlue);
      htNamedColors.Add("LIGHTGREEN", Color.LightGreen);
      htNamedColors.Add("BROWN", Color.Brown);
      htNamedColors.Add("ORANGE", Color.Orange);
      // none means transparent, so backcolor="none" lets the parent show through where the control
      // supports it.
      htNamedColors.Add("NONE", Color.Transparent);
      htNamedColors.Add("VIOLET", Color.Violet);
      htNamedColors.Add("PINK", Color.Pink);
      htNamedColors.Add("PURPLE", Color.Purple);
      htNamedColors.Add("CYAN", Color.Cyan);
      htNamedColors.Add("MAGENTA", Color.Magenta);

      // The SYSTEM. names map to the Windows system colors for controls, windows and captions.
      htNamedColors.Add("SYSTEM.ACTIVEBORDER", SystemColors.ActiveBorder);
      htNamedColors.Add("SYSTEM.ACTIVECAPTION", SystemColors.ActiveCaption);
      htNamedColors.Add("SYSTEM.ACTIVECAPTIONTEXT", SystemColors.ActiveCaptionText);
      htNamedColors.Add("SYSTEM.APPWORKSPACE", SystemColors.AppWorkspace);
      htNamedColors.Add("SYSTEM.BUTTONFACE", SystemColors.ButtonFace);
      htNamedColors.Add("SYSTEM.BUTTONHIGHLIGHT", SystemColors.ButtonHighlight);
      htNamedColors.Add("SYSTEM.BUTTONSHADOW", SystemColors.ButtonShadow);
      htNamedColors.Add("SYSTEM.CONTROL", SystemColors.Control);
      htNamedColors.Add("SYSTEM.CONTROLDARK", SystemColors.ControlDark);
      htNamedColors.Add("SYSTEM.CONTROLDARKDARK", SystemColors.ControlDarkDark);
      htNamedColors.Add("SYSTEM.CONTROLLIGHT", SystemColors.ControlLight);
      htNamedColors.Add("SYSTEM.CONTROLLIGHTLIGHT", SystemColors.ControlLightLight);
      htNamedColors.Add("SYSTEM.CONTROLTEXT", SystemColors.ControlText);
      htNamedColors.Add("SYSTEM.DESKTOP", SystemColors.Desktop);
      htNamedColors.Add("SYSTEM.GRADIENTACTIVECAPTION", SystemColors.GradientActiveCaption);
      htNamedColors.Add("SYSTEM.GRADIENTINACTIVECAPTION", SystemColors.GradientInactiveCaption);
      htNamedColors.Add("SYSTEM.GRAYTEXT", SystemColors.GrayText);
      htNamedColors.Add("SYSTEM.HIGHLIGHT", SystemColors.Highlight);
      htNamedColors.Add("SYSTEM.HIGHLIGHTTEXT", SystemColors.HighlightText);
      htNamedColors.Add("SYSTEM.HOTTRACK", SystemColors.HotTrack);
      htNamedColors.Add("SYSTEM.INACTIVEBORDER", SystemColors.InactiveBorder);
      htNamedColors.Add("SYSTEM.INACTIVECAPTION", SystemColors.InactiveCaption);
      htNamedColors.Add("SYSTEM.INACTIVECAPTIONTEXT", SystemColors.InactiveCaptionText);
      htNamedColors.Add("SYSTEM.INFO", SystemColors.Info);
      htNamedColors.Add("SYSTEM.INFOTEXT", SystemColors.InfoText);
      htNamedColors.Add("SYSTEM.MENU", SystemColors.Menu);
      htNamedColors.Add("SYSTEM.MENUBAR", SystemColors.MenuBar);
      htNamedColors.Add("SYSTEM.MENUHIGHLIGHT", SystemColors.MenuHighlight);
      htNamedColors.Add("SYSTEM.MENUTEXT", SystemColors.MenuText);
      htNamedColors.Add("SYSTEM.SCROLLBAR", SystemColors.ScrollBar);
      htNamedColors.Add("SYSTEM.WINDOW", SystemColors.Window);
      htNamedColors.Add("SYSTEM.WINDOWFRAME", SystemColors.WindowFrame);
      htNamedColors.Add("SYSTEM.WINDOWTEXT", SystemColors.WindowText);
    }
    
    /// <summary> Spustí příkaz a zobrazí případnou chybu </summary>
    private void Execute(object oCommand)
    {
      // Scripts are ignored while the form is loading or being shown, so property changes made by
      // the loader do not run user code.
      if (bUpdating) return;

      Runner runner = Program.DefRunner;
      runner.Execute(oCommand, this);

      // The runner is shared by the whole program, so its Error refers to the run just made; a
      // failure is shown in a message box and not thrown.
      if (runner.Error != "")
      {
        MessageBox.Show(
          runner.Error,
          csErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    #endregion
    #endregion
  }
}
