/// <summary>
/// 链接类别常量
/// </summary>
public static class URLConst
{
    /// <summary>
    /// 购买米菲
    /// </summary>
    public const string BuyMiffy = "buymiffy";
    /// <summary>
    /// 游戏记录
    /// </summary>
    public const string GameRecord = "gamerecord";
}
