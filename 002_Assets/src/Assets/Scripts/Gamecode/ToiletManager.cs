/*
 * Sends the character to a clicked toilet, then plays a fixed timed sequence. The character sits
 * with input suspended, voice lines play, the camera pans away and back, and the character stands
 * up, followed by a flush sound and a hand-washing action. Timings are chained with Invoke, first
 * relative to arrival and then relative to standing up. As with seats, a new move, path change or
 * cancel before arrival unhooks the handlers.
 */
using UnityEngine;

public class ToiletManager : MonoBehaviour
{
    public SeatView[] toilets;
    public WashHands washHandsTap;
    SeatView currentToilet;
    CharacterBehaviour m_character;

    bool sitting = false;
    bool reading = false;
    
    Vector3 m_cameraPosition;
    
    [SerializeField] AudioClip m_flushSFX;
    
    [SerializeField] AudioSource m_flushSource;
    
	void Start() {
		m_character = CharacterBehaviour.GetInstance();
        for (int i = 0; i < toilets.Length;i++){
            int index = i;
            toilets[index].OnClicked += () =>{
                currentToilet = toilets[index];
                m_character.OnArrivedAtPosition += ArrivedAtSit;
                m_character.Move(currentToilet.m_frontPivot.position, false);
                m_character.OnMoveToPosition += CancelSitting; 
                m_character.OnChangedPath += CancelSitting; 
                m_character.OnCanceledMovement += CancelSitting; 
            };
        }
	}

    void ArrivedAtSit(Transform navigator, Vector3 position)
    {
        Singleton<AnalyticsManager>.Instance.BathroomToilet();
        WorldInteractionManager.GetInstance().SuspendInput=true;
        m_character.AllowMovement(false);
        m_character.SitOnCouch(currentToilet);
        sitting = true;
        // Timeline from arrival: voice line at 1 s, camera pans away at 2 s, idle voice at 4 s,
        // camera returns at 7 s, stand up at 9 s.
        Invoke(nameof(CharacterExcuseMeVoiceOver),1);
        Invoke(nameof(MoveCameraOut),2);
        Invoke(nameof(CharacterUsingToiletVoiceOver),4);
        Invoke(nameof(MoveCameraBack),7);
        Invoke(nameof(StandUp),9);
    }

    void MoveCameraOut()
    {
        Transform cam = CameraManager.GetInstance().GetMainCamera().transform;
        // Saved so MoveCameraBack can return to it. CameraBehaviour stays disabled during the pan
        // of 4 units along negative x until StandUp re-enables it.
        m_cameraPosition = cam.position;
        cam.GetComponent<CameraBehaviour>().enabled = false;
        Tweens.PlayTweenPosition(cam,cam.position+new Vector3(-4,0,0),2,Tweens.EasingMode.outQuad);
    }

    void MoveCameraBack()
    {
        Transform cam = CameraManager.GetInstance().GetMainCamera().transform;
        Tweens.PlayTweenPosition(cam,m_cameraPosition,2,Tweens.EasingMode.outQuad);
    }
    
    void CharacterExcuseMeVoiceOver()
    {
    	NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Bathroom.ToiletBegin);
    }
    
    void CharacterUsingToiletVoiceOver()
    {
    	NarratorManager.GetInstance().StartDialog(m_character.AudioClips.VoiceIdles.Pick());
    }

    void CancelSitting(Transform navigator, Vector3 position, bool input)
    {
        m_character.OnArrivedAtPosition -= ArrivedAtSit;
        m_character.OnMoveToPosition -= CancelSitting;
        m_character.OnChangedPath -= CancelSitting;
        m_character.OnCanceledMovement -= CancelSitting;
        sitting = false;
    }

    void StandUp()
    {
        m_character.GetComponent<PressableObject>().OnClicked -= StandUp;
        m_character.StandUpFromSitting();
        sitting = false;
        
        CameraManager.GetInstance().GetMainCamera().GetComponent<CameraBehaviour>().enabled = true;
        
        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Bathroom.ToiletEnd);
        
        // The flush sound plays 1.5 s and hand washing starts 2 s after standing up.
        Invoke(nameof(PlayFlushSfx),1.5f);
        Invoke(nameof(WashHands),2);
    }
    
    void PlayFlushSfx()
    {
    	AudioManager.GetInstance().PlaySound(m_flushSource, m_flushSFX, false);
    }

    void WashHands()
    {
        // Interactions and input are unblocked only around the tap's Clicked call, then both are
        // blocked again, so input stays suspended afterwards.
        m_character.BlockInteractions(false);
        WorldInteractionManager.GetInstance().SuspendInput = false;
        washHandsTap.Clicked();
        m_character.BlockInteractions(true);
        WorldInteractionManager.GetInstance().SuspendInput = true;
    }

    void Update()
    {
    }
}
