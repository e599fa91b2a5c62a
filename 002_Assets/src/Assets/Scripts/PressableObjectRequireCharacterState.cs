using UnityEngine;

/// <summary>
/// Forwards a press, click or release only when its trigger flag is set and the character's current
/// integer state equals one of m_validStates; an empty array blocks every call.
/// </summary>
public class PressableObjectRequireCharacterState : CustomPressableObject 
{
	private CharacterBehaviour m_character = null;

	[SerializeField] private int[] m_validStates = null;

	void Start ()
	{
		m_character = CharacterBehaviour.GetInstance();
	}

	public override void Pressed()
	{
		if(triggerOnPressed && IsValidState())
		{
			base.Pressed();	
		}
	}

	public override void Clicked()
	{
		if(triggerOnClicked && IsValidState())
		{
			base.Clicked();	
		}
	}

	public override void Released()
	{	
		if(triggerOnReleased && IsValidState())
		{
			base.Released();
		}
	}

	private bool IsValidState()
	{
		int state = m_character.GetState();
		for (int i = 0; i < m_validStates.Length; i++)
		{
			if(state == m_validStates[i])
			{
				return true;
			}
		}
		return false;
	}
}
