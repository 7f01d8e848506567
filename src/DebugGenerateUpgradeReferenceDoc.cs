/*
 * Captures reference screenshots of every suit upgrade as a debug section. It slows time, removes
 * gravity and moves the hero off screen. For each upgrade it photographs each required craft piece
 * on its own. It then shows the hero wearing the upgrade and all of its base pieces, shooting once
 * from the current camera and once from each extra camera. Images go to a per-upgrade folder, and
 * the section ends after a final wait.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class DebugGenerateUpgradeReferenceDoc : SectionBase
{
    public CameraBase[] m_cameras;
    public Transform m_heroLocation;
    public Transform m_pieceLocation;
    public Transform m_heroOffscreenLocation;
    public Camera m_cameraToBatter;

    public override void BeginSection()
    {
        base.BeginSection();
        // The coroutine runs by name, so renaming RunSequence breaks it without a compile error.
        StartCoroutine("RunSequence");
    }

    IEnumerator RunSequence()
    {
        // Near-frozen time and zero gravity keep spawned pieces and the hero still while frames
        // are captured.
        Time.timeScale = 0.01f;
        Singleton<TheGame>.Instance.hero.TeleportToTransform(m_heroOffscreenLocation);
        Physics.gravity = Vector3.zero;
        if (m_cameraToBatter != null)
        {
            m_cameraToBatter.clearFlags = CameraClearFlags.SolidColor;
            m_cameraToBatter.backgroundColor = Color.black;
        }

        ProgressItemSuitComponent[] suitUpdates = GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
        var heroObj = Singleton<TheGame>.Instance.hero.gameObject;
        // Both lists are gathered once with inactive objects included, so parts hidden during one
        // upgrade can still be found and re-shown for the next.
        var allPartRoots = heroObj.GetComponentsInChildren<CardboardPartRoot>(true);
        var allPieceAnchors = heroObj.GetComponentsInChildren<StickOnPieceAnchor>(true);
        foreach (ProgressItemSuitComponent upgrade in suitUpdates)
        {
            // Paths are relative, for example "SuitRef/<upgrade name>/<piece name>.png".
            string upgradeFolder = "SuitRef/" + upgrade.name + "/";
            Directory.CreateDirectory(upgradeFolder);
            foreach (var updatePiece in upgrade.m_requiredCraftMaterials)
            {
                //uses the pieces 'main' location to specify position, not the anchor, so they have to be free-standing
                var newSuitComponent = Instantiate(updatePiece.m_rawObjectPrefab.gameObject, m_pieceLocation.position, m_pieceLocation.rotation) as GameObject;
                yield return null; // wait for particle systems to initialise
                yield return null; // wait for particle systems to simulate a few frames
                Application.CaptureScreenshot(upgradeFolder + updatePiece.name + ".png");
                yield return null;
                // DestroyImmediate clears the piece before the next one spawns at the same spot.
                DestroyImmediate(newSuitComponent);
            }

            yield return null;
            Singleton<TheGame>.Instance.hero.TeleportToTransform(m_heroLocation);
            // Everything is hidden first, so only the pieces of this upgrade's chain end up
            // visible.
            foreach (var part in allPartRoots)
            {
                part.gameObject.SetActive(false);
            }
            foreach (var anchor in allPieceAnchors)
            {
                foreach (var mr in anchor.GetComponentsInChildren<MeshRenderer>())
                {
                    mr.enabled = false;
                }
            }
            ProgressItemSuitComponent compIt = upgrade;
            // The walk up m_baseSuitPiece adds each base upgrade's parts and pieces, so the
            // assembled shot shows the whole chain down to the root suit.
            while (compIt != null)
            {
                foreach (var thing in compIt.m_suitPieceNames)
                {
                    ActivatePart(allPartRoots, thing);
                }
                foreach (var piece in compIt.m_requiredCraftMaterials)
                {
                    ActivatePiece(allPieceAnchors, piece.name);
                }
                compIt = compIt.m_baseSuitPiece;
            }

            yield return null;
            yield return null;
            Application.CaptureScreenshot(upgradeFolder + "Assembled_Cam0.png");
            // Index 0 is skipped because the first shot uses whatever camera is already live; each
            // later camera is pushed for two frames, captured and then popped.
            for (int cam = 1; cam < m_cameras.Length; cam++)
            {
                Singleton<CameraManager>.Instance.PushCamera(m_cameras[cam]);
                yield return null;
                yield return null;
                Application.CaptureScreenshot(upgradeFolder + "Assembled_Cam" + cam + ".png");
                Singleton<CameraManager>.Instance.PopCamera();
            }

            // move hero off screen so they dont interfere
            yield return null;
            Singleton<TheGame>.Instance.hero.TeleportToTransform(m_heroOffscreenLocation);
            yield return null;
        }

        // WaitForSeconds runs on scaled time, so at a time scale of 0.01 one second takes about
        // 100 real seconds.
        yield return new WaitForSeconds(1);
        m_isActive = false;
    }

    private void ActivatePart(CardboardPartRoot[] allParts, string name)
    {
        foreach (var part in allParts)
        {
            if (part.PartName == name)
            {
                part.gameObject.SetActive(true);
            }
        }
    }

    private void ActivatePiece(StickOnPieceAnchor[] allAnchors, string name)
    {
        foreach (var anchor in allAnchors)
        {
            // Anchors are found by the naming rule: piece "Visor" matches an anchor named
            // "Visor(Anchor)".
            if (anchor.name == name + "(Anchor)")
            {
                foreach (var mr in anchor.gameObject.GetComponentsInChildren<MeshRenderer>(true))
                {
                    mr.enabled = true;
                }
            }
        }
    }
}
