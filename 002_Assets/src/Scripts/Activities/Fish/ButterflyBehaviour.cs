/*
 * A pressable butterfly that flutters in place until clicked, then flies off while weaving. Update
 * dispatches on a state field. Idle flaps slowly, Flight flaps fast and moves forward, and Stopped
 * does nothing. A click starts two coroutines that swing pitch and yaw offsets during flight. Fly
 * also periodically starts a turn coroutine that sweeps a heading offset across 180 degrees.
 * Reaching maxHeight stops it, and Reset returns it to the spawn point with a new colour.
 */
using UnityEngine;
using System.Collections;

public class ButterflyBehaviour : PressableObject
{ 
  
   	/// <summary>
   	/// Seconds of flight before the next turn starts. It is rerolled between 2 and 5 after each
   	/// turn.
   	/// </summary>
   	private float changeDirection 	 		= 3f;
   	private float changeDirectionTimer 		= 0f;
   	
   	/// <summary>
   	/// Length in seconds of each turn sweep.
   	/// </summary>
   	private float turnRate 					= 1f;
   	private float turnDirection 			= 1f;
   	
   	private Vector3 angles					= Vector3.zero;
   	private float turnAngle;
   
   	/// <summary>
   	/// Pitch and yaw offsets written by the gimbal coroutines and read by Fly every frame.
   	/// </summary>
   	private float xGimbal 					= 0f;
   	private float yGimbal 					= 0f;
   	
   	/// <summary>
   	/// Current wing blend position and its direction, shared between the idle and flight flapping.
   	/// </summary>
   	private float blendWeightValue			= 0f;
	private float blendWeightDir 			= 1f;
   
   	/// <summary>
   	/// Heading offset that ExecuteTurn sweeps between -90 and 90 degrees and that Fly adds to the
   	/// yaw.
   	/// </summary>
   	private float path 						= 0f;

	[SerializeField] private float idleFlapSpeed 			= 0.1f;
	[SerializeField] private float flightFlapSpeed 			= 4.5f;
	[SerializeField] private float flightSpeed				= 2f;
	/// <summary>
	/// Each gimbal half-swing lasts this many seconds, plus or minus a random 0.3.
	/// </summary>
	[SerializeField] private float changeDirFrequency		= 1f;
	[SerializeField] private float maxHeight				= 10f;

    [SerializeField] private SkinnedMeshRenderer m_renderer = null;
    [SerializeField] private Transform spawn                = null;

	[SerializeField] private AudioSource m_interactionAudioSource = null;
	[SerializeField] private AudioClip[] m_interactionAudioClips = null;

    private ButterflyState m_state = ButterflyState.Idle;

	public ButterflyBehaviour() { }

    private void Start()
    {
		// A stopped butterfly respawns when a transition begins to any environment other than the
		// three listed. Under those three it stays stopped.
		EnvironmentManager.GetInstance().BeginTransition += (tx) => {
			if(m_state == ButterflyState.Stopped) {
				switch(tx.Environment.name) {
					case "MiffyHouseExterior":
					case "FruitTreesActivityEnvironment":
					case "GardeningActivityEnvironment":
						break;
					default:
						Reset();
						break;
				}
			}
		};

		Reset();

		m_interactionAudioClips.Shuffle();
    }

    private void Update()
    {
		switch(m_state) {
			case ButterflyState.Idle:
				Idle();
			break;
			case ButterflyState.Flight:
				Fly();
			break;
			case ButterflyState.Stopped:
			default:
				break;
		}
	}
	
	public override void Clicked ()
	{
		// Only an idle butterfly takes off, but clicks in every state still reach the base
		// handler.
		if(m_state == ButterflyState.Idle) {
			m_state = ButterflyState.Flight;
			m_interactionAudioSource.clip = m_interactionAudioClips.Next();
			m_interactionAudioSource.Play();
			StartCoroutine(AnimateXGimbal());
			StartCoroutine(AnimateYGimbal());
		}

		base.Clicked ();
	}
	
    public override void Reset()
    {
        m_state = ButterflyState.Idle;
        changeDirectionTimer = 0f;

        xGimbal = yGimbal = 0f;

        // Range(0, 100) returns 0 to 99, so 51 to 99 give yellow: 49 in 100 chances of yellow and
        // 51 of red.
        Color color = Random.Range(0, 100) > 50 ? BrandColors.Yellow : BrandColors.Red;
		// The renderer needs at least two materials, and both get the same colour.
		m_renderer.materials[0].color = color;
		m_renderer.materials[1].color = color;

		transform.position = spawn.position;
		transform.rotation = spawn.rotation;

        base.Reset();
    }
	
