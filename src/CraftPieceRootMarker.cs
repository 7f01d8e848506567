/*
 * Holds per-piece settings for a craft piece: whether it can be removed once stuck, particle
 * effects, pickup scale, shader choice and a colourable name, plus its role.
 */
using UnityEngine;

public class CraftPieceRootMarker : MonoBehaviour
{
    public bool cantBeRemovedOnceStuck = false;

    public GameObject m_SpawnParticleEffect;
    public GameObject m_CollectParticleEffect;

    public float scaleAsPickup = 1f;

    public bool m_useShinyDrawingBoardShader = false;

    public string m_colourablePieceName;

    /// <summary>
    /// Excluded from Unity serialization, so it is not stored in scenes or prefabs and starts as
    /// Anchor.
    /// </summary>
    [System.NonSerializedAttribute]
    public Type m_type = Type.Anchor;

    public enum Type
    {
        Anchor,
        StickOnPiece,
        PickUpPiece,
        ReloadedPiece
    }
}
