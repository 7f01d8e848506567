/*
 * Lets an object write out its save data and load it back onto a given GameObject.
 */
using UnityEngine;

public interface ISaveData
{
	void SaveSaveData();
	void LoadSaveData(GameObject go);
}
