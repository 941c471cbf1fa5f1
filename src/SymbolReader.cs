/*
 * Splits a string into tokens for a parser, one per Read call, by moving a single index through
 * the input. Words of ASCII letters, digits and '_' form one token. A word starting with a digit
 * can take one '.' or ',' to form a number. Quoted strings keep their quotes, block comments are
 * skipped, and a newline or line comment becomes ";". End of input gives "". Last and LastPos
 * record each Read, so GoBack can undo exactly one Read. SavePos and RestorePos save and set the
 * index directly, and IgnoreBlock jumps past the '}' that closes a block.
 */
namespace XmlWin
{
    using System;

    public class SymbolReader
    {
        /// <summary>
        /// These three strings are the messages of the exceptions thrown for a missing '}', or for
        /// a string that lacks its closing quote.
        /// </summary>
        const string csExpectEnd  = "Očekávám '}'";
        const string csExpectApos = "Očekávám '";
        const string csExpectInvC = "Očekávám \"";
        private string sInput;
        /// <summary>
        /// Index of the next character to read; every method reads and moves it.
        /// </summary>
        private int    iIndex;

        private string sLast = "";
        public string Last
        {
            get {return sLast;}
        }

        /// <summary>
        /// Index where the last Read started, before any whitespace; -1 after GoBack until the next
        /// Read.
        /// </summary>
        private int    iLastPos = -1;
        public int LastPos
        {
            get {return iLastPos;}
        }

        /// <summary>
        /// Only ASCII letters count here, so any other letter comes back as a one-character token.
        /// </summary>
        private bool IsSuitable(char chr)
        {
           if (chr>='0' && chr<='9') return true;
           if (chr>='A' && chr<='Z') return true;
           if (chr=='_') return true;
           if (chr>='a' && chr<='z') return true;
           return false;
        }

        private bool IsWhiteSpace(char chr)
        {
           if (chr==' ') return true;
           if (chr=='\t') return true;
           if (chr=='\r') return true;
           if (chr=='\n') return true;
           return false;
        }

        public SymbolReader()
        {
           sInput = "";
           iIndex = 0;
        }
        public SymbolReader(string s)
        {
           sInput = s;
           iIndex = 0;
        }

