/// <summary>
/// Converts strings leniently: ToBoolean is true only for "true" in any letter case and needs a
/// non-null value, while ToInt32 returns 0 whenever int.TryParse fails.
/// </summary>
public static class StringExtensions
{

    public static bool ToBoolean(this string value)
    {
        switch (value.ToLower())
        {
            case "true":
                return true;
            default:
                return false;
        }
    }

    public static int ToInt32(this string value)
    {
        int i = 0;
        int.TryParse(value, out i);
        return i;
    }

}
