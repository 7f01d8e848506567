using UnityEngine;

/// <summary>
/// Supplies one colour taken from the first named suit parts' colour1, or a debug override.
/// </summary>
public class PlayerWeaponCustomizationHueProvider : MonoBehaviour
{
	public string m_name;
	public Color m_debugColour;
	public bool m_useDebugColourAtRuntime;
	
	/// <summary>
	/// Part names are passed as a set to the suit customizer; colour1 of that lookup is the result.
	/// </summary>
	public string[] m_partNameNames = new string[] { "GauntletLeft", "GauntletLeft_PlasticBottle1" };

	public Color colour
	{
		get
		{
			// Here to support tweaking the colour in the inspector at runtime.
			if (m_useDebugColourAtRuntime)
			{
				return m_debugColour;
			}

			// Until the customizer is enabled, all of the colours will arrive as Color.gray.
			if (Singleton<SuitCustomizer>.Exists())
			{
				return Singleton<SuitCustomizer>.Instance.GetMultiplePartColours(m_partNameNames).colour1;
			}

			// Grey has zero saturation, so recolour code turns it into a neutral tint.
			return Color.gray;
		}
	}
}
