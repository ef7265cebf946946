/*
 * Renders a value as SQL literal text: null or false become NULL, true becomes 1, and anything
 * else is quoted with apostrophes turned into spaces.
 */
namespace Repository._Shared
{
    public static class Shared
    {
        public static string PropIsNull<T>(T prop)
        {
            if (prop == null || prop.ToString() == "False")
                return "NULL";

            if (prop.ToString() == "True")
                return "1";

            return "'" + prop.ToString().Replace("'", " ") + "'";
        }
    }
}
