/*
 * Forwards a UI button click to the current level section as its ButtonID, and does nothing when
 * there is no level or section.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIButtonForwarder : MonoBehaviour
{
	public string ButtonID = "Unassigned";
	

	public void ButtonClick()
	{
		LevelBase level = Singleton<TheGame>.Instance.level;
        if (level != null && level.currentSection != null)
            level.currentSection.UIButtonClicked(ButtonID);
	}
}
