using UnityEngine;

/// <summary>
/// Sits on an Animator's object and passes its animation events on to another object.
/// </summary>
public class AnimationCallbackRedirector : MonoBehaviour
{
	public GameObject m_callbackReceiver;

	public void OnAnimationEvent(string ev)
	{
		if (m_callbackReceiver)
		{
			m_callbackReceiver.SendMessage("OnAnimationEvent", ev, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void OnAnimationAudioEvent(string ev)
	{
		if (m_callbackReceiver)
		{
			m_callbackReceiver.SendMessage("OnAnimationAudioEvent", ev, SendMessageOptions.DontRequireReceiver);
		}
	}
}
