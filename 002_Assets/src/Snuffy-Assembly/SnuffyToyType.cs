/// <summary>
/// 玩具类型
/// </summary>
public enum SnuffyToyType
{
    /// <summary>
    /// 球
    /// </summary>
    Ball,
    /// <summary>
    /// 骨头
    /// </summary>
    Bone,
    /// <summary>
    /// 棍子
    /// </summary>
    Stick,
    /// <summary>
    /// 零食
    /// </summary>
    Treat,
}
