/*
 * Opens and closes a toy chest on click. The lid is animated and each active toy moves between the
 * chest pivot and its recorded scene position. Awake records every toy's position and scale. Start
 * hides the toys below the pivot while the chest is closed and listens for new toy items.
 * canInteract blocks clicks until the open or close coroutine finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToyChest : PressableObject
{
	public Transform lidPivot;
	public Transform toyPivot;
	
	public List<GameObject> toys;
	
	/// <summary>
	/// Per-toy flags, indexed like toys, marking which toys are currently placed outside the chest.
	/// </summary>
	private bool[] m_toysOut;
	private Vector3[] m_toyPositions;
	private Vector3[] m_toyScales;
	
	private bool m_open;
	public bool IsOpen {
		get { return m_open; }
	}

	[SerializeField]
	private AudioSource[] audioSource;
	/// <summary>
	/// Round-robin index into audioSource, so overlapping sounds use different sources.
	/// </summary>
	private int audioSourceIndex;

	[SerializeField]
	private AudioClip openAudio;

	[SerializeField]
	private AudioClip[] toyEmergeAudio;

	[SerializeField]
	private AudioClip toyReceed;

	private bool canInteract = true;
	
	void Awake()
	{
		m_toysOut = new bool[toys.Count];
		m_toyPositions = new Vector3[toys.Count];
		m_toyScales = new Vector3[toys.Count];
		
		for (int i = 0; i < m_toyPositions.Length; i++)
		{
			m_toyPositions[i] = toys[i].transform.position;
			m_toyScales[i] = toys[i].transform.localScale;
		}
	}
	
	IEnumerator Start()
	{		
		// Waiting one frame lets an OpenChest call made earlier keep the toys out, since the hide
		// runs only while the chest is closed.
		yield return null;
		
		if (!m_open)
		{
			for(int i = 0; i < toys.Count; i++)
			{
				toys[i].transform.position = toyPivot.position + new Vector3(0, -10, 0);
			}
		}
		
		Singleton<InventoryManager>.Instance.ItemAdded += ItemAdded;
	}
	
	void OnDestroy()
	{
		Singleton<InventoryManager>.Instance.ItemAdded -= ItemAdded;
	}
	
	void ItemAdded(InventoryItem item)
	{
		if (item.ItemType == ItemType.Toy && m_open)
		{
			StartCoroutine(Refresh(1f));
		}
	}
	
	public override void Clicked()
	{
		if(canInteract)
		{
			canInteract = false;
			base.Clicked();
			
			if (m_open)
			{
				CloseChest();
			}
			else
			{
				OpenChest();
			}
		}
	}

	public void OpenChest(bool animated = true)
	{
		m_open = true;
		
		if (animated)
		{
			Tweens.PlayTweenLocalRotation(lidPivot, new Vector3(130, 0, 0), 1f, Tweens.EasingMode.outQuad);
			StartCoroutine(BringToysOutRoutine());
		}
		else
		{
			// Instant open: the lid snaps to 130 degrees and each active toy jumps to its recorded
			// scale and position; canInteract is not changed here.
			lidPivot.localEulerAngles = new Vector3(130,0,0);
			for(int i = 0; i < toys.Count; i++)
			{
				if (toys[i].activeInHierarchy)
				{
					Transform t = toys[i].transform;
					t.position = toyPivot.position;
					t.localScale = m_toyScales[i];
					t.position = m_toyPositions[i];
					
					m_toysOut[i] = true;
				}
			}
		}
	}
	
	IEnumerator BringToysOutRoutine()
	{		
		WorldInteractionManager.GetInstance().SuspendInput = true;
		
		PlaySound(openAudio);

		CharacterBehaviour.GetInstance().Move(toyPivot.transform.position + new Vector3(0,0,2.5f), true);
		yield return new WaitForSeconds(0.5f);

		for(int i = 0; i < toys.Count; i++)
		{
			if (toys[i].activeInHierarchy)
			{
				var toyTransform = toys[i].transform;
				toyTransform.position = toyPivot.position;
				// Each toy starts at half size at the pivot and rises to 2 up and 0.5 forward in
				// 0.3 s. After a 0.3 s delay it drops to its recorded spot while scaling up over
				// 0.6 s.
				toyTransform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				Tweens.PlayTweenLocalScale(toyTransform, m_toyScales[i], 0.6f, Tweens.EasingMode.inQuad);
				Tweens.PlayTweenPosition(toyTransform, toyPivot.position + new Vector3(0, 2, 0.5f), 0f, 0.3f, Tweens.EasingMode.outQuad, null);
				Tweens.PlayTweenPosition(toyTransform, m_toyPositions[i], 0.3f, 0.3f, Tweens.EasingMode.inQuad);

				m_toysOut[i] = true;
				// toyEmergeAudio is indexed by toy, so it needs an entry for every toy index that
				// is active.
				PlaySound(toyEmergeAudio[i]);
			
				yield return new WaitForSeconds(0.3f);
			}
		}

		WorldInteractionManager.GetInstance().SuspendInput = false;
		canInteract = true;
	}
	
	IEnumerator Refresh(float delay)
	{
		if (m_open)
		{
			yield return new WaitForSeconds(delay);
			for(int i = 0; i < toys.Count; i++)
			{
				// Only toys that became active and are not yet out are moved, with no animation.
				if (toys[i].activeInHierarchy && !m_toysOut[i])
				{
					toys[i].transform.position = m_toyPositions[i];
					m_toysOut[i] = true;
				}
			}
		}
	}
	
	IEnumerator PutToysInChest()
	{				
		WorldInteractionManager.GetInstance().SuspendInput = true;

		yield return new WaitForSeconds(0.3f);

		PlaySound(toyReceed);

		yield return new WaitForSeconds(0.1f);	
		
		// Toys go back in reverse order, 0.1 s apart.
		for(int i = toys.Count-1; i >= 0; i--)
		{
			if (toys[i].activeInHierarchy)
			{
				var toyTransform = toys[i].transform;
				Tweens.PlayTweenLocalScale(toyTransform, m_toyScales[i] * 0.5f, 0.6f, Tweens.EasingMode.inQuad);
				Tweens.PlayTweenPosition(toyTransform, toyPivot.position + new Vector3(0, 2, 0.5f), 0f, 0.3f, Tweens.EasingMode.outQuad, null);
				Tweens.PlayTweenPosition(toyTransform, toyPivot.position, 0.3f, 0.3f, Tweens.EasingMode.inQuad);
			
				m_toysOut[i] = false;
			
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		// Every toy is then set ten units below the pivot, the same hidden spot Start uses.
		for(int i = toys.Count-1; i >= 0; i--)
		{
			toys[i].transform.position = toyPivot.position + new Vector3(0, -10, 0);
		}
	
		WorldInteractionManager.GetInstance().SuspendInput = false;
		
		yield return new WaitForSeconds(0.5f);

		// The lid closes only after input is restored and half a second has passed. The open sound
		// plays as it shuts, and then clicks are allowed again.
		Tweens.PlayTweenLocalRotation(lidPivot, new Vector3(0,0,0), 0.5f, Tweens.EasingMode.outQuad);

		yield return new WaitForSeconds(0.5f);

		PlaySound(openAudio);

		canInteract = true;
	}
	
	public void CloseChest()
	{
		m_open = false;
		StartCoroutine(PutToysInChest());
	}

	void PlaySound(AudioClip audioClip)
	{
		// With two sources, successive sounds go to source 0, 1, 0, and so on.
		AudioManager.GetInstance().PlaySound(audioSource[audioSourceIndex], audioClip, false);

		audioSourceIndex++;
		if(audioSourceIndex >= audioSource.Length)
			audioSourceIndex = 0;
	}
}
