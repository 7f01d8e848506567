/// <summary>
/// GPU kinds a device can report; Unknown is 0, so an unset value reads as Unknown.
/// </summary>
public enum Quality_DeviceGPU
{
	Unknown,
	PowerVR,
	Mali400,
	Mali628,
}
