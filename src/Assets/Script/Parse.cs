/*
 * Integer and double parsing use the invariant culture, so "1.5" reads the same on every locale.
 * The bool test trims first, so " TRUE " gives true, while "yes" or "2" gives false.
 */
using System.Globalization;

// 字符串转数值, 不抛异常 (空或错的给 0 / false)
public static class Parse
{
    public static int str2int(string s)
    {
        int i;
        return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
    }

    public static double str2Double(string s)
    {
        double d;
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
    }

    // "True"/"False" (bool.ToString 写的, 不分大小写) 和 "1"/"0"
    public static bool str2Bool(string s)
    {
        if (s == null)
            return false;

        s = s.Trim();
        return s == "1" || string.Compare(s, "True", true) == 0;
    }
}
