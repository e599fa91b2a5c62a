/*
 * Walks a character to one target position on each enabled trigger, either at once or through
 * Invoke after m_delay seconds. The finished event is raised only on arrival. Move stops any
 * current walk, starts the new one, and listens for a path change, a cancellation and arrival. A
 * path change or a cancel drops all three handlers without finishing; arrival drops them and then
 * calls FinishEvent.
 */
using UnityEngine;

public class PressableMoveCharacter : CustomPressableObject 
{
    [SerializeField] private CharacterBehaviour m_character = null;
    [SerializeField] private Transform m_targetPosition = null;
    [SerializeField] private float m_delay = 0;

    public override void Pressed()
    {
        if (triggerOnPressed)
        {
            if (m_delay <= 0)
            {
                Move();
            }
            else
            {
                Invoke("Move", m_delay);
            }
        }
        base.Pressed();
    }

    public override void Clicked()
    {
        if (triggerOnClicked)
        {
            if (m_delay <= 0)
            {
                Move();
            }
            else
            {
                Invoke("Move", m_delay);
            }
        }
        base.Clicked();
    }
    
    public override void Released()
    {
        if (triggerOnReleased)
        {
            if (m_delay <= 0)
            {
                Move();
            }
            else
            {
                Invoke("Move", m_delay);
            }
        }
        base.Released();
    }

    private void Move()
    {
        if (m_character.Moving)
		{
            m_character.Stop();
        }
        // Handlers are attached after Move returns, so any event raised while Move itself runs is
        // not seen.
        m_character.Move(new Vector3[] { m_targetPosition.position });
        m_character.OnChangedPath += MoveReplaced;
        m_character.OnCanceledMovement += MoveReplaced;
        m_character.OnArrivedAtPosition += ArrivedAtPosition;
    }

    /// <summary>
    /// Serves both OnChangedPath and OnCanceledMovement, since they share this signature.
    /// </summary>
    private void MoveReplaced(Transform nav, Vector3 dest, bool input)
    {
        m_character.OnChangedPath -= MoveReplaced;
        m_character.OnCanceledMovement -= MoveReplaced;
        m_character.OnArrivedAtPosition -= ArrivedAtPosition;
    }

    private void ArrivedAtPosition(Transform nav, Vector3 dest)
    {
        m_character.OnChangedPath -= MoveReplaced;
        m_character.OnCanceledMovement -= MoveReplaced;
        m_character.OnArrivedAtPosition -= ArrivedAtPosition;
        FinishEvent();
    }
}
