using UnityEngine;

//Searches the stick on piece prefabs for the piece with a given name, returns that prefab
public class StickOnPieceMapper : Singleton<StickOnPieceMapper>
{
    public CraftPieceRootMarker[] m_stickOnPiecePrefabs;

    public StickOnPieceMapper()
    {
    }

    /// <summary>
    /// Linear search by GameObject name; the first match wins, so duplicate names shadow later
    /// prefabs. Returns null when nothing matches.
    /// </summary>
    public CraftPieceRootMarker FindPiece(string pieceName)
    {
        foreach (var piece in m_stickOnPiecePrefabs)
        {
            if (piece.name == pieceName)
            {
                return piece;
            }
        }

        // Only logs, so callers must handle the null return.
        Starship.Log("Couldn't find stick on piece prefab " + pieceName);
        return null;
    }
}
