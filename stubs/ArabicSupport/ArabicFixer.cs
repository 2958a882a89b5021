// Stand-in for the ArabicSupport library: ArabicFixer.Fix, written from its callers. Arabic letters
// take their isolated, initial, medial or final presentation form (lam-alef joined), the text is
// reversed for a left-to-right renderer (runs of digits and Latin keep their order), diacritics
// (tashkeel) are kept or dropped, and Western digits may become Arabic-Indic ones.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        // Base letter -> isolated form; letters that join only to the right have two forms.
        static readonly Dictionary<char, int> isolated = new Dictionary<char, int>();
        static readonly HashSet<char> rightJoiningOnly = new HashSet<char>("\u0622\u0623\u0624\u0625\u0627\u0629\u062F\u0630\u0631\u0632\u0648\u0649");

        static ArabicFixer()
        {
            int form = 0xFE80;
            isolated['\u0621'] = form++;
            foreach (char c in "\u0622\u0623\u0624\u0625\u0626\u0627\u0628\u0629\u062A\u062B\u062C\u062D\u062E\u062F\u0630\u0631\u0632\u0633\u0634\u0635\u0636\u0637\u0638\u0639\u063A\u0641\u0642\u0643\u0644\u0645\u0646\u0647\u0648\u0649\u064A")
            {
                isolated[c] = form;
                form += rightJoiningOnly.Contains(c) ? 2 : 4;
            }
        }

        static bool IsTashkeel(char c) { return c >= '\u064B' && c <= '\u0652'; }
        static bool IsLetter(char c) { return isolated.ContainsKey(c) || c == '\u0640'; }
        static bool JoinsForward(char c) { return c == '\u0640' || (isolated.ContainsKey(c) && c != '\u0621' && !rightJoiningOnly.Contains(c)); }
        static bool IsAlef(char c) { return c == '\u0622' || c == '\u0623' || c == '\u0625' || c == '\u0627'; }

        public static string Fix(string text) { return Fix(text, false, false); }

        public static string Fix(string text, bool showTashkeel, bool useHinduNumbers)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return string.Join("\n", text.Split('\n').Select(line => Reverse(Shape(line, showTashkeel, useHinduNumbers))));
        }

        static string Shape(string line, bool showTashkeel, bool useHinduNumbers)
        {
            List<char> letters = line.Where(c => !IsTashkeel(c)).ToList();
            StringBuilder result = new StringBuilder();
            int letter = -1;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (IsTashkeel(c)) { if (showTashkeel) result.Append(c); continue; }
                letter++;
                if (useHinduNumbers && c >= '0' && c <= '9') { result.Append((char)('\u0660' + (c - '0'))); continue; }
                if (!isolated.ContainsKey(c)) { result.Append(c); continue; }
                bool joinsPrevious = letter > 0 && JoinsForward(letters[letter - 1]) && c != '\u0621';
                char next = letter + 1 < letters.Count ? letters[letter + 1] : '\0';
                if (c == '\u0644' && IsAlef(next))
                {
                    int ligature = next == '\u0622' ? 0xFEF5 : next == '\u0623' ? 0xFEF7 : next == '\u0625' ? 0xFEF9 : 0xFEFB;
                    result.Append((char)(ligature + (joinsPrevious ? 1 : 0)));
                    while (IsTashkeel(line[i + 1])) { if (showTashkeel) result.Append(line[i + 1]); i++; }
                    i++;
                    letter++;
                    continue;
                }
                bool joinsNext = JoinsForward(c) && c != '\u0640' && IsLetter(next) && next != '\u0621';
                int offset = joinsPrevious ? (joinsNext ? 3 : 1) : (joinsNext ? 2 : 0);
                result.Append((char)(isolated[c] + offset));
            }
            return result.ToString();
        }

        /// <summary>Reverses the line, keeping each run of digits and Latin text in its order.</summary>
        static string Reverse(string line)
        {
            List<string> runs = new List<string>();
            StringBuilder run = new StringBuilder();
            bool? ltr = null;
            foreach (char c in line)
            {
                bool isLtr = char.IsLetterOrDigit(c) && (c < '\u0600' || (c >= '\u0660' && c <= '\u0669'));
                if (run.Length > 0 && !IsTashkeel(c) && (isLtr != ltr || !isLtr)) { runs.Add(run.ToString()); run.Clear(); }
                run.Append(c);
                ltr = isLtr;
            }
            if (run.Length > 0) runs.Add(run.ToString());
            runs.Reverse();
            return string.Concat(runs);
        }
    }
}
