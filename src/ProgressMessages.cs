/*
 * Returns the first non-empty reminder message among incomplete progress items, in the order
 * GameData lists them.
 */
using UnityEngine;

public class ProgressMessages : MonoBehaviour 
{
	public static string GetNextProgressReminderMessage(bool bLockedOnly = false)
	{
		GameData gamedata = GameData.Get();
		if (gamedata == null)
		{
			print(" GameData.Get() returned null");
			return null;
		}

		ProgressItem[] items = gamedata.GetAllProgressItems<ProgressItem>();
		foreach (ProgressItem item in items)
		{
			if (item.progressState != ProgressItem.ProgressState.Completed)
			{
				// Locked items give their locked reminder, and Unlocked items give the unlocked
				// one unless bLockedOnly is set. A null or empty message moves on to the next
				// item.
				string message = (item.progressState == ProgressItem.ProgressState.Locked) ? item.m_lockedReminderMessage : bLockedOnly ? null : item.m_unlockedReminderMessage;
				if (message != null && message.Length > 0)
				{
					return message;
				}
			}
		}

		return null;
	}
}
