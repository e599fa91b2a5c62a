/*
 * Shows the activity's button panel and passes clicks on to callbacks set by the caller: ShowUI
 * stores the Cancel callback and shows the content, SetButtonNextAction stores the Next one, and
 * ShowButtonCancel and ShowButtonNext toggle each button. Awake registers the instance for
 * GetInstance and wires the buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The buttons shown over an activity: Cancel leaves it, Next moves it on a step.
public class ActivityUI : MonoBehaviour
{
    private static ActivityUI _instance;

    /// <summary>
    /// Returns the instance Awake registered, or, before any Awake has run, an active ActivityUI
    /// that FindObjectOfType finds, and null when there is none.
    /// </summary>
    public static ActivityUI GetInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<ActivityUI>();
        }
        return _instance;
    }

    [SerializeField]
    private GameObject m_content;
    [SerializeField]
    private Button m_buttonCancel;
    [SerializeField]
    private Button m_buttonNext;

    /// <summary>
    /// Each callback stays until it is replaced and is not cleared after it runs, so every click
    /// calls it again; a click with none set does nothing.
    /// </summary>
    private Action m_cancelAction;
    private Action m_nextAction;

    private void Awake()
    {
        _instance = this;

        if (m_buttonCancel != null)
        {
            m_buttonCancel.onClick.AddListener(CancelClicked);
        }
        if (m_buttonNext != null)
        {
            m_buttonNext.onClick.AddListener(NextClicked);
        }
    }

    public void ShowUI(Action onCancel)
    {
        m_cancelAction = onCancel;
        ActivateUI();
    }

    public void ShowButtonCancel(bool show)
    {
        if (m_buttonCancel != null)
        {
            m_buttonCancel.gameObject.SetActive(show);
        }
    }

    public void ShowButtonNext(bool show)
    {
        if (m_buttonNext != null)
        {
            m_buttonNext.gameObject.SetActive(show);
        }
    }

    public void SetButtonNextAction(Action action)
    {
        m_nextAction = action;
    }

    public void ActivateUI()
    {
        if (m_content != null)
        {
            m_content.SetActive(true);
        }
    }

    public void DeactivateUI()
    {
        if (m_content != null)
        {
            m_content.SetActive(false);
        }
    }

    private void CancelClicked()
    {
        if (m_cancelAction != null)
        {
            m_cancelAction();
        }
    }

    private void NextClicked()
    {
        if (m_nextAction != null)
        {
            m_nextAction();
        }
    }
}
