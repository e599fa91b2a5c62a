/*
 * A single modal dialog. Awake registers it as Instance and hides it, and ShowDialog sets the
 * text, stores the callback and shows the dialog. InputHandler is disabled while the dialog is
 * active and enabled again when it is hidden. Trigger takes 0 for No or 1 for Yes, hides the
 * dialog and then passes the result to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class YesNoDialog : MonoBehaviour
{
    public static YesNoDialog Instance { get; private set; }

    public enum DialogResult
    {
        No,
        Yes
    }

    public Text text;

    private Action<DialogResult> callback;

    private void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    public void ShowDialog(string contents, Action<DialogResult> action)
    {
        if (action == null)
        {
            // A null action becomes a no-op, so Trigger can call the callback without checking.
            action = (result) => { };
        }
        this.callback = action;
        if (text != null)
            text.text = contents;
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        if (InputHandler.GetInstance() != null)
            InputHandler.GetInstance().enabled = false;
    }

    private void OnDisable()
    {
        if(InputHandler.GetInstance() != null)
            InputHandler.GetInstance().enabled = true;
    }

    public void Trigger(int index)
    {
        // Any index other than 0 or 1 throws before the dialog is hidden.
        DialogResult result = (DialogResult)index;
        switch (result)
        {
            case DialogResult.Yes:
                break;

            case DialogResult.No:
                break;

            default:
                throw new NotImplementedException("YesNoDialog::Trigger - Unsupported DialogResult encountered");
        }
        // The dialog is hidden before the callback runs, so InputHandler is re-enabled first and
        // the callback can call ShowDialog again.
        gameObject.SetActive(false);
        callback(result);
    }
}
