/*
 * Singleton dialog that hides itself on Awake and, while shown, disables the input handler and
 * closes on an escape press. OpenDialog and CloseDialog toggle visibility, add or remove the
 * escape handler and raise Opened or Closed.
 */
using UnityEngine;

public class ExitDialog : MonoBehaviour
{
    public event System.Action Opened;
    public event System.Action Closed;

    private static ExitDialog _instance;

    public static ExitDialog GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        // The latest instance to wake replaces any earlier one.
        _instance = this;

        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // Removes the escape handler in case the dialog is destroyed while open.
        Singleton<UIGlobalInteractions>.Instance.OnPressedEscape -= CloseDialog;
    }

    public void OpenDialog()
    {
        gameObject.SetActive(true);

        Singleton<UIGlobalInteractions>.Instance.OnPressedEscape += CloseDialog;

        if (Opened != null)
            Opened();
    }

    /// <summary>
    /// Closes the exit dialog.
    /// </summary>
    public void CloseDialog()
    {
        gameObject.SetActive(false);

        Singleton<UIGlobalInteractions>.Instance.OnPressedEscape -= CloseDialog;

        if (Closed != null)
            Closed();
    }

    /// <summary>
    /// OnEnable and OnDisable follow SetActive, so input is off exactly while the dialog is
    /// visible.
    /// </summary>
    void OnEnable()
    {
        if (InputHandler.GetInstance() != null)
            InputHandler.GetInstance().enabled = false;
    }

    void OnDisable()
    {
        if (InputHandler.GetInstance() != null)
            InputHandler.GetInstance().enabled = true;
    }

    /// <summary>
    /// Closes the application when user presses Yes!
    /// </summary>
    public void ExitApp()
    {
        Application.Quit();
        Debug.Log("Exiting Miffy's World");
    }

}
