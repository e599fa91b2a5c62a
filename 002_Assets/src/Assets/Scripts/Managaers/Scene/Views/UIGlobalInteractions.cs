using UnityEngine;
using System;

/// <summary>
/// Singleton class that provides general UI-related functionality shared throughout the game.
/// </summary>
public class UIGlobalInteractions : Singleton<UIGlobalInteractions>
{
    /// <summary>
    /// Triggers when the Escape key is pressed.
    /// </summary>
    public event Action OnPressedEscape;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Subscribers take Escape exclusively. Otherwise the exit dialog opens if present, and
            // only then does the app quit.
            if (OnPressedEscape != null)
            {
                OnPressedEscape();
            }
            else if (ExitDialog.GetInstance() != null)
            {
                ExitDialog.GetInstance().OpenDialog();
            }
            else
            {
                Debug.Log("Quit the app");
                Application.Quit();
            }
        }
    }
}
