/// <summary>
/// A view showing a model of type T.
/// </summary>
public interface IViewBase<T>
{
}
