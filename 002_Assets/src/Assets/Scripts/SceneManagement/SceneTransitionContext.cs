/// <summary>
/// Base for scene setup run on a transition; the default Apply does nothing.
/// </summary>
public abstract class SceneTransitionContext
{
    public virtual void Apply()
    {
        
    }
}
