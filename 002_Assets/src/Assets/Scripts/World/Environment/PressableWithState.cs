/// <summary>
/// Cycles an integer state from 0 to totalStates-1 on each press, wrapping back to 0 and raising
/// OnChangeState with the new value. Reset returns the state to 0.
/// </summary>
public class PressableWithState : PressableObject
{
    public delegate void ChangeStateHandler(int state);

    public event ChangeStateHandler OnChangeState;

    public int currentState;

    public int totalStates = 2;


    public override void Pressed()
    {
        IncrementState();
        base.Pressed();
    }
           
          
    public override void Reset()
	{
		base.Reset();
		SetState(0);
	}

	public void SetState(int state)
	{
		// Reaches the target by calling Pressed, so every intermediate state raises OnChangeState,
		// e.g. going from 1 to 0 with 3 states passes through 2.
		while(currentState != state)
		{
			Pressed();
		}
	}

    public void IncrementState()
    {
        currentState++;
        if(currentState >= totalStates)
        {
            currentState = 0;
        }
        if(OnChangeState != null)
        {
            OnChangeState(currentState);
        }
    }
    
}
