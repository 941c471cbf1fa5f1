/*
 * Collects error messages into one string, each followed by a blank line, until ClearError empties
 * it. Callers read the string through Error.
 */
using System;

namespace XmlWin
{
    public class Logger
    {
        public string Error
        {
            get { return rsError; }
        }

        private string rsError = "";

        public void ClearError()
        {
            rsError = "";
        }

        public void LogError(string asErrorMsg)
        {
            rsError = rsError + asErrorMsg + Environment.NewLine + Environment.NewLine;
        }
    }
}
