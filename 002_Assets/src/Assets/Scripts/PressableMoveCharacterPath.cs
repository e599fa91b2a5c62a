/*
 * Walks a character along a path whose points are read from transforms at Start. The walk begins
 * after an optional delay and after any environment transition has finished, and the finished
 * event is raised on arrival. Only a path change flagged as input stops the tracking; a cancel
 * always does. Arrival can also stop every coroutine on the character before finishing.
 */
using System.Collections;
using UnityEngine;

public class PressableMoveCharacterPath : CustomPressableObject
{
	[SerializeField] private CharacterBehaviour m_character = null;
	[SerializeField] private Transform[] m_pathTransforms = null;
	private Vector3[] m_path;

	[SerializeField] private float m_delay = 0;

    [SerializeField] private EnvironmentManager m_environmentManager = null;
    [SerializeField] private PressableObject[] firstWaypointChildren = null;

    public bool cancelCoroutinesOnArrive = false;

    void Start()
	{
		// Positions are captured once, so moving the transforms later does not change the path.
		m_path = new Vector3[m_pathTransforms.Length];
		for (int i = 0; i < m_path.Length; i++)
		{
			m_path[i] = m_pathTransforms[i].position;
		}
	}

	public override void Pressed()
	{
		if (triggerOnPressed)
		{
			StartCoroutine(Move(m_delay));
		}
		base.Pressed();
	}

	public override void Clicked()
	{
		if (triggerOnClicked)
		{
			StartCoroutine(Move(m_delay));
		}
		base.Clicked();
	}

	public override void Released()
	{
		if (triggerOnReleased)
		{
			StartCoroutine(Move(m_delay));
		}
		base.Released();
	}

	private IEnumerator Move(float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(m_delay);
		}

        // With a manager assigned, the walk waits frame by frame until no environment transition
        // is running.
        if (m_environmentManager != null)
        {
            while (m_environmentManager.Transitioning)
            {
                yield return null;
            }
        }


		if (m_character.Moving)
		{
			m_character.Stop();
		}
		m_character.Move(m_path);
		m_character.OnChangedPath += MoveReplaced;
		m_character.OnCanceledMovement += MoveCanceled;
		m_character.OnArrivedAtPosition += ArrivedAtPosition;

	}

	private void MoveReplaced(Transform nav, Vector3 dest, bool input)
	{
		// A path change that input did not cause keeps the handlers attached, so the walk can
		// still finish on arrival.
		if (input)
		{
			m_character.OnChangedPath -= MoveReplaced;
			m_character.OnCanceledMovement -= MoveCanceled;
			m_character.OnArrivedAtPosition -= ArrivedAtPosition;
		}
	}

	private void MoveCanceled(Transform nav, Vector3 dest, bool input)
	{
		m_character.OnChangedPath -= MoveReplaced;
		m_character.OnCanceledMovement -= MoveCanceled;
		m_character.OnArrivedAtPosition -= ArrivedAtPosition;
	}

	private void ArrivedAtPosition(Transform nav, Vector3 dest)
	{
		m_character.OnChangedPath -= MoveReplaced;
		m_character.OnCanceledMovement -= MoveCanceled;
		m_character.OnArrivedAtPosition -= ArrivedAtPosition;
        if (cancelCoroutinesOnArrive)
        {
            // Stops every coroutine on the character before the finished event runs.
            m_character.StopAllCoroutines();
        }
        FinishEvent();
	}
}
