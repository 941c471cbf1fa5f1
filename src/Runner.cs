/*
 * Interprets a small scripting language that drives XmlForm windows. Execute is the entry point.
 * ExecuteInner walks statements one symbol at a time with a SymbolReader, and GetExpr evaluates
 * the expressions those statements contain. All scripts and the functions they call share one
 * variable table, htVariables, and a function hands back its value through the variable named
 * "result". Control flow works by skipping blocks with IgnoreBlock and by rewinding the reader to
 * a saved while condition. Helpers percent-encode strings as UTF-8 (Wrap/Unwrap), apply a
 * reversible character transform (Crypt/Decrypt) and compare values for if and while.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace XmlWin
{
public class Runner
{
	/// <summary>
	/// These are texts for exception messages, usually followed by the offending symbol; the three
	/// captions instead title message boxes.
	/// </summary>
	const string csErrorInFunction = "Chyba ve funkci ";
	const string csUnknownCommand = "Neznámý příkaz: ";
	const string csInvalidString = "Neplatný řetězec: ";
	const string csInfoCaption = "Informace";
	const string csErrorCaption = "Chyba";
	const string csAskCaption = "Dotaz";
	const string csUnknownId = "Neznámý identifikátor: ";
	const string csXProperty = "Objekt nemá vlastnosti: ";
	const string csInvalidOperation = "Neznámá operace: ";
	const string csExpectEq = "Očekávám '=': ";
	const string csExpectBracket = "Očekávám ')': ";
	const string csExpectSBracket = "Očekávám ']': ";
	const string csExpectBegin = "Očekávám '{': ";
	const string csExpectEnd = "Očekávám '}'";
	const string csInvalidCmpr = "Neplatný operátor porovnání: ";
	const string csOverEnd = "Nadbytečná '}'";
	const string csCantCompare = "Nelze porovnat";
	const string csInvalidConversion = "Neplatný typ: ";
	const string csInvalidChar = "To není znak: ";
	const string csInvalidHexChar = "Neplatný znak v šestnáctkovém čísle: ";
	const string csExpectPercent = "Očekávám '%': ";
	const string csInvalidUtf8 = "Chyba v kódování UTF-8";
	const string csExpectControl = "Očekávám ovládací prvek: ";
	const string csExpectInt = "Očekávám celé číslo";
	const string csXIndex = "Objekt není pole";

	/// <summary>
	/// Exposes the table itself, so a caller reading or replacing it works on the same state that
	/// scripts use.
	/// </summary>
	public Hashtable Variables
	{
		get { return htVariables; }
		set { htVariables = value; }
	}

	/// <summary>
	/// Reads the Logger created by the most recent Execute call; each call replaces the logger, so
	/// errors from earlier runs are not kept.
	/// </summary>
	public string Error { get { return log.Error; } }

	Hashtable htVariables = null;
	Logger log = null;
	/// <summary>
	/// Decimal separator of the current culture, used by GetNum so that literals written with '.'
	/// or ',' parse under that culture.
	/// </summary>
	char chrDelimiter = ',';
	/// <summary>
	/// Created on the first random expression and reused after that.
	/// </summary>
	Random rnd = null;

	public Runner()
	{
		// Only the first character of the culture's separator is kept.
		string s = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		chrDelimiter = s[0];
		ResetVariables();
	}

	/// <summary>
	/// Empties the existing table in place rather than replacing it, so a table handed out through
	/// Variables stays live, then seeds ApVer with the application version.
	/// </summary>
	public void ResetVariables()
	{
		if (htVariables == null)
			htVariables = new Hashtable();
		else
			htVariables.Clear();

		htVariables.Add("ApVer", Program.AppVer);
	}

	/// <summary>
	/// A missing name is ignored.
	/// </summary>
	public void UnsetVar(string sVarName)
	{
		if (htVariables.Contains(sVarName))
			htVariables.Remove(sVarName);
	}

	/// <summary>
	/// Overwrites an existing entry or adds a new one; Add on its own would throw for a duplicate
	/// key.
	/// </summary>
	public void SetVar(string sVarName, object oValue)
	{
		if (htVariables.Contains(sVarName))
		{
			htVariables[sVarName] = oValue;
		}
		else
		{
			htVariables.Add(sVarName, oValue);
		}
	}

	/// <summary>
	/// Hashtable's indexer returns null for a missing key, so an unknown name and a variable
	/// holding null look the same here.
	/// </summary>
	public object GetVar(string sVarName)
	{
		return htVariables[sVarName];
	}

	/// <summary>
	/// Resolves s against path with Tools.MergeFileName, then treats the result as a web address
	/// unless it already has a recognised scheme or a drive letter.
	/// </summary>
	XmlForm Open(string s, string path)
	{
		s = Tools.MergeFileName(path, s);

		// A second character of ':' marks a drive path such as C:\..., and strings of five
		// characters or fewer pass through unchanged.
		if (s.Length > 5 && s[1] != ':')
		{
			string sHeader = s.Substring(0, 5).ToUpper();

			if (sHeader != "HTTP:" && sHeader != "FILE:" && !s.ToUpper().StartsWith("HTTPS:")) s = "http://" + s;
		}

		return Program.frmMain.OpenXml(s);
	}

	/// <summary>
	/// Reads one symbol and strips its first and last characters when it starts with a quote,
	/// without checking the closing one; any other symbol, including one shorter than two
	/// characters, throws.
	/// </summary>
	string GetString(SymbolReader sr)
	{
		string s = sr.Read();

		if (s.Length >= 2)
		{
			if (s[0] == '\'' || s[0] == '"')
			{
				s = s.Substring(1, s.Length - 2);
				return s;
			}
		}
		throw new Exception(csInvalidString + s);
	}

	int GetInt(string s)
	{
		return Convert.ToInt32(s);
	}

	/// <summary>
	/// Chooses int or double by whether a separator is present: with a ',' culture, "12" returns
	/// the int 12, and "1.5" becomes "1,5" and returns the double 1.5.
	/// </summary>
	object GetNum(string s)
	{
		s = s.Replace('.', chrDelimiter).Replace(',', chrDelimiter);

		if (s.IndexOf(chrDelimiter) < 0)
			return Convert.ToInt32(s);
		else
			return Convert.ToDouble(s);
	}

	/// <summary>
	/// Keeps '-', '.', digits, '@', 'A'–'Z', '_' and 'a'–'z' as they are; Wrap escapes every other
	/// character, including space.
	/// </summary>
	bool IsWrapSuitable(char chr)
	{
		if (chr < '0')
		{
			if (chr == '-') return true;
			if (chr == '.') return true;

			return false;
		}
		if (chr >= '0')
		{
			if (chr <= '9') return true;
			if (chr < '@') return false;
			if (chr <= 'Z') return true;
			if (chr == '_') return true;
			if (chr < 'a') return false;
			if (chr <= 'z') return true;

			return false;
		}

		return false;
	}

	/// <summary>
	/// Writes the low two hex digits of i in upper case, using 48 and 55 as offsets to '0' and
	/// 'A'-10, so 233 gives "E9". Higher digits are dropped, and negative input returns an empty
	/// string.
	/// </summary>
	string Hex2(int i)
	{
		string s = "";
		int k;

		if (i < 0) return "";

		for (int j = 0; j < 2; j++)
		{
			k = i % 16;

			if (k < 10)
				s = (char)(48 + k) + s;
			else
				s = (char)(55 + k) + s;

			i /= 16;
		}

		return s;
	}

	/// <summary>
	/// Parses any number of hex digits after upper-casing them, so "e9" gives 233; any other
	/// character throws.
	/// </summary>
	int Unhex(string s)
	{
		s = s.ToUpper();
		int k = 0, i = 0;
		for (int j = 0; j < s.Length; j++)
		{
			char chr = s[j];

			if (chr >= '0' && chr <= '9')
				i = chr - 48;
			else if (chr >= 'A' && chr <= 'F')
				i = chr - 55;
			else
				throw new Exception(csInvalidHexChar + s[j]);

			k = k * 16 + i;
		}

		return k;
	}

	/// <summary>
	/// Percent-encodes s: runs of kept characters are copied in one Substring each, and every other
	/// character is written as its UTF-8 bytes, one %XX per byte.
	/// </summary>
	string Wrap(string s)
	{
		int n = 0;
		string ss = "";
		int ascii;

		for (int i = 0; i < s.Length; i++)
		{
			char chr = s[i];

			if (IsWrapSuitable(chr)) continue;

			// Flushes the kept run before this character; n always points just past the last
			// escaped character.
			if (i > n) ss += s.Substring(n, i - n);

			n = i + 1;
			ascii = s[i];

			if (ascii >= 2048)
			{
				// Three-byte form for codes from 2048 up: 8364 gives 224+2, 128+2 and 128+44,
				// written %E2%82%AC.
				ss += "%" + Hex2(ascii / 4096 + 224) + "%" + Hex2(ascii / 64 % 64 + 128) + "%" + Hex2(ascii % 64 + 128);
			}
			else if (ascii >= 128)
			{
				// Two-byte form: 233 gives 195 and 169, written %C3%A9.
				ss += "%" + Hex2(ascii / 64 + 192) + "%" + Hex2(ascii % 64 + 128);
			}
			else
			{
				// Below 128 it is a single byte, so a space becomes %20.
				ss += "%" + Hex2(ascii);
			}
		}

		if (s.Length > n) ss += s.Substring(n, s.Length - n);
		return ss;
	}

	/// <summary>
	/// Reverses Wrap: each %XX starts a UTF-8 sequence that decodes to one char, and text between
	/// escapes is copied unchanged.
	/// </summary>
	string Unwrap(string s)
	{
		int n = 0;
		string ss = "";
		int out_n;
		int out_p;

		for (int i = 0; i < s.Length; i++)
		{
			char chr = s[i];
			if (chr != '%') continue;

			if (i > n) ss += s.Substring(n, i - n);

			// Takes the two characters after '%' as hex; a '%' too near the end makes Substring
			// throw.
			out_n = Unhex(s.Substring(i + 1, 2));
			// i now sits on the second hex digit, so i + 1 is the character after the escape.
			i += 2;

			if (out_n >= 128)
			{
				// A lead byte of 128 or more must be followed directly by another %XX continuation
				// byte.
				if (s[i + 1] != '%') throw new Exception(csExpectPercent + s[i + 1]);

				out_p = Unhex(s.Substring(i + 2, 2));
				i += 3;

				// The lead must be 192 or more and the continuation 128..191; for example %C3%A9
				// gives (195-192)*64 + 169-128 = 233.
				if (out_n < 192 || out_p < 128 || out_p >= 192) throw new Exception(csInvalidUtf8);
				out_n = (out_n - 192) * 64 + out_p - 128;

				// A lead byte from 224 up gives 2048 or more here and has a third byte.
				if (out_n >= 2048)
				{
					if (s[i + 1] != '%') throw new Exception(csExpectPercent + s[i + 1]);

					out_p = Unhex(s.Substring(i + 2, 2));
					i += 3;

					if (out_p < 128 || out_p >= 192) throw new Exception(csInvalidUtf8);
					out_n = (out_n - 2048) * 64 + out_p - 128;
				}
			}

			// n moves past the whole escape, so the next copied run starts after it.
			ss += (char)out_n;
			n = i + 1;
		}

		if (s.Length > n) ss += s.Substring(n, s.Length - n);

		return ss;
	}

	/// <summary>
	/// XORs each character with 27 and with its index, then adds 5; Decrypt undoes the steps in
	/// reverse order, so Decrypt(Crypt(s)) returns s. For example, 'A' (65) at index 0 becomes 90,
	/// then 95.
	/// </summary>
	string Crypt(string s)
	{
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < s.Length; i++) sb.Append((char)((s[i] ^ 27 ^ i) + 5));

		return sb.ToString();
	}

	string Decrypt(string s)
	{
		StringBuilder sb = new StringBuilder();

		for (int i = 0; i < s.Length; i++) sb.Append((char)((s[i] - 5) ^ i ^ 27));

		return sb.ToString();
	}

	/// <summary>
	/// Evaluates strictly left to right with no precedence, so 1 + 2 * 3 gives 9; parentheses do
	/// the grouping. Each pass reads an optional prefix and one operand with its suffix chain,
	/// applies the prefix, folds the operand into oResult with the pending operator, then reads the
	/// next operator. The symbol that ends the expression stays in sr.Last for callers to check
	/// against ')', ']', '{' or a comparison word.
	/// </summary>
	object GetExpr(SymbolReader sr, XmlForm xf)
	{
		object oResult = null;
		// The operator waiting for the next operand; a space means none yet, so the first operand
		// simply becomes the result.
		char chrOper = ' ';
		Hashtable htControls = xf.htControls;
		Hashtable htFunctions = xf.htFunctions;
		bool bWhile = true;

		while (bWhile)
		{
			object oItem = null;
			string str = sr.Read();
			string str2 = "";
			int iPref = 0;

			if (str == "-")
				iPref = 1;
			else if (str == "#")
				iPref = 2;
			else if (str == "$")
				iPref = 3;
			else if (str == "wrap")
				iPref = 4;
			else if (str == "unwrap")
				iPref = 5;
			else if (str == "crypt")
				iPref = 6;
			else if (str == "decrypt")
				iPref = 7;

			// A prefix consumes its keyword and binds to this one operand only, not to the rest of
			// the expression.
			if (iPref > 0) str = sr.Read();

			if (str == "(")
			{
				// The nested call stops at the first symbol that is not an operator, which must be
				// the closing bracket.
				oItem = GetExpr(sr, xf);

				if (sr.Last != ")") throw new Exception(csExpectBracket + sr.Last);

				str2 = sr.Read();
			}
			else if (str[0] <= '9' && str[0] >= '0')
			{
				// A leading digit marks a numeric literal; negative numbers come only from the '-'
				// prefix.
				oItem = GetNum(str);
				str2 = sr.Read();
			}
			else if (str[0] == '\'' || str[0] == '"')
			{
				// The quotes are stripped without checking that the closing one matches.
				oItem = str.Substring(1, str.Length - 2);
				str2 = sr.Read();
			}
			else
			{
				bool bValueFound = false;

				if (str == "null")
				{
					oItem = null;
					str2 = sr.Read();
				}
				else if (str == "eoln")
				{
					oItem = Environment.NewLine;
					str2 = sr.Read();
				}
				else if (str == "array")
				{
					// array[n] makes a list of n nulls; a bare array gives an empty list, and the
					// symbol already read becomes the next operator.
					List<object> _array = new List<object>();

					str2 = sr.Read();

					if (str2 == "[")
					{
						oItem = GetExpr(sr, xf);

						if (sr.Last != "]") throw new Exception(csExpectSBracket + sr.Last);

						if (oItem is int)
						{
							int count = (int)oItem;
							while (count > 0)
							{
								_array.Add(null);
								count--;
							}
						}
						else throw new Exception(csExpectInt);
						str2 = sr.Read();
					}
					oItem = _array;
				}
				else if (str == "random")
				{
					str2 = sr.Read();

					// Without an argument the range is 0..99; random(6) gives 0..5 because
					// Random.Next(m) excludes m.
					int m = 100;

					if (str2 == "(")
					{
						oItem = GetExpr(sr, xf);

						if (sr.Last != ")") throw new Exception(csExpectBracket + sr.Last);

						if (oItem is int)
							m = (int)oItem;
						else
							throw new Exception(csExpectInt);

						str2 = sr.Read();
					}

					if (rnd == null)
					{
						// Seeded from the clock once; later calls discard one extra value when the
						// tick count is odd, so the sequence also varies with timing.
						rnd = new Random(Convert.ToInt32(DateTime.Now.Ticks & 0x7FFFFFFF));
					}
					else
					{
						if ((DateTime.Now.Ticks & 1) == 1) rnd.Next();
					}

					oItem = rnd.Next(m);
				}
				else
				{
					if (str == "system")
					{
						// The word system always fails.
						throw new Exception("system: Not yet");
					}

					// Lookup order is controls, then functions, then variables, so a control or
					// function name hides a variable with the same name.
					if (htControls.Contains(str))
					{
						oItem = htControls[str];
						str2 = sr.Read();
						bValueFound = true;
					}
					else if (htFunctions.Contains(str))
					{
						try
						{
							// A function used as a value runs its body against the same form and
							// shared variables. Its value is whatever the body left in result,
							// which is the earlier result, or null, if the body sets nothing.
							ExecuteInner(xf.htFunctions[str], xf);
						}
						catch(Exception e)
						{
							throw new Exception(csErrorInFunction + str, e);
						}
						oItem = GetVar("result");
						str2 = sr.Read();
					}
					else if (htVariables.Contains(str))
					{
						oItem = htVariables[str];
						str2 = sr.Read();
						bValueFound = true;
					}
					else throw new Exception(csUnknownId + str);
				}

				// Only controls and variables take a chain of .property and [index] suffixes,
				// applied left to right, as in list[0].len.
				if (bValueFound)
				{
					while (true)
					{
						if (str2 == ".")
						{
							str2 = sr.Read();

							if (oItem is Control)
							{
								// The form resolves control property names; strings and lists
								// support only len.
								oItem = xf.GetControlProperty((Control)oItem, str2);
							}
							else if (oItem is ToolStripItem)
							{
								oItem = xf.GetTSIProperty((ToolStripItem)oItem, str2);
							}
							else if ( oItem is string && str2=="len")
							{
								oItem = ((string)oItem).Length;
							}
							else if ( oItem is List<object> && str2=="len")
							{
								oItem = ((List<object>)oItem).Count;
							}
							else throw new Exception(csXProperty + str);
							str2 = sr.Read();
							continue;
						}
						if (str2 == "[")
						{
							if (oItem is List<object>)
							{
								List<object> _array = (List<object>)oItem;

								oItem = GetExpr(sr, xf);

								if (sr.Last != "]") throw new Exception(csExpectBracket + sr.Last);

								if (oItem is int)
								{
									// The index goes straight to the List indexer, so an
									// out-of-range value throws ArgumentOutOfRangeException.
									oItem = _array[(int)oItem];
								}
								else throw new Exception(csExpectInt);
							}
							else throw new Exception(csXIndex);
							str2 = sr.Read();
							continue;
						}
						break;
					}
				}
			}

			// Prefixes apply after the suffix chain, so -x.len negates the length.
			if (iPref > 0)
			switch (iPref)
			{
				case 1: //-
					if (oItem is int)
						oItem = -(int)oItem;
					else if (oItem is double)
						oItem = -(double)oItem;
					else throw new Exception("-" + oItem.ToString());
					break;

				case 2: //#
					// # turns a one-character value into its code, so #"A" gives 65; $ goes the
					// other way, from a number to a char.
					str = oItem.ToString();
					if (str.Length != 1) throw new Exception(csInvalidChar + str);
					oItem = (int)str[0];
					break;

				case 3: //$
					oItem = (char)Convert.ToInt32(oItem);
					break;

				case 4:
					oItem = Wrap(oItem.ToString());
					break;

				case 5:
					oItem = Unwrap(oItem.ToString());
					break;

				case 6:
					oItem = Crypt(oItem.ToString());
					break;

				case 7:
					oItem = Decrypt(oItem.ToString());
					break;

				default:
					throw new Exception("Apply prefix");
			}

			if (chrOper == ' ')
			{
				oResult = oItem;
			}
			else if (oResult is int && oItem is int)
			{
				// Two ints keep integer arithmetic, including truncating division and the bitwise
				// operators; dividing by zero throws.
				int n1 = (int)oResult;
				int n2 = (int)oItem;

				switch (chrOper)
				{
					case '+':
						oResult = n1 + n2;
						break;

					case '-':
						oResult = n1 - n2;
						break;

					case '*':
						oResult = n1 * n2;
						break;

					case '/':
						oResult = n1 / n2;
						break;

					case '%':
						oResult = n1 % n2;
						break;

					case '&':
						oResult = n1 & n2;
						break;

					case '|':
						oResult = n1 | n2;
						break;

					case '^':
						oResult = n1 ^ n2;
						break;

					default:
						throw new Exception(csInvalidOperation + chrOper);
				}
			}
			else if ((oResult is double || oResult is int) &&
					 (oItem is double || oItem is int))
			{
				// Mixing int and double promotes both to double. Only + - * / are defined here,
				// and dividing by zero gives infinity or NaN rather than throwing.
				double n1 = Convert.ToDouble(oResult);
				double n2 = Convert.ToDouble(oItem);

				switch (chrOper)
				{
					case '+':
						oResult = n1 + n2;
						break;

					case '-':
						oResult = n1 - n2;
						break;

					case '*':
						oResult = n1 * n2;
						break;

					case '/':
						oResult = n1 / n2;
						break;

					default:
						throw new Exception(csInvalidOperation + chrOper);
				}
			}
			else if (oResult is string)
			{
				// A string on the left selects the string operators; for + the right operand can
				// be any value and is turned into text with ToString.
				str = (string)oResult;

				switch (chrOper)
				{
					case '+':
						oResult = str + oItem.ToString();
						break;

					// '-' drops the last n characters: "hello" - 2 gives "hel", and an n out of
					// range gives an empty string.
					case '-':
						if (oItem is int)
						{
							int n = (int)oItem;
							if (n >= str.Length || n < 0)
								oResult = "";
							else
								oResult = str.Substring(0, str.Length - n);
						}
						else throw new Exception(csInvalidOperation);
						break;

					// '%' with a number keeps the first n characters, so "hello" % 2 gives "he";
					// with a string it returns that string's first index, or -1.
					case '%':
						if (oItem is int)
						{
							int n = (int)oItem;
							if (n >= str.Length || n < 0)
								oResult = str;
							else
								oResult = str.Substring(0, n);
						}
						else if (oItem is string)
						{
							string ss = (string)oItem;
							if (ss.Length == 1)
								oResult = str.IndexOf(ss[0]);
							else
								oResult = str.IndexOf(ss);
						}
						else throw new Exception(csInvalidOperation);
						break;
						
					// '#' mirrors '%' from the end: "hello" # 2 gives "lo", and a string operand
					// gives its last index.
					case '#':
						if (oItem is int)
						{
							int n = (int)oItem;
							if (n >= str.Length || n < 0)
								oResult = str;
							else
								oResult = str.Substring(str.Length - n, n);
						}
						else if (oItem is string)
						{
							string ss = (string)oItem;
							if (ss.Length == 1)
								oResult = str.LastIndexOf(ss[0]);
							else
								oResult = str.LastIndexOf(ss);
						}
						else throw new Exception(csInvalidOperation);
						break;

					// '|' picks one character, counting from the end when n is negative: "hello" |
					// -1 gives "o". An index outside the string returns the whole string.
					case '|':
						if (oItem is int)
						{
							int n = (int)oItem;
							if (n >= str.Length || (n < 0 && -n > str.Length))
								oResult = str;
							else if (n >= 0)
								oResult = str[n].ToString();
							else
								oResult = str[str.Length + n].ToString();
						}
						else throw new Exception(csInvalidOperation);
						break;

					// '/' keeps the tail from position n, so "hello" / 2 gives "llo".
					case '/':
						if (oItem is int)
						{
							int n = (int)oItem;
							if (n >= str.Length || n < 0)
								oResult = str;
							else
								oResult = str.Substring(n);
						}
						else throw new Exception(csInvalidOperation);
						break;

					default:
						throw new Exception(csInvalidOperation + chrOper);
				}
			}
			else throw new Exception(csInvalidOperation);

			// An empty symbol means the text has run out.
			if (str2 == "") bWhile = false; else
			{
				// A ':' conversion applies to the result so far: "4" + 2 : int gives 42, because
				// the concatenation happens first.
				if (str2[0] == ':')
				{
					str2 = sr.Read();

					if (str2 == "int")
						oResult = Convert.ToInt32(oResult);
					else if (str2 == "num")
						oResult = Convert.ToDouble(oResult);
					else if (str2 == "str")
						oResult = oResult.ToString();
					else throw new Exception(csInvalidConversion + str2);

					str2 = sr.Read();
					if (str2 == "") break;
				}

				// The word operators map to the bitwise characters; any other symbol is judged
				// only by its first character.
				if (str2 == "and") chrOper = '&'; else
				if (str2 == "or") chrOper = '|'; else
				if (str2 == "xor") chrOper = '^'; else
				chrOper = str2[0];

				switch (chrOper)
				{
					// These keep the loop going; '#' has a meaning only when the left side is a
					// string.
					case '+': case '-': case '*': case '/': case '%': case '&': case '|': case '^': case '#':
						break;

					// A closing brace ends the expression and is pushed back, so ExecuteInner
					// still sees it as the end of a block.
					case '}':
						sr.GoBack();
						bWhile = false;
						break;

					// Any other symbol, such as =, gt or {, ends the expression and stays in
					// sr.Last for the caller.
					default:
						bWhile = false;
						break;
				}
			}
		}

		return oResult;
	}

	/// <summary>
	/// Orders two values, then tests the result against sCmpr. Numbers compare numerically, and a
	/// string on either side makes both compare as strings with string.CompareTo. A bool converts
	/// the other side, and null sorts below other values except against a bool, where it converts
	/// to false.
	/// </summary>
	bool Compare(object oLeft, object oRight, string sCmpr)
	{
		int n = 0;

		if (oLeft is int && oRight is int)
			n = ((int)oLeft).CompareTo((int)oRight);
		else if ((oLeft is double || oLeft is int) &&
				 (oRight is double || oRight is int))
			n = Convert.ToDouble(oLeft).CompareTo(Convert.ToDouble(oRight));
		else if ((oLeft is string || oRight is string) && oLeft != null && oRight != null)
			n = oLeft.ToString().CompareTo(oRight.ToString());
		else if (oLeft is bool || oRight is bool)
			n = Convert.ToBoolean(oLeft).CompareTo(Convert.ToBoolean(oRight));
		else if (oLeft == null && oRight == null)
			n = 0;
		else if (oLeft == null && oRight != null)
			n = -1;
		else if (oLeft != null && oRight == null)
			n = 1;
		else
			throw new Exception(csCantCompare);


		// The accepted words are =, gt, lt and their negations !=, !gt and !lt; 3 lt 5 is true,
		// and so is 5 !gt 5.
		if (sCmpr[0] == '!')
		{
			if (sCmpr == "!=") return (n != 0);
			if (sCmpr == "!gt") return (n <= 0);
			if (sCmpr == "!lt") return (n >= 0);
		}

		if (sCmpr == "=") return (n == 0); else
		if (sCmpr == "gt") return (n > 0); else
		if (sCmpr == "lt") return (n < 0); else
		throw new Exception(csInvalidCmpr + sCmpr);
	}

	/// <summary>
	/// Runs the statements in oCommand's text until the reader is empty. blockList holds one entry
	/// per open block: a negative marker for plain, if and ifset blocks, or the saved reader
	/// position of a while condition. bNoBlock records that the last if-like test failed, so a
	/// following else runs its block.
	/// </summary>
	void ExecuteInner(object oCommand, XmlForm xf)
	{
		if (oCommand == null) return;

		Hashtable htControls = xf.htControls;
		Hashtable htFunctions = xf.htFunctions;
		string command = "";
		bool bNoBlock = false;
		Stack<int> blockList = new Stack<int>();

		SymbolReader sr = new SymbolReader(oCommand.ToString());

		while (true)
		{
			command = sr.Read();

			// Reaching the end of the text ends the run even if blocks are still open.
			if (command == "") return;

			{
				if (command == ";")
				{
					//Nothing
				}
				else
				{
					// Closing a while block rewinds to its condition and tests it again by
					// handling the statement as while; any other block just closes.
					if (command == "}")
					{
						// Clearing bNoBlock lets an else that follows a completed if body skip its
						// own block.
						bNoBlock = false;

						if (blockList.Count == 0) throw new Exception(csOverEnd);

						int n = blockList.Pop();

						if (n < 0) continue;

						command = "while";
						sr.RestorePos(n);
					}

					if (command == "{")
					{
						// A bare block, including an else body, is pushed with a marker so its '}'
						// only closes it.
						blockList.Push(-1);
					}
					else
					if (command == "close")
					{
						xf.Close();
					}
					else
					if (command == "open")
					{
						// The path is resolved relative to the current form's file.
						Open(GetExpr(sr, xf).ToString(), xf.FormFileName);
					}
					else
					if (command == "go")
					{
						xf.Close();
						Open(GetExpr(sr, xf).ToString(), xf.FormFileName);
						// The old form is closed first, and the rest of the script is abandoned.
						return;
					}
					else
					if (command == "info")
					{
						MessageBox.Show(GetExpr(sr, xf).ToString(), csInfoCaption,
							MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					else
					if (command == "infoq")
					{
						MessageBox.Show(GetExpr(sr, xf).ToString(), csInfoCaption,
							MessageBoxButtons.OK, MessageBoxIcon.Question);
					}
					else
					if (command == "error")
					{
						MessageBox.Show(GetExpr(sr, xf).ToString(), csErrorCaption,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					if (command == "ask")
					{
						DialogResult dr = MessageBox.Show(GetExpr(sr, xf).ToString(), csAskCaption,
							MessageBoxButtons.YesNo, MessageBoxIcon.Question);

						// The answer comes back through the result variable as "yes" or "no".
						if (dr == DialogResult.Yes)
							SetVar("result", "yes");
						else if (dr == DialogResult.No)
							SetVar("result", "no");
						else
							throw new Exception("Unknown ask result");
					}
					else
					if (command == "if")
					{
						object oLeft = GetExpr(sr, xf);
						// GetExpr stops at the comparison word, so sr.Last holds it; a lone '!' is
						// joined with the next symbol to form !=, !gt or !lt.
						string cmpr = sr.Last;

						if (cmpr == "!") cmpr += sr.Read();

						object oRight = GetExpr(sr, xf);

						// The right operand must be followed by the block's opening brace.
						if (sr.Last != "{") throw new Exception(csExpectBegin + sr.Last);

						bNoBlock = !Compare(oLeft, oRight, cmpr);

						// A false test skips the block; a true one enters it and pushes a marker.
						if (bNoBlock)
							sr.IgnoreBlock();
						else
							blockList.Push(-4);
					}
					else
					if (command == "else")
					{
						// If the preceding if ran its body, skip the else's block; otherwise fall
						// through, so the '{' that follows runs as a plain block.
						if (!bNoBlock)
						{
							string str;

							do
							{
								str = sr.Read();
								if (str == "") throw new Exception(csExpectBegin);
							} while (str != "{");

							sr.IgnoreBlock();
						}

						bNoBlock = false;
					}
					else
					if (command == "while")
					{
						// Saved before the condition so the closing '}' can rewind here and test
						// again.
						int n = sr.SavePos();
						object oLeft = GetExpr(sr, xf);
						string cmpr = sr.Last;

						if (cmpr == "!") cmpr += sr.Read();

						object oRight = GetExpr(sr, xf);

						if (sr.Last != "{") throw new Exception(csExpectBegin + sr.Last);

						bNoBlock = !Compare(oLeft, oRight, cmpr);

						if (bNoBlock)
							sr.IgnoreBlock();
						else
							blockList.Push(n);

						// bNoBlock is cleared either way, so an else after a while always skips
						// its block.
						bNoBlock = false;
					}
					else
					if (command == "ifset")
					{
						string name = sr.Read();
						string str = sr.Read();

						if (str != "{") throw new Exception(csExpectBegin + str);

						// A name counts as set if it is a variable, a control or a function.
						bNoBlock = !(htVariables.Contains(name) || 
									 htControls.Contains(name) || 
									 htFunctions.Contains(name));

						if (bNoBlock)
							sr.IgnoreBlock();
						else
							blockList.Push(-6);
					}
					else
					if (command == "ifnotset")
					{
						string name = sr.Read();
						string str = sr.Read();

						if (str != "{") throw new Exception(csExpectBegin + str);

						bNoBlock = (htVariables.Contains(name) || 
									htControls.Contains(name) ||
									htFunctions.Contains(name));

						if (bNoBlock)
							sr.IgnoreBlock();
						else
							blockList.Push(-7);
					}
					else
					if (command == "unset")
					{
						// Only variables are removed; any other name is ignored.
						string name = sr.Read();

						if (htVariables.Contains(name)) htVariables.Remove(name);
					}
					else
					if (command == "execute")
					{
						// The expression's value is turned into text and run as a script against
						// the same form and variables.
						ExecuteInner(GetExpr(sr, xf), xf);
					}
					else
					if (command == "focus")
					{
						object oControl = GetExpr(sr, xf);

						if (oControl is Control)
							((Control)oControl).Focus();
						else
							throw new Exception(csExpectControl + oControl.ToString());
					}
					else
					if (command == "stopimageloading")
					{
						Program.DefImageBuffer.AbortLoading();
					}
					else
					if (command == "resetimagebuffer")
					{
						Program.DefImageBuffer.ResetBuffer();
					}
					else
					if (htControls.Contains(command))
					{
						// Assigning to a control writes its value property unless a .p suffix
						// names another one.
						string property = "value";

						string str = sr.Read();

						if (str == ".")
						{
							property = sr.Read();
							str = sr.Read();
						}

						if (str != "=") throw new Exception(csExpectEq);

						object oValue = GetExpr(sr, xf);
						object o = htControls[command];

						if (o is Control)
							xf.SetControlProperty((Control)o, property, oValue);
						else if (o is ToolStripItem)
							xf.SetTSIProperty((ToolStripItem)o, property, oValue);
						else throw new Exception(csXProperty);
					}
					else
					if (htFunctions.Contains(command))
					{
						try
						{
							// A function name on its own calls it; any failure is rethrown with
							// the function's name, keeping the original as the inner exception.
							ExecuteInner(xf.htFunctions[command], xf);
						}
						catch(Exception e)
						{
							throw new Exception(csErrorInFunction + command, e);
						}
					}
					else
					if (htVariables.Contains(command))
					{
						// Handles statements on an existing variable: v = e, v[i] = e, v.p = e and
						// v[i].p = e, and for lists v += e to append and v -= e to remove.
						int n = -1;
						List<object> _array = null;
						string property = "";

						string str = sr.Read();

						if (str == "[")
						{
							object oN = GetExpr(sr, xf);

							if (sr.Last != "]") throw new Exception(csExpectBracket + sr.Last);

							// The index must be an int and the variable a list before anything is
							// assigned.
							if (oN is int)
							{
								n = (int)oN;
								oN = GetVar(command);
								if (oN is List<object>)
									_array = (List<object>)oN;
								else throw new Exception(csXIndex);
							}
							else throw new Exception(csExpectInt);

							str = sr.Read();
						}

						if (str == ".")
						{
							property = sr.Read();
							str = sr.Read();
						}

						if (str == "=")
						{
							object oValue = GetExpr(sr, xf);

							// Without a property, the variable or element itself is replaced; with
							// one, the stored object must be a control or a tool strip item.
							if (property == "")
							{
								if (_array == null)
									SetVar(command, oValue);
								else
									_array[n] = oValue;
							}
							else
							{
								object o = null;

								if (_array == null)
									o = GetVar(command);
								else
									o = _array[n];

								if (o is Control)
									xf.SetControlProperty((Control)o, property, oValue);
								else if (o is ToolStripItem)
									xf.SetTSIProperty((ToolStripItem)o, property, oValue);
								else throw new Exception(csXProperty);
							}
						}
						else
						{
							object oW = GetVar(command);
							if (oW is List<object>)
							{
								_array = (List<object>)oW;

								if (str == "+=")
								{
									object oValue = GetExpr(sr, xf);
									_array.Add(oValue);
								}

								// An int removes by position; any other value removes its first
								// equal element.
								if (str == "-=")
								{
									object oValue = GetExpr(sr, xf);
									if (oValue is int)
										_array.RemoveAt((int)oValue);
									else
										_array.Remove(oValue);
								}
							}
							else throw new Exception(csExpectEq);
						}
					}
					else
					{
						// An unknown name followed by '=' creates a new variable; anything else is
						// an unknown command.
						string str = sr.Read();

						if (str != "=") throw new Exception(csUnknownCommand + command);

						object oValue = GetExpr(sr, xf);
						SetVar(command, oValue);
					}
				}
			}
		}
	}

	/// <summary>
	/// Public entry point. Each call gets a fresh Logger, so Error reflects only this run. Any
	/// exception stops the script and is logged instead of propagating, and image loading starts
	/// afterwards whether or not the script failed.
	/// </summary>
	public void Execute(object oCommand, XmlForm xf)
	{
		log = new Logger();
		
		try
		{
			ExecuteInner(oCommand, xf);
		}
		catch(Exception e)
		{
			log.LogError(e.ToString());
		}

		Program.DefImageBuffer.StartLoading();
	}
}
}