        public string Read()
        {
           int iStart,iIndex2;
           int iSaveIndex;

           // Whitespace skipped later is counted in LastPos, so after GoBack the next Read returns
           // the same token.
           iLastPos = iIndex;
           for (;;)
           {
              // '\r' is skipped, but '\n' ends the statement and comes back as ";".
              while (iIndex<sInput.Length && IsWhiteSpace(sInput[iIndex]))
              {
                 if (sInput[iIndex]=='\n')
                 {
                    iIndex++;
                    sLast = ";";
                    return sLast;
                 }
                 iIndex++;
              }
              iStart = iIndex;
              while (iIndex<sInput.Length && IsSuitable(sInput[iIndex]))
                 iIndex++;

              if (iIndex>iStart)
              {
                 // ------ není toto ještě čátek čísla?
                 if (iIndex<sInput.Length && sInput[iStart]<='9' && sInput[iStart]>='0' &&
                     (sInput[iIndex]=='.' || sInput[iIndex]==',') )
                 {
                    iIndex++;
                    while (iIndex<sInput.Length && IsSuitable(sInput[iIndex]))
                       iIndex++;
                 }
                 sLast = sInput.Substring(iStart,iIndex-iStart);
                 return sLast;
              }
              // Once the input is used up, each further call also returns "".
              if (iIndex>=sInput.Length)
              {
                 sLast = "";
                 return sLast;
              }

              // From here one character is consumed; the cases below may consume a second one or
              // read further.
              iIndex++;
              // ------ Další jédnoznačné symboly
              switch (sInput[iStart])
              {
                 // ------ ( ) , . 
                 case '(':
                 case ')':
                 case ',':
                 case '.': break;
                 // ------ string, komentáře
                 case '\'':
                    // Example: for "'ab'" at index 0, iSaveIndex is 1 and the closing quote is at
                    // 3, so Substring(0, 4) returns "'ab'". IndexOf returns -1 when no quote
                    // follows, and -1 is less than iIndex, which leads to the throw.
                    iSaveIndex = iIndex;
                    iIndex2 = sInput.IndexOf('\'',iIndex);
                    if (iIndex2<iIndex)
                       throw new System.Exception(csExpectApos);
                    iIndex = iIndex2+1;
                    sLast = sInput.Substring(iSaveIndex-1,iIndex2-iSaveIndex+2);
                    return sLast;
                 case '\"':
                    iSaveIndex = iIndex;
                    iIndex2 = sInput.IndexOf('"',iIndex);
                    if (iIndex2<iIndex)
                       throw new System.Exception(csExpectInvC);
                    iIndex = iIndex2+1;
                    sLast = sInput.Substring(iSaveIndex-1,iIndex2-iSaveIndex+2);
                    return sLast;
                 case '/':
                    // At the very end of the input there is no next character, and '/' stands alone.
                    switch (iIndex<sInput.Length ? sInput[iIndex] : ' ')
                    {
                       case '*':
                          // The opening '*' is stepped over, so it can't also close the comment.
                          iIndex++;
                          do
                          {
                             iIndex++;
                             if (iIndex>=sInput.Length)
                             {
                                sLast = "";
                                return sLast;
                             }
                          } while (sInput[iIndex-1]!='*' || sInput[iIndex]!='/');
                          iIndex++;
                          // continue starts the token loop again, so the comment produces no token
                          // of its own. A comment with no end gives "" as end of input.
                          continue;
                       // A line comment counts as a line end and gives ";". If it reaches the end
                       // of the input, the result is "".
                       case '/':
                          do
                          {
                             iIndex++;
                             if (iIndex>=sInput.Length)
                             {
                                sLast = "";
                                return sLast;
                             }
                          } while (sInput[iIndex]!='\n');
                          sLast = ";";
                          return sLast;
                       default: break;
                    }
                    break;
                 case '*':
                    if (iIndex<sInput.Length && sInput[iIndex]=='/') // end '*/'
                    {
                       iIndex++;
                       sLast = sInput.Substring(iStart,2);
                       return sLast;
                    }
                    break;
                 case '+':
                    // "++" and "+=" are single tokens; any other '+' stands alone.
                    switch (iIndex<sInput.Length ? sInput[iIndex] : ' ')
                    {
                       case '+':
                       case '=':
                          iIndex++;
                          sLast = sInput.Substring(iStart,2);
                          return sLast;
                    }
                    break;
                 case '-':
                    switch (iIndex<sInput.Length ? sInput[iIndex] : ' ')
                    {
                       case '-':
                       case '=':
                          iIndex++;
                          sLast = sInput.Substring(iStart,2);
                          return sLast;
                    }
                    break;
              }
              // Any other character, or an operator with no second character, becomes a
              // one-character token. break leaves the loop.
              sLast = sInput.Substring(iStart,1);
              break;
           }
           return sLast;
        }

        /// <summary>
        /// The opening '{' must already have been read, which is why the depth starts at 1.
        /// Afterwards the index is just past the matching '}'.
        /// </summary>
        public void IgnoreBlock()
        {
           int iQCnt = 1;
           // ------ ignore code to '}'
           while (iQCnt>0)
           {
              if (iIndex>=sInput.Length)
                 throw new System.Exception(csExpectEnd);
              switch (sInput[iIndex])
              {
                 case '{': iQCnt++; break;
                 case '}': iQCnt--; break;
                 // The index jumps to the closing quote, so braces inside quotes don't change the
                 // depth. The iIndex++ below then steps past that quote.
                 case '\'':
                    iIndex = sInput.IndexOf('\'',iIndex+1);
                    if (iIndex<0)
                       throw new System.Exception(csExpectApos);
                    break;
                 case '\"':
                    iIndex = sInput.IndexOf('"',iIndex+1);
                    if (iIndex<0)
                       throw new System.Exception(csExpectInvC);
                    break;
                 case '|': break;
              }
              iIndex++;
           }
           sLast = "}";
        }

        /// <summary>
        /// Returns only the index. RestorePos leaves Last and LastPos as they were.
        /// </summary>
        public int SavePos()
        {
           return iIndex;
        }

        public void RestorePos(int iPos)
        {
           iIndex = iPos;
        }

        /// <summary>
        /// Undoes a single Read; a second call without a Read in between throws.
        /// </summary>
        public void GoBack()
        {
           if (iLastPos<0)
              throw new System.Exception("Can't go back");
           iIndex = iLastPos;
           iLastPos = -1;
        }
    }
}
