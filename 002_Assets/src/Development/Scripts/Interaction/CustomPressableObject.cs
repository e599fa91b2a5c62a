/// <summary>
/// Gates the three PressableObject callbacks behind public flags, forwarding Clicked, Pressed or
/// Released to the base only when its flag is set; by default only Pressed passes.
/// </summary>
public class CustomPressableObject : PressableObject
{
    public bool triggerOnClicked = false;
    public bool triggerOnReleased = false;
    public bool triggerOnPressed = true;

    public override void Clicked()
    {
        if (triggerOnClicked)
        {
            base.Clicked();
        }
    }

    public override void Pressed()
    {
        if (triggerOnPressed)
        {
            base.Pressed();
        }
    }

    public override void Released()
    {
        if (triggerOnReleased)
        {
            base.Released();
        }
    }
}
