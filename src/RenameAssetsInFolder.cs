using UnityEngine;

/// <summary>
/// Holds folder, pattern and prefix settings only; the class has no behaviour of its own.
/// </summary>
public class RenameAssetsInFolder : MonoBehaviour
{
    // type this in to make this final project path be renamed
	public string rootFolderPath = string.Empty;
    public string searchPattern = "*.fbx";

    public string removeOldPrefix = string.Empty;
    public string newPrefix = string.Empty;
}
