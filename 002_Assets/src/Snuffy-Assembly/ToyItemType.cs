/// <summary>
/// 玩具箱小物件类型
/// </summary>
public enum ToyItemType
{
    /// <summary>
    /// Values follow declaration order from zero, so reordering members changes their numbers.
    /// </summary>
    Kite,
    Scooter,
    JackInBox,
    Blocks,
}
