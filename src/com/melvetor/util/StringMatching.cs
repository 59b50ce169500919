using System;

namespace com.melvetor.util
{
    public class StringMatching
    {
        public static String getMatch(String patternStr, String target)
        {
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(target, patternStr);
            if (m.Success)
            {
                return m.Value;
            }
            else
            {
                return "";
            }
        }
    }
}
