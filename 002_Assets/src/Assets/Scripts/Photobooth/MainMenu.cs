using UnityEngine;

// The painting room's menu dialog: raises Opened when shown and Closed when closed.
public class MainMenu : MonoBehaviour
{
    public event System.Action Opened;
    public event System.Action Closed;

    void OnEnable()
    {
        if (Opened != null)
            Opened();
    }

    public void CloseDialog()
    {
        gameObject.SetActive(false);

        if (Closed != null)
            Closed();
    }
}
