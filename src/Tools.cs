/*
 * Helpers for file names and web addresses. MergeFileName resolves a name relative to a base
 * address or path, and IsWebAddress tests the scheme. ComboBoxItemEx pairs a display name with any
 * value, so a ComboBox shows the name while the value travels with the item.
 */
using System;

namespace XmlWin
{
    public class Tools
    {
        /// <summary>
        /// Position of the later of '/' and '\', or -1 when the string has neither.
        /// </summary>
        private static int LastIndexOfSlash(string s)
        {
            int pos = s.LastIndexOf('/');
            int pos2 = s.LastIndexOf('\\');
            if (pos2 > pos) pos = pos2;
            return pos;
        }

        /// <summary>
        /// True for an http:// or https:// address, in any case.
        /// </summary>
        public static bool IsWebAddress(string s)
        {
            return s.ToUpper().StartsWith("HTTP://") || s.ToUpper().StartsWith("HTTPS://");
        }

        public static string MergeFileName(string old, string fn)
        {
            int pos = 0, pos2 = 0;
            string s;
            char ch;
            if (fn.IndexOf(':') >= 0)
            { // máme 'http:' nebo 'file:' nebo C: ..
                if (fn.Length > 2 && fn[1] == ':')
                { // máme C:
                    return "file:///" + fn;
                }
                else
                {
                    if (fn.Length > 5)
                    {
                        s = fn.Substring(0, 5).ToUpper();
                        if (s == "FILE:" || s == "HTTP:" || fn.ToUpper().StartsWith("HTTPS:")) return fn;
                    }
                    return "http://" + fn;
                }
            }
            else if (fn.Length > 1)
            {
                // A leading slash is relative to the host of old.
                if (fn[0] == '/' || fn[0] == '\\')
                {
                    if (fn[1] == '/') return "http:" + fn; // máme "//www.atrey.karlin.mff.cuni.cz/pub"

                    // Searching from index 8 skips the "//" after the scheme, so the first slash
                    // found ends the host part. A shorter name has no host part.
                    pos2 = old.IndexOf('/', Math.Min(8, old.Length));
                    pos = old.IndexOf('\\', Math.Min(8, old.Length));
                    if (pos > 0 && (pos2 < 0 || pos < pos2)) pos2 = pos;
                    // With no slash after the host, an address is all host and fn follows it; a
                    // name without a scheme gives fn unchanged.
                    if (pos2 < 0) return old.IndexOf("://") >= 0 ? old + fn : fn;
                    return old.Substring(0, pos2) + fn;
                }
                else if (fn[0] == '.')
                {
                    pos2 = LastIndexOfSlash(old);
                    if (pos2 < 0) old = ""; else old = old.Substring(0, pos2);
                    ch = '/';
                    while (fn.Length > 2 && fn[0] == '.' && fn[1] == '.')
                    {
                        pos2 = LastIndexOfSlash(old);
                        if (pos2 < 0) old = ""; else old = old.Substring(0, pos2);
                        ch = fn[2];
                        fn = fn.Substring(3);
                    }
                    if (old == "") return fn;
                    return old + ch + fn;
                }
                else
                {
                    // A plain name replaces the last segment, so "C:\f\a.xml" with "b.xml" gives
                    // "C:\f\b.xml".
                    pos2 = LastIndexOfSlash(old);
                    if (pos2 < 0) return fn;
                    return old.Substring(0, pos2 + 1) + fn;
                }
            }
            else return fn;
        }

        public class ComboBoxItemEx
        {
            private string _name;
            private object _value;

            public ComboBoxItemEx(string name, object value)
            {
                _name = name;
                _value = value;
            }
            public ComboBoxItemEx()
            {
                _name = "";
                _value = null;
            }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }
            public object Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                }
            }
            /// <summary>
            /// A ComboBox displays items by ToString, so it shows the name.
            /// </summary>
            public override string ToString()
            {
                return _name;
            }
        }
    }
}
