/*
 * Lenient helpers used by the rest of the program. It has a List subclass with index checks,
 * linear search and add-if-absent, and number and date parsing that returns 0 or DateTime(1,1,1)
 * instead of throwing. It also has a splitter that understands quotes and backslashes, path
 * slicing on either slash kind, and a normalizer for Japanese text. ParseInt and ParseDouble first
 * strip their input down to digits, '-' and '.' through ParseStringNum, and ParseSectionString
 * builds on ParseDelimitersList and ParseInt. Apart from the fixed oldest date, none of these
 * members keep state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using Microsoft.VisualBasic;

namespace PELRIZO
{
    /// <summary>
    /// List&lt;T&gt; with extra helpers; the copy constructors copy the source's elements in order
    /// into a new, separate list.
    /// </summary>
    public class PelrizoList<T> : List<T>
    {
        public PelrizoList()
            : base()
        {
        }
        public PelrizoList(List<T> lst)
            : base()
        {
            AddRange(lst);
        }
        public PelrizoList(PelrizoList<T> lst)
            : base()
        {
            AddRange(lst);
        }
        /// <summary>
        /// True only for 0 &lt;= n &lt; Count: with 3 items, 2 is valid while 3 and -1 are not.
        /// </summary>
        public bool IsValidIndex(int n)
        {
            if (n >= this.Count) return false;
            if (n < 0) return false;
            return true;
        }
        /// <summary>
        /// Scans from the start using each stored element's Equals and returns the first matching
        /// index, or -1, so cost grows with Count.
        /// </summary>
        public int Find(T val)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Equals(val)) return i;
            }
            return -1;
        }
        /// <summary>
        /// Adds val only when Find has no match, so the list acts as an ordered set under Equals;
        /// the result says whether it was added.
        /// </summary>
        public bool AddIf(T val)
        {
            if (this.Find(val) >= 0) return false;
            this.Add(val);
            return true;
        }
        /// <summary>
        /// True if at least one element of val was new; |= keeps the loop going so every new
        /// element is added. Repeats inside val are added once, because later copies find the
        /// earlier one.
        /// </summary>
        public bool MergeIf(PelrizoList<T> val)
        {
            bool ret = false;
            foreach (var o in val)
            {
                ret |= AddIf(o);
            }
            return ret;
        }
        /// <summary>
        /// On an empty list this returns default(T), null or 0, which cannot be told apart from a
        /// stored default value.
        /// </summary>
        public T Begin()
        {
            if (Count > 0)
            {
                return this[0];
            }
            else
            {
                return default(T);
            }
        }
        /// <summary>
        /// Last element, or default(T) when empty, as in Begin.
        /// </summary>
        public T End()
        {
            if (Count > 0)
            {
                return this[this.Count - 1];
            }
            else
            {
                return default(T);
            }
        }
    }

    public class PelrizoUtil
    {
        /// <summary>
        /// Value returned when date parsing fails; DateTime(1,1,1) equals DateTime.MinValue.
        /// </summary>
        static DateTime m_oldestDate = new DateTime(1, 1, 1);

        /// <summary>
        /// Random GUID in its default hyphenated 36-character form.
        /// </summary>
        public static string CreateUniqID()
        {
            return Guid.NewGuid().ToString();
        }
        public static void Swap<T>(ref T a, ref T b)
        {
            var t = a;
            a = b;
            b = t;
        }

        /// <summary>
        /// Keeps only digits, '-' and '.', wherever they appear: "v1.2-3" becomes "1.2-3", which
        /// the numeric parsers then reject and turn into 0.
        /// </summary>
        public static string ParseStringNum(string str)
        {
            string cur = "";
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] >= '0' && str[i] <= '9' || str[i] == '-' || str[i] == '.')
                {
                    cur += str[i];
                }
            }
            return cur;
        }
        /// <summary>
        /// A null object becomes an empty string, which ends as 0.
        /// </summary>
        public static int ParseInt(object obj)
        {
            return ParseInt(obj == null ? "" : obj.ToString());
        }

        public static double ParseDouble(object obj)
        {
            return ParseDouble(obj == null ? "" : obj.ToString());
        }

        /// <summary>
        /// Gives 0 when no digits remain or when int.Parse rejects the text, such as "12.5" or a
        /// value beyond int range, so 0 also serves as the error value.
        /// </summary>
        public static int ParseInt(string str)
        {
            string cur = ParseStringNum(str);

            if (cur == string.Empty) return 0;
            try
            {
                return int.Parse(cur);
            }
            catch
            {
                return 0;
            }
        }

        public static DateTime OldestDate { get { return m_oldestDate; } }

        /// <summary>
        /// Null, empty or unparseable text gives OldestDate; otherwise DateTime.Parse applies the
        /// current culture.
        /// </summary>
        public static DateTime ParseDateTime(string str)
        {
            if (str == null || str == string.Empty) return OldestDate;

            try
            {
                return DateTime.Parse(str);
            }
            catch
            {
                return OldestDate;
            }
        }

        /// <summary>
        /// Same scheme as ParseInt but with double.Parse, so "1.2.3" or "--5" give 0.0.
        /// </summary>
        public static double ParseDouble(string str)
        {
            string cur = ParseStringNum(str);

            if (cur == string.Empty) return 0.0;
            try
            {
                return double.Parse(cur);
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Splits str at any character in delims. A double quote toggles quoted mode and is itself
        /// dropped, and inside quotes delimiters and backslashes are kept as text. Outside quotes a
        /// backslash adds the next character literally, so a delimiter can be escaped; a backslash
        /// in last place stays as it is. fUniq skips tokens already collected, and fIgnoreEmpty
        /// skips empty tokens at delimiters. Example: a,"b,c",a split on "," with fUniq gives a and
        /// b,c.
        /// </summary>
        public static List<string> ParseDelimitersList(string str, string delims, bool fUniq = true, bool fIgnoreEmpty = false)
        {
            List<string> result = new List<string>();

            string cur = string.Empty;
            int len = str.Length;
            bool fQuoted = false;

            for (int i = 0; i < len; i++)
            {
                char c = str[i];

                if (c == '\"')
                {
                    if (fQuoted)
                    {
                        fQuoted = false;
                    }
                    else
                    {
                        fQuoted = true;
                    }

                    continue;
                }

                if (!fQuoted && c == '\\' && i < len - 1)
                {
                    cur += str[i + 1];
                    i++;

                    continue;
                }

                if (!fQuoted && delims.IndexOf(c) >= 0)
                {
                    if (!fIgnoreEmpty || cur != string.Empty)
                    {
                        if (!fUniq || !result.Contains(cur))
                        {
                            result.Add(cur);
                        }
                    }
                    cur = string.Empty;
                }
                else
                {
                    cur += c;
                }
            }

            // The last token is added only when non-empty, whatever fIgnoreEmpty says, so "a,"
            // yields just "a".
            if (cur != string.Empty)
            {
                if (!fUniq || !result.Contains(cur))
                {
                    result.Add(cur);
                }
            }

            return result;
        }

        /// <summary>
        /// Turns a dotted section number into ints, for example "1.2.3" into 1, 2, 3. The split is
        /// unique, so repeated parts disappear ("1.1.2" gives 1, 2), and an empty part between dots
        /// becomes 0.
        /// </summary>
        public static List<int> ParseSectionString(string strSect)
        {
            List<int> result = new List<int>();

            var lst = ParseDelimitersList(strSect, ".", true, false);
            foreach (var s in lst)
            {
                int nThis = ParseInt(s);
                // This also catches a non-numeric first part, since ParseInt returns 0 for it;
                // zeros after the first value are kept.
                if (result.Count == 0 && nThis == 0)//First value is zero: emptied.
                    return result;
                result.Add(nThis);
            }

            return result;
        }
    }

    public class PelrizoPath
    {
        public const char PathDelimiter1 = '\\';
        public const char PathDelimiter2 = '/';
        public static bool IsPathDelimiter(char c)
        {
            return (c == PathDelimiter1 || c == PathDelimiter2);
        }
        /// <summary>
        /// Joins with exactly one delimiter at the seam. "a\" + "\b" drops one, "a" + "b" inserts a
        /// backslash, and a single delimiter on either side is kept whatever its kind. An empty a
        /// still gets a leading backslash.
        /// </summary>
        public static string ConnectPathString(string a, string b)
        {
            bool b1 = a.Length > 0 ? IsPathDelimiter(a[a.Length - 1]) : false;
            bool b2 = b.Length > 0 ? IsPathDelimiter(b[0]) : false;
            if (b1 && b2)
            {
                return a + b.Substring(1);
            }
            else if (b1 || b2)
            {
                return a + b;
            }
            return a + PathDelimiter1 + b;
        }
        /// <summary>
        /// Returns the text after the last backslash, and falls back to the last '/' only when
        /// there is no backslash at all, so "x/y\z/w" gives "z/w". With no delimiter the whole
        /// string is returned.
        /// </summary>
        public static string TakeOutFileName(string a)
        {
            if (a == null)
            {
                return "";
            }
            int n = a.LastIndexOf(PathDelimiter1);
            if (n < 0)
            {
                n = a.LastIndexOf(PathDelimiter2);
                if (n < 0)
                {
                    return a;
                }
            }
            return a.Substring(n + 1);
        }
        /// <summary>
        /// Takes the text after the last dot anywhere in the string, including a dot in a folder
        /// name. With no dot, LastIndexOf gives -1 and the whole string is returned.
        /// </summary>
        public static string TakeOutSuffix(string a)
        {
            if (a == null)
            {
                return "";
            }
            int n = a.LastIndexOf(".");
            return a.Substring(n + 1);
        }
        /// <summary>
        /// Everything before the last dot, directory part included; with no dot, a comes back
        /// unchanged.
        /// </summary>
        public static string TakeOutBaseName(string a)
        {
            if (a == null)
            {
                return "";
            }
            int n = a.LastIndexOf(".");
            if (n < 0)
            {
                return a;
            }
            return a.Substring(0, n);
        }
        /// <summary>
        /// Chooses the delimiter the same way as TakeOutFileName; with no delimiter the input
        /// itself is returned, not an empty string.
        /// </summary>
        public static string TakeOutPath(string a)
        {
            if (a == null)
            {
                return "";
            }
            int n = a.LastIndexOf(PathDelimiter1);
            if (n < 0)
            {
                n = a.LastIndexOf(PathDelimiter2);
                if (n < 0)
                {
                    return a;
                }
            }
            return a.Substring(0, n);
        }
        static public bool IsFileExist(string a)
        {
            FileInfo fileInfo = new FileInfo(a);
            return fileInfo.Exists;
        }
        static public bool IsFolderExist(string a)
        {
            DirectoryInfo di = new DirectoryInfo(a);
            return di.Exists;
        }
        /// <summary>
        /// True only when this call created the folder, false when it already existed.
        /// </summary>
        static public bool CreateDirectoryIf(string a)
        {
            DirectoryInfo di = new DirectoryInfo(a);
            if (!di.Exists)
            {
                di.Create();
                return true;
            }
            return false;
        }
    }

    public class PelrizoStringArranger
    {
        /// <summary>
        /// Narrows full-width text with StrConv, widens half-width kana runs back, then normalizes
        /// spaces; Narrow alone would also leave kana half-width.
        /// </summary>
        public static string Arrange(string s)
        {
            s = Strings.StrConv(s, VbStrConv.Narrow, 0);
            return TrimSpace(KanaToZenkaku(s));
        }
        /// <summary>
        /// Linear scan of the listed half-width characters.
        /// </summary>
        public static bool IsHankakuKana(char c)
        {
            string hanCode = "｡｢｣､･ｦｧｨｩｪｫｬｭｮｯｰｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜﾝﾞﾟ";
            for (int i = 0; i < hanCode.Length; i++)
            {
                char cc = hanCode[i];
                if (c == cc) return true;
            }
            return false;
        }
        /// <summary>
        /// Each whitespace character becomes ' '. Leading spaces are dropped and runs collapse to
        /// one, but a single trailing space remains: "  a \t b " gives "a b ".
        /// </summary>
        public static string TrimSpace(string s)
        {
            string r = string.Empty;

            foreach (char c in s)
            {
                char a = c;
                if (Char.IsWhiteSpace(a))
                {
                    a = ' ';
                }
                if (a == ' ')
                {
                    if (r.Length > 0 && r[r.Length - 1] != ' ')
                    {
                        r += a;
                    }
                }
                else
                {
                    r += a;
                }
            }

            return r;
        }
        /// <summary>
        /// Gathers consecutive half-width kana in acc and widens each run in one StrConv call
        /// rather than one character at a time; all other characters pass through unchanged.
        /// </summary>
        public static string KanaToZenkaku(string s)
        {
            string result = string.Empty;
            string acc = string.Empty;

            foreach (char c in s)
            {
                if (IsHankakuKana(c))
                {
                    acc += c;
                }
                else
                {
                    if (acc != string.Empty)
                    {
                        result += Strings.StrConv(acc, VbStrConv.Wide, 0);
                        acc = string.Empty;
                    }
                    result += c;
                }
            }

            // Flushes a kana run that reaches the end of the string.
            if (acc != string.Empty)
                result += Strings.StrConv(acc, VbStrConv.Wide, 0);

            return result;
        }
    }
}