	private void Idle()
    {
		// Speed varies each frame between one and two times idleFlapSpeed. The blend stays between
		// 0 and 0.4, so idle flaps use less of the shape than flight.
		FlapWings(idleFlapSpeed + Random.Range(0f, idleFlapSpeed), 0f, 0.4f);
	}
	
	
	private void Fly()
    {
		changeDirectionTimer += Time.deltaTime;

		// When a turn is due, a positive path starts a sweep from 90 down to -90, otherwise from
		// -90 up to 90.
		if(changeDirectionTimer > changeDirection)
        {
            if (path > 0f) {
                StartCoroutine(ExecuteTurn(-1f));
            } else {
                StartCoroutine(ExecuteTurn(1f));
            }
		}

        FlapWings(flightFlapSpeed);
        angles.x = xGimbal;
        // Turn and yaw gimbal add together: a yGimbal of 30 with a path of -90 gives a yaw of -60.
        angles.y = yGimbal + path;

        transform.eulerAngles = angles;

        // Moves along the local forward axis, so the angles set just above steer the flight.
        transform.Translate(Vector3.forward * Time.deltaTime * flightSpeed);
	
		// Reaching maxHeight ends flight, and the gimbal and turn loops see the state change and
		// finish.
		if(transform.position.y >= maxHeight)
        {
			m_state = ButterflyState.Stopped;
		}
    }
      

	private IEnumerator ExecuteTurn(float dir)
    {
        // Adding frame times to float.MinValue never passes changeDirection, so Fly starts no
        // second turn while this one runs.
        changeDirectionTimer = float.MinValue;

        float turn = 0f;

        // The sweep lasts about turnRate seconds of frames and ends early if flight stops. The
        // timer is reset afterwards in either case.
        while (turn <= turnRate && m_state == ButterflyState.Flight)
        {
            float t = Mathematiks.easeInOutQuad(turn, turnRate);
            
            float d = 0f;

            if (dir < 0f)
            {
                d = 90f - (180f * t);
            }
            else
            {
                d = -90f + (180f * t);
            }

            path = d;

            turn += Time.deltaTime;
            yield return null;
        }

		// The next turn comes 2 to 5 seconds after this one ends.
		changeDirection = Random.Range(2f, 5f);
		changeDirectionTimer = 0f;
    }
	
	/// <summary>
	/// Ping-pongs the blend value between blendMin and blendMax. At each bound it reverses
	/// direction and steps 0.0005 back inside so the next frame moves away. The value is then eased
	/// and scaled by 100 as the blend shape weight. At speed 4.5 and a 0.02 second frame, each step
	/// is 0.09.
	/// </summary>
	private void FlapWings(float speed, float blendMin = 0f, float blendMax = 1f)
	{
		blendWeightValue += blendWeightDir * Time.deltaTime * speed;
		
		if(blendWeightValue > blendMax)
		{
			blendWeightDir *= -1;
			blendWeightValue = blendMax-0.0005f;
		}
		
		if(blendWeightValue < blendMin)
		{
			blendWeightDir *= -1;
			blendWeightValue = blendMin+0.0005f;
		}

		m_renderer.SetBlendShapeWeight(0, Mathematiks.easeInQuad(blendWeightValue, 1f)*100f);
	}
   
   	/// <summary>
   	/// Alternates two eased half-swings of the pitch offset: from 15 down to -55 degrees, then from
   	/// -35 up to 35.
   	/// </summary>
   	private IEnumerator AnimateXGimbal()
    {
        float time = Time.deltaTime;
        
        while (m_state == ButterflyState.Flight)
        {
            float frequency = Random.Range(changeDirFrequency - 0.3f, changeDirFrequency + 0.3f);

            time = 0f;
            while (time < frequency)
            {
                xGimbal = QuadInOut(time, 15f, -70f, frequency);
                time += Time.deltaTime;

                yield return null;
            }

            time = 0f;
            while (time < frequency)
            {
                xGimbal = QuadInOut(time, -35f, 70f, frequency);
                time += Time.deltaTime;

                yield return null;
            }
		}
	}
   
   	/// <summary>
   	/// Alternates two eased half-swings of the yaw offset: from 45 down to -45 degrees, then back
   	/// up to 45.
   	/// </summary>
   	private IEnumerator AnimateYGimbal()
    {
        float time = Time.deltaTime;

        while(m_state == ButterflyState.Flight)
        {
            float frequency = Random.Range(changeDirFrequency - 0.3f, changeDirFrequency + 0.3f);

            time = 0f;

            while(time < frequency)
            {
                yGimbal = QuadInOut(time, 45f, -90f, frequency);
                time += Time.deltaTime;
                yield return null;
            }

            time = 0f;

            while(time < frequency)
            {
                yGimbal = QuadInOut(time, -45f, 90f, frequency);
                time += Time.deltaTime;
                yield return null;
            }
        }
   }
   
   	/// <summary>
   	/// Quadratic ease-in-out from b to b plus c over d seconds. With b 45, c -90 and d 1, a t of
   	/// 0.25 gives 33.75, 0.5 gives 0, and 1 gives -45.
   	/// </summary>
   	public static float QuadInOut(float t, float b, float c, float d)
    {
    	t /= d * 0.5f;
    	if(t < 1) {
			return c * 0.5f * t * t + b;
		}
    	t--;
    	return -c * 0.5f * (t*(t-2) - 1) + b;
    }
}
