using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// This singleton moves a single set of cardboard skinning objects between several hero model hierarchies,
/// attaching each cardboard part to the matching node of the chosen hierarchy.
/// 
/// For example, you can have 2-3 different model hierarchies of bodies and heads, and a single set of cardboard parts to skin all of them.
/// </summary>
public class MoveCardPartsBetweenHierarchies : Singleton<MoveCardPartsBetweenHierarchies>
{
	public GameObject[] m_targetRoots;
	public GameObject m_sourceCardboardPartsRoot;

	private Dictionary<GameObject, int> m_objToIndexMap;
	private Dictionary<GameObject, Dictionary<int, GameObject>> m_indexToObjMaps;
	private CardboardPartRoot[] m_allCardboardParts;

	void Awake ()
	{
		BuildMaps ();

		FindCardboardParts ();
	}

	// Call this after BuildMaps
	private void FindCardboardParts ()
	{
		// Includes inactive parts; parts added after Awake are not moved.
		m_allCardboardParts = m_sourceCardboardPartsRoot.GetComponentsInChildren<CardboardPartRoot> (true);
	}

	// We have several model hierarchies, we want to automatically build a mapping from a node index to the matching object of each hierarchy.
	//
	// Care must be taken to make sure the hierarchies are identical - children that are missing from any hierarchy are skipped.
	private void BuildMaps ()
	{
		int startIndex = 10; // an arbitrary number to start numbering the nodes

		int numberOfTargets = m_targetRoots.Length;

		var scanLevel = new ScanLevel () {
			 gameObjects = m_targetRoots.Clone () as GameObject[],
			 currentIndex = 0,
		};

		foreach (var go in scanLevel.gameObjects) {
			Starship.Assert (go.name == scanLevel.gameObjects [0].name, "All hierarchy roots should have same name!");
		}

		m_objToIndexMap = new Dictionary<GameObject, int> ();
		m_indexToObjMaps = new Dictionary<GameObject, Dictionary<int, GameObject>> ();

		var dictionariesArray = new Dictionary<int, GameObject>[ numberOfTargets ];

		for (int targetIndex = 0; targetIndex < numberOfTargets; targetIndex++) {
			dictionariesArray [targetIndex] = new Dictionary<int, GameObject> (); // need a reference for adding node indices.

			m_indexToObjMaps.Add (m_targetRoots [targetIndex], dictionariesArray [targetIndex]);
		}


		// Depth-first walk: each node is numbered only after all its children are done, so
		// numbering is post-order and the same in every hierarchy.
		while (scanLevel != null) {

			var zeroBasedIndexOfCurrentGo = scanLevel.currentIndex;
			var objectChildCount = scanLevel.gameObjects [0].transform.childCount;

			// Children are enumerated from the first hierarchy only; names in the others are
			// matched with Find, so order may differ there but names must be unique per parent.
			if (zeroBasedIndexOfCurrentGo < objectChildCount) {

				// Advance before descending so that returning to this level resumes at the next
				// child.
				scanLevel.currentIndex ++; // advance the current scan level to the next element 

				// Advance 1 level
				var childNameOfCurIndex = scanLevel.gameObjects [0].transform.GetChild (zeroBasedIndexOfCurrentGo).name;

				var next = new ScanLevel () { 
					 gameObjects = new GameObject[ numberOfTargets ],
					 parentLevel = scanLevel
				};

				var levelContouinuesToNextLevel = false;

				for (int targetIndex = 0; targetIndex < numberOfTargets; targetIndex++) {

					Transform child = scanLevel.gameObjects [ targetIndex ].transform.Find (childNameOfCurIndex);
					
					// If any hierarchy lacks this child, the whole subtree is skipped for all
					// hierarchies, keeping every index present in every map.
					if (child == null) {

						// Probably this level has ended for this hierarchy!
						levelContouinuesToNextLevel = true;
					} else {
						next.gameObjects [ targetIndex ] = child.gameObject;
					}
				}

				// The flag is true when a child is missing, so only a complete set is descended
				// into.
				if (!levelContouinuesToNextLevel) {
					scanLevel = next;
				}

			} else {

				for (int targetIndex = 0; targetIndex < numberOfTargets; targetIndex++) {

					GameObject goToStore = scanLevel.gameObjects [targetIndex];

					// Add throws on a duplicate key, so the same GameObject must not appear twice
					// across the target roots.
					m_objToIndexMap.Add (goToStore, startIndex);
					dictionariesArray [targetIndex].Add (startIndex, goToStore); // optimization - referenced instead of looked up since we just created it above.
				}

				// Indexes start at 10, so with roots having two leaf children each, the leaves get
				// 10 and 11 and the roots get 12.
				startIndex++;
				// The roots level has no parent, so leaving it ends the loop.
				scanLevel = scanLevel.parentLevel;
			}
		}
	}

	public static void TeleportCardboardParts (GameObject targetRoot)
	{
		Singleton<MoveCardPartsBetweenHierarchies>.Instance.TeleportCardboardPartsInt (targetRoot);
	}

	private void TeleportCardboardPartsInt (GameObject targetRoot)
	{
		Starship.Assert (m_indexToObjMaps.ContainsKey (targetRoot),
		                "Hierarchy teleport destination root is not one of the known target roots");
		
		var indexToObjDictionary = m_indexToObjMaps [targetRoot];
		
		foreach (CardboardPartRoot cardboardPartRoot in m_allCardboardParts) {
			
			GameObject currentTransformationsContainer = cardboardPartRoot.gameObject;

			Transform thisCardboardTransform = currentTransformationsContainer.transform;
			Transform parentTransform = thisCardboardTransform.parent;
			Starship.Assert (parentTransform != null, "Can't teleport part with no parent");
			Starship.Assert (m_objToIndexMap.ContainsKey (parentTransform.gameObject), "Can't teleport parent without parent node mapping for " + parentTransform.name);
			
			// The part's current parent can belong to any target hierarchy; its shared index finds
			// the matching node in the destination.
			int nodeIndex = m_objToIndexMap [parentTransform.gameObject];
			Starship.Assert (indexToObjDictionary.ContainsKey (nodeIndex), "Internal error - node doesn't have target even though it's in the map!");
			
			var newHierarchyAttachNode = indexToObjDictionary [nodeIndex];
			var newHierachyAttachTransform = newHierarchyAttachNode.transform;

			// remember the local transform, so we can come back to it.
			var cachedCenter = thisCardboardTransform.localPosition;
			var cachedScale = thisCardboardTransform.localScale;
			var cachedRotation = thisCardboardTransform.localRotation;

			// attach the cardboard transformation container to the new paper hierarchy (first bone matching the old one)
			thisCardboardTransform.parent = newHierachyAttachTransform;

			// restore the cardboard transform node
			thisCardboardTransform.localRotation = cachedRotation;
			thisCardboardTransform.localPosition = cachedCenter;
			thisCardboardTransform.localScale = cachedScale;
		}
	}

	class ScanLevel
	{
		public GameObject[] gameObjects;
		public int currentIndex;
		public ScanLevel parentLevel;
	}

}
