/// <summary>
/// App版本模式
/// </summary>
public enum VersionMode
{
    /// <summary>
    /// 调试模式
    /// </summary>
    Debug = 1,
    /// <summary>
    /// 发布模式
    /// </summary>
    Release = 2,
}
