/*
 * Drives a painting screen: the player picks one of four template textures, a brush size and a
 * colour, and each press, drag and release builds a PaintingBrushStroke mesh under meshRoot, drawn
 * by a separate mesh camera. SetTextures must run before painting, because it stores the textures
 * and selects the first image, brush and colour, and OnPointerDown reads the selected brush to
 * size each stroke. Only pointer id 0 creates, extends and finishes the current stroke, and
 * dragged segments are filled with evenly spaced quads. The class also handles escape and dialog
 * events and plays music and effects. On exit it saves the canvas area to a preview file before
 * loading the next scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PaintingBehaviour : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    /// <summary>
    /// Static, so stroke object names keep counting up across instances for the life of the app.
    /// </summary>
    private static int LineSegmentCounter = 0;

    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private ExitDialog exitDialog;
    [SerializeField] private float[] brushSizes;
    [SerializeField] private GameObject[] brushTransforms;
    [SerializeField] private Image[] brushTips;
    [SerializeField] private Color[] colors;
    [SerializeField] private Canvas uiCanvas;
    [SerializeField] private RawImage imageCanvas;

    [SerializeField] private RawImage[] templateImages;
    [SerializeField] private GameObject overlayImageMaterial;
    [SerializeField] private GameObject meshRoot;
    private Texture2D[] textures;

    private Texture2D currentTexture;
    private int currentTextureIndex;
    private Color[] currentTextureBuffer;
    private int currentTextureWidth;
    private int currentTextureHeight;
    private Color currentTextureColor = Color.red;
    private int currentBrushIndex = -1;
    private bool drawLine, isImageDirty;
    private int painting = 0;
    /// <summary>
    /// Gap between quads as a fraction of the brush Scale; see OnDrag.
    /// </summary>
    private float lineStep = 0.2f;
    [SerializeField] private Camera mainCamera;
    [SerializeField] private Camera meshCamera;
    private PaintingBrushStroke currentBrushStroke;
    private Vector3 lastBrushPoint;
    /// <summary>
    /// Local z given to the next stroke; each press subtracts 0.25, so every new stroke gets a
    /// smaller z than the one before it, and SetImage resets it to 250.
    /// </summary>
    private float ZDepth = 250f;
    private List<PaintingBrushStroke> brushStrokes = new List<PaintingBrushStroke>();
    [SerializeField] private InformationDialogManager infoBox;
    [SerializeField] private Texture2D licenseTextBlock;
    [SerializeField] private AudioSource musicLoop;
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioClip[] selectBrushAudio;
    [SerializeField] private AudioClip[] selectPaintAudio;
    [SerializeField] private AudioClip eraseAudio;
    [SerializeField] private AudioClip[] selectPaperAudio;
    [SerializeField] private AudioClip savePaintingAudio;
    [SerializeField] private GameObject buttonCancel;

    public const float TransitionTime = 0.2f;
    /// <summary>
    /// Wall-clock time before which SetBrush ignores changes, so brush tweens do not start on top
    /// of each other.
    /// </summary>
    public DateTime brushTransitionTimeOut;

    private void Start()
    {
        // Sets the mesh camera's viewport from the image canvas's RectTransform as the main camera
        // sees it.
        meshCamera.rect = imageCanvas.GetComponent<RectTransform>().GetViewport(mainCamera);

        infoBox.Open += DialogOpened;
        infoBox.Close += DialogClosed;
        mainMenu.Opened += DialogOpened;
        mainMenu.Closed += DialogClosed;
        exitDialog.Opened += DialogOpened;
        exitDialog.Closed += DialogClosed;

        UIGlobalInteractions.Instance.OnPressedEscape += OnPressedEscape;
        AudioProperties.Instance.MusicVolumeChanged += MusicVolumeChanged;

        StartCoroutine(EnableMeshCamera(0.75f));

        PlaySong();
        // show the cancel button after delay to prevent un-intentional exit on swiping to open menu.
        Invoke("EnableCancelButton", 2f);

    }

    /// <summary>
    /// Escape closes the first open dialog in this order, and opens the exit dialog only when none
    /// is open.
    /// </summary>
    private void OnPressedEscape()
    {
        if (exitDialog.isActiveAndEnabled)
        {
            exitDialog.CloseDialog();
        }
        else if (mainMenu.isActiveAndEnabled)
        {
            mainMenu.CloseDialog();
        }
        else if (infoBox.isActiveAndEnabled)
        {
            infoBox.CloseDialog();
        }
        else if (YesNoDialog.Instance.isActiveAndEnabled)
        {
            // YesNoDialog is hidden directly rather than through a close method, so DialogClosed
            // is called by hand.
            YesNoDialog.Instance.gameObject.SetActive(false);
            DialogClosed();
        }
        else
        {
            exitDialog.OpenDialog();
        }
    }

    void EnableCancelButton()
    {
        buttonCancel.SetActive(true);
    }

    public void PlaySFX(AudioClip clip)
    {
        // A muted effects source skips playback; SetTextures uses this to keep its first
        // selections silent.
        if (sfxSource.volume > 0f)
        {
            sfxSource.PlayOneShot(clip);
        }
    }

    void MusicVolumeChanged(float value)
    {
        musicLoop.volume = value;
    }

    public void PlaySong()
    {
        musicLoop.PlayDelayed(TransitionTime);
        // Starts the loop, then ramps its volume from 0 toward the music volume stored in
        // AudioProperties.
        Tweens.TweenValue(0f, AudioProperties.Instance.MusicVolume, TransitionTime, 2f, Tweens.EasingMode.inQuad,
            (value) =>
          {
              musicLoop.volume = value;
          }, null);
    }

    public void StopSong()
    {

        // Fades from the current volume to 0 and stops the loop once the tween completes.
        Tweens.TweenValue(musicLoop.volume, 0f, 0f, 1f, Tweens.EasingMode.outQuad,
            (value) =>
            {
                musicLoop.volume = value;
            },
            () =>
            {
                musicLoop.Stop();
            });
    }

    /// <summary>
    /// Removes every handler added in Start; otherwise the events on the Instance objects would
    /// still hold delegates to this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        infoBox.Open -= DialogOpened;
        infoBox.Close -= DialogClosed;
        mainMenu.Opened -= DialogOpened;
        mainMenu.Closed -= DialogClosed;
        exitDialog.Opened -= DialogOpened;
        exitDialog.Closed -= DialogClosed;

        UIGlobalInteractions.Instance.OnPressedEscape -= OnPressedEscape;
        AudioProperties.Instance.MusicVolumeChanged -= MusicVolumeChanged;
    }

    void DialogOpened()
    {
        Debug.Log("PaintingBehaviour::DialogOpened");
    }

    void DialogClosed()
    {
        Debug.Log("PaintingBehaviour::DialogClosed");
        if (mainMenu.isActiveAndEnabled || infoBox.isActiveAndEnabled || exitDialog.isActiveAndEnabled || YesNoDialog.Instance.isActiveAndEnabled)
            return;
    }

    private IEnumerator ShowInfoBoxCoroutine(string message, float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowInfoBox(message);
    }

    /// <summary>
    /// Shows the message after delay seconds; a call with only a message string picks the immediate
    /// overload below, which pauses audio by default.
    /// </summary>
    private void ShowInfoBox(string message, float delay)
    {
        StartCoroutine(ShowInfoBoxCoroutine(message, delay));
    }

    private void ShowInfoBox(string message, bool pauseAudio = true)
    {
        Debug.Log("PaintingBehaviour::ShowInfoBox");
        infoBox.OpenDialog(message, pauseAudio);
    }

    public void ClearImage()
    {
        // Empties meshRoot and the stroke list; unlike SetImage, this leaves isImageDirty and
        // ZDepth unchanged.
        meshRoot.transform.Clear();
        brushStrokes.Clear();
        PlaySFX(eraseAudio);
    }

    public void SaveImage()
    {
    }

    public void ExitActivity()
    {
        StartCoroutine(ExitCoroutine());
    }

    private IEnumerator ExitCoroutine()
    {
        // Waiting for the end of the frame means the frame has finished rendering before
        // ReadPixels copies the screen.
        yield return new WaitForEndOfFrame();
        StopSong();

        // Corners 0 and 2 are taken as opposite corners to get width and height, and the read
        // origin is moved one pixel inward. Example: corners (100,50) and (500,350) give a 400 by
        // 300 texture read from (101,51).
        Vector3[] coords = imageCanvas.GetComponent<RectTransform>().GetScreenCorners(mainCamera);
        float x = coords[0].x + 1;
        float y = coords[0].y + 1;
        float w = coords[2].x - coords[0].x;
        float h = coords[2].y - coords[0].y;
        Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGBA32, false);
        tex.ReadPixels(new Rect(x, y, w, h), 0, 0);

        // The JPG preview goes to the shared preview path before the screen transition begins.
        byte[] bytes = tex.EncodeToJPG();
        File.WriteAllBytes(CanvasPreviewController.PreviewImageFileName, bytes);

        brushStrokes.Clear();

        // The scene load runs inside the transition's callback.
        ScreenTransitionManager.Instance.Transition(0f, 0.25f,
            () =>
            {
                SceneManager.LoadScene("MiffysDay");
            },
            ScreenTransitionManager.TransitionColors.Blue, "TransitionHouse");
    }

    private IEnumerator TakeScreenshot()
    {
        yield return new WaitForEndOfFrame();
        Vector3[] coords = imageCanvas.GetComponent<RectTransform>().GetScreenCorners(mainCamera);
        float x = coords[0].x + 1;
        float y = coords[0].y + 1;
        float w = coords[2].x - coords[0].x;
        float h = coords[2].y - coords[0].y;
        Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGBA32, false);
        tex.ReadPixels(new Rect(x, y, w, h), 0, 0);

        byte[] bytes = tex.EncodeToJPG();
        File.WriteAllBytes(CanvasPreviewController.PreviewImageFileName, bytes);

        // The license block is stamped at the bottom-right after the preview file was written, so
        // only the gallery image carries it; the block must fit inside tex.
        if (licenseTextBlock != null)
        {
            Color[] pixels = licenseTextBlock.GetPixels();
            tex.SetPixels(tex.width - licenseTextBlock.width, 0, licenseTextBlock.width, licenseTextBlock.height, pixels);
        }

        tex.Apply(false);
        // idx++ passes the current count to the file name and keeps the next value, which is
        // stored only on success. Example: a stored 3 saves MiffyCapture_3 and stores 4.
        int idx = PlayerPrefs.GetInt("CaptureCount", 1);
        Singleton<ScreenshotManager>.Instance.SaveImageAsync(tex, "MiffyCapture_" + idx++, ScreenshotManager.ImageType.Manual, (result) =>
        {
            // The texture is destroyed in the callback, after the save has finished with it.
            UnityEngine.Object.Destroy(tex);
            switch (result.Status)
            {
                case ScreenshotManager.Status.Success:
                    PlayerPrefs.SetInt("CaptureCount", idx);
                    PlaySFX(savePaintingAudio);
                    ShowInfoBox("Picture saved to gallery LOC String.", false);
                    break;
                case ScreenshotManager.Status.PermissionRequired:
                    ShowInfoBox("Miffy Requires Permissions LOC String!");
                    break;
                case ScreenshotManager.Status.TimedOut:
                    ShowInfoBox("Timeout occured LOC String!");
                    break;
                case ScreenshotManager.Status.Error:
                    ShowInfoBox(result.Exception.Message);
                    break;
                // Any status not listed above shares the Unknown branch.
                default:
                case ScreenshotManager.Status.Unknown:
                    ShowInfoBox("An unhandled failure occured.");
                    break;
            }
        });
    }

    /// <summary>
    /// Cycles through the templates, wrapping from the last back to 0; unlike SetImageIndirect it
    /// switches without asking, which drops any strokes.
    /// </summary>
    public void NextImage()
    {
        currentTextureIndex++;
        if(currentTextureIndex >= textures.Length)
        {
            currentTextureIndex = 0;
        }
        SetImage(textures[currentTextureIndex]);
    }

    public void SetImageIndirect(int index)
    {
        // Asks for confirmation only when a stroke was finished since the last image change;
        // answering no keeps the current image and strokes.
        if (isImageDirty)
        {
            YesNoDialog.Instance.ShowDialog("Are you sure?",
            (result) =>
            {
                DialogClosed();
                if (result == YesNoDialog.DialogResult.Yes)
                {
                    SetImageDirect(index);
                }
            });
        }
        else
        {
            SetImageDirect(index);
        }
    }

    public void SetImageDirect(int index)
    {
        currentTextureIndex = index;
        SetImage(textures[index]);
    }

    /// <summary>
    /// A new template resets the stroke depth and the dirty flag and removes all strokes, so it
    /// starts blank.
    /// </summary>
    private void SetImage(Texture2D source)
    {
        ZDepth = 250f;
        isImageDirty = false;
        overlayImageMaterial.GetComponent<MeshRenderer>().material.mainTexture = source;
        meshRoot.transform.Clear();
        brushStrokes.Clear();
        PlaySFX(selectPaperAudio.Next());
    }

    public void SetBrush(int index)
    {
        // Ignored while the last tween's timeout runs or when this brush is already selected. The
        // old brush slides down 50 units and the new one up 50, so only the selected brush stays
        // raised; the timeout is TransitionTime plus 0.15 s, which is 0.35 s.
        if (System.DateTime.Now > brushTransitionTimeOut && currentBrushIndex != index)
        {
            if (currentBrushIndex >= 0)
            {
                Tweens.PlayTweenLocalPosition(brushTransforms[currentBrushIndex].transform, brushTransforms[currentBrushIndex].transform.localPosition - new Vector3(0, 50, 0), TransitionTime, Tweens.EasingMode.outQuad);
            }
            Tweens.PlayTweenLocalPosition(brushTransforms[index].transform, brushTransforms[index].transform.localPosition + new Vector3(0, 50, 0), TransitionTime, Tweens.EasingMode.outQuad);
            currentBrushIndex = index;

            brushTransitionTimeOut = System.DateTime.Now + System.TimeSpan.FromSeconds(TransitionTime + 0.15f);
            PlaySFX(selectBrushAudio[currentBrushIndex]);
        }
    }

    public void SetTextures(Texture2D[] textures)
    {
        // Exactly four textures are required, one for each template image slot filled below.
        if (textures.Length != 4)
        {
            throw new InvalidOperationException("PaintingBehaviour::SetTextures - Only 4 textures are supported in the activity.");
        }

        this.textures = textures;
        currentTextureColor = colors[0];
        // SetImageDirect(0) below overwrites this at once.
        currentTextureIndex = this.textures.Length;
        for (int i = 0; i < textures.Length; i++)
        {
            templateImages[i].texture = textures[i];
        }
        // Muting the source makes the first SetImageDirect, SetBrush and SetColor calls play no
        // sound through PlaySFX.
        sfxSource.volume = 0f;
        SetImageDirect(0);
        // currentBrushIndex starts at -1, so this first call lowers no earlier brush; the
        // timeout's default value lets it pass.
        SetBrush(0);
        SetColor(0);
        sfxSource.volume = 1f;
    }

    IEnumerator EnableMeshCamera(float delay)
    {
        yield return new WaitForSeconds(delay);
        Debug.LogWarningFormat("Mesh Camera is {0} setting to 'True'", meshCamera.enabled);
    }

    void SetTextureData()
    {
        currentTexture.SetPixels(currentTextureBuffer);
        currentTexture.Apply(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("PaintingBehaviour::OnPointerDown - OnPointerClick");
    }

    /// <summary>
    /// Only pointer id 0, which Unity gives the first touch, is accepted, so extra fingers neither
    /// start nor end strokes.
    /// </summary>
    public bool IsValidInput(PointerEventData eventData)
    {
        return eventData.pointerId == 0;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (currentBrushStroke != null && IsValidInput(eventData))
        {
            // The world point becomes an offset from the stroke object's position, the same frame
            // in which Begin starts the stroke at zero.
            Vector3 pos = meshCamera.ScreenToWorldPoint(eventData.position);
            pos -= currentBrushStroke.transform.position;
            // Fills the gap since the last point with quads placed every Scale * lineStep along
            // it. Example: Scale 10 and lineStep 0.2 give a step of 2, so a 7-unit move places
            // quads at 0, 2, 4 and 6, and the next drag starts from the new point. A zero-length
            // move adds nothing, because the loop does not run.
            float magnitude = Mathf.Sqrt(Mathf.Pow(pos.x - lastBrushPoint.x, 2) + Mathf.Pow(pos.y - lastBrushPoint.y, 2));
            Vector3 normal = Vector3.Normalize(new Vector3(pos.x, pos.y, 0) - new Vector3(lastBrushPoint.x, lastBrushPoint.y, 0));
            float i = 0f;
            while (i < magnitude)
            {
                Vector3 next = new Vector3(lastBrushPoint.x + (normal.x * i), lastBrushPoint.y + (normal.y * i), 0);
                currentBrushStroke.AddVertex(next);
                i += currentBrushStroke.Scale * lineStep;
            }
            lastBrushPoint = pos;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log(IsValidInput(eventData));
        // A new stroke starts only when none is active, so a second press before the release is
        // ignored.
        if (currentBrushStroke == null && IsValidInput(eventData))
        {
            Debug.Log("PaintingBehaviour::OnPointerDown - True");
            var gObj = new GameObject("LineSegment: " + LineSegmentCounter++);
            currentBrushStroke = gObj.AddComponent<PaintingBrushStroke>();
            currentBrushStroke.Color = currentTextureColor;
            currentBrushStroke.Scale = brushSizes[currentBrushIndex];
            Vector3 origin = meshCamera.ScreenToWorldPoint(eventData.position);

            gObj.transform.position = origin;
            // worldPositionStays keeps the pressed world position during reparenting; the local z
            // is then replaced so each stroke gets its own depth.
            gObj.transform.SetParent(meshRoot.transform, true);

            Vector3 loc = gObj.transform.localPosition;
            gObj.transform.localPosition = new Vector3(loc.x, loc.y, (ZDepth -= 0.25f));
            // Mesh points are relative to the stroke object, so the stroke starts at local zero.
            lastBrushPoint = Vector3.zero;
            currentBrushStroke.Begin(Vector3.zero);
        }
        else
        {
            Debug.Log("PaintingBehaviour::OnPointerDown - False");
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (currentBrushStroke != null && IsValidInput(eventData))
        {
            // Marks the image as changed, so switching templates through SetImageIndirect asks for
            // confirmation.
            isImageDirty = true;
            currentBrushStroke.End(Vector3.zero);
            brushStrokes.Add(currentBrushStroke);
            currentBrushStroke = null;
        }
    }

    public void SetColor(int color)
    {
        // All brush tips are tinted with the chosen paint; the colour is picked up by the next
        // stroke in OnPointerDown.
        currentTextureColor = colors[color];
        for (int i = 0; i < brushTips.Length; ++i)
        {
            brushTips[i].color = currentTextureColor;
        }
        PlaySFX(selectPaintAudio.Next());
    }
}
