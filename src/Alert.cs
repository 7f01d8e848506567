/*
 * Shows one shared modal alert box with localised text and either OK alone or OK and Cancel, and
 * pauses game timing while it is open. Show fills in the box and stores the callback. Hide closes
 * the box, resumes timing and passes the chosen button to that callback.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;

public class Alert : Singleton<Alert>
{
    public enum AlertType
    {
        Ok,
        OkCancel,
    }

    public AlertBox m_AlertBox;

    Action<bool> m_callback;

    /// <summary>
    /// Does nothing when no Alert instance exists, and in that case the callback is never called.
    /// </summary>
    public static void ShowLocalised(string Term, AlertType alertType = AlertType.Ok, Action<bool> callback = null)
    {
        if (Singleton<Alert>.Instance)
        {
            Singleton<Alert>.Instance.Show(Term, alertType, callback);
        }
    }

    /// <summary>
    /// The button captions are localised again on every call. When m_AlertBox is unset, nothing is
    /// shown and timing is not paused.
    /// </summary>
    public void Show(string Term, AlertType alertType = AlertType.Ok, Action<bool> callback = null)
    {
        if (m_AlertBox)
        {
            Text t = m_AlertBox.m_OK.gameObject.GetComponentInChildren<Text>(true);
            t.text = ScriptLocalization.Get("OK");

            t = m_AlertBox.m_Cancel.gameObject.GetComponentInChildren<Text>(true);
            t.text = ScriptLocalization.Get("Cancel");

            m_AlertBox.m_MainText.text = ScriptLocalization.Get(Term);

            if (alertType != AlertType.Ok)
            {
                m_AlertBox.m_Cancel.gameObject.SetActive(true);
            }
            else
            {
                m_AlertBox.m_Cancel.gameObject.SetActive(false);
            }

            m_callback = callback;

            m_AlertBox.gameObject.SetActive(true);
            TimingManager.Pause();
        }
    }

    public void Hide(bool bOK)
    {
        m_AlertBox.gameObject.SetActive(false);
        // Unpauses whether or not a callback was given.
        TimingManager.UnPause();
        if (m_callback != null)
        {
            m_callback(bOK);
        }
    }
}
