using UnityEngine;

#if UNITY_EDITOR
#endif

[ExecuteInEditMode]
public class ProgressUnlocker : MonoBehaviour {

	public static bool		m_unlockEverything { get { return false; } } 
}
