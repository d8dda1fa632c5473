using System.Text.RegularExpressions;

namespace Dravevio.Robotics.Paint.Io.FileServiceShared
{
    public static class PatternMatcher
    {
        /// <summary>
        /// True when the whole name matches the pattern, ignoring case: '*' stands for any run of
        /// characters, '?' for exactly one.
        /// </summary>
        public static bool StrictMatchPattern(string pattern, string name)
        {
            string expression = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(name, expression, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
