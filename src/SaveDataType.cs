/// <summary>
/// Marks whether save data holds in any scene or only in one scene.
/// </summary>
public enum SaveDataType
{
	AnyScene,
	SceneSpecific,
}
