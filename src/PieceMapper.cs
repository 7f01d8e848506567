/*
 * Sorts a piece-map texture into colour-keyed pieces once at Start, then scores a mesh by sampling
 * random points over its UV triangles and checking which piece each point lands on. Start turns
 * every texel into a piece index, or -1 for background, and counts texels per piece. ScoreMesh
 * reads those indices through LookupPieceIndex, picks the piece hit most often, and reports how
 * much of the mesh lies on it and how much of that piece the mesh covers. Start must run before
 * ScoreMesh, because the index array and counts are built there.
 */
using System;
using UnityEngine;
using System.Linq;

public class PieceMapper : MonoBehaviour {

	public class PieceInfo {
		public Color32 keyColour; // colour in map
	}

	public class RuntimePieceInfo {
		public int texelCount;
		public Vector4 keyVecColour;
	}

	public class PieceScoreCard {
		public PieceInfo piece;
		public RuntimePieceInfo runtimePiece;
		public float percentPieceCoveringSource;
		public float percentSourceCapturedByPiece;
	}

	public Texture2D pieceMapTexture;
	PieceInfo[] pieces;
	RuntimePieceInfo[] piecesRuntime;
	int backgroundTexelCount = 0;
	int totalTexelCount = 0;
	Color32[] pieceMapPixels;
	int[] pieceMapIndices;
	int pieceMapWidth;
	int pieceMapHeight;

	// Use this for initialization
	void Start()
	{
		pieceMapPixels = pieceMapTexture.GetPixels32();
		pieceMapWidth = pieceMapTexture.width;
		pieceMapHeight = pieceMapTexture.height;

		pieceMapTexture = null; // release this memory - having it late is enough - we've got an duplicate of the pixels now

		pieces = new PieceInfo[2];
		pieces[0] = new PieceInfo();
		pieces[0].keyColour = Color.green;

		pieces[1] = new PieceInfo();
		pieces[1].keyColour = Color.red;

		piecesRuntime = new RuntimePieceInfo[pieces.Length];
		for (int b=0;b<pieces.Length;b++) {
			RuntimePieceInfo rpi = new RuntimePieceInfo();
			rpi.texelCount = 0;
			rpi.keyVecColour = (Color)pieces[b].keyColour;
			piecesRuntime[b] = rpi;
		}

		backgroundTexelCount = 0;

		pieceMapIndices = new int[pieceMapPixels.Length];

		for(int a=0;a<pieceMapPixels.Length;a++) {
			Color32 col = pieceMapPixels[a];
			// Colours are compared as RGBA vectors in 0..1, so alpha counts too.
			Vector4 colVec = (Color)col;

			float bestMatch = 100000.0f;
			int bestMatchIndex = 0;


			// A texel within 0.1 of its nearest key colour belongs to that piece. Example: pure
			// green is 0 from the green key, while yellow (1,1,0,1) is 1.0 from both keys and
			// becomes background.
			float matchTolerance = 0.1f;

			for(int b=0;b<pieces.Length;b++) {
				float pieceMatch = Vector4.Distance(colVec, piecesRuntime[b].keyVecColour);
				// The strict comparison keeps the lower index on a tie.
				if (pieceMatch < bestMatch) {
					bestMatch = pieceMatch;
					bestMatchIndex = b;
				}
			}

			if (bestMatch < matchTolerance) {
				piecesRuntime[bestMatchIndex].texelCount++;
				pieceMapIndices[a] = bestMatchIndex;
			} else {
				backgroundTexelCount++;
				pieceMapIndices[a] = -1;
			}

			totalTexelCount++;

		}

	}

	static float V2C(Vector2 vA, Vector2 vB)
	{
		// Z component of the 2D cross product; its sign gives the winding of the two edges.
		return vA.x * vB.y - vA.y * vB.x;
	}

	static float UVArea(Vector2 a, Vector2 b, Vector2 c) {
		return Mathf.Abs(V2C(b - a, c - a))*0.5f;
	}

	static float FrontFacingUVArea(Vector2 a, Vector2 b, Vector2 c) {
		// Clockwise UV triangles get 0 instead of a negative area, so they add neither samples nor
		// area. Example: (0,0),(1,0),(0,1) gives 0.5, but the order (0,0),(0,1),(1,0) gives 0.
		return Mathf.Max(0.0f,V2C(b - a, c - a)*0.5f);
		
	}

	static void RandomBarycentric(out float a, out float b, out float c) {
		a = UnityEngine.Random.value;
		b = UnityEngine.Random.value;
		// Folding points with a+b>1 back keeps them inside the triangle and uniform over it.
		// Example: 0.7 and 0.6 become 0.3 and 0.4, with c 0.3.
		if (a+b>1.0f) {
			a = 1.0f - a;
			b = 1.0f - b;
		}
		c = 1.0f - a - b;
	}


	int LookupPieceIndex(Vector2 uv) {
		// UVs outside 0..1 clamp to the edge texel instead of wrapping. Example: on a 256x256 map,
		// uv (0.5,0.25) gives x 128, y 64 and index 128 + 64*256 = 16512.
		int x = Mathf.Clamp((int)(uv.x * pieceMapWidth),0,pieceMapWidth-1);
		int y = Mathf.Clamp((int)(uv.y * pieceMapHeight),0,pieceMapHeight-1);

		int index = pieceMapIndices[x+y*pieceMapWidth];

		return index;

	}

	public PieceScoreCard ScoreMesh(Mesh srcMesh) {

		int[] triangles = srcMesh.triangles;
		Vector2[] uvs = srcMesh.uv;
		if (uvs==null || uvs.Length == 0) {
			Starship.LogError("Trying to score mesh cut but mesh has bad uvs");
			// Returns a card with a null piece, the same shape as a no-match result.
			return new PieceScoreCard();
		}

		float meshArea = 0.0f;
		int scoresMade=0;

		int[] matchScores = new int[pieces.Length];

		// look up scores
		float samplesPerUVUnit = pieceMapIndices.Length * 1.0f;

		for(int a=0;a<triangles.Length;a+=3) {
			Vector2 vA = uvs[triangles[a+0]];
			Vector2 vB = uvs[triangles[a+1]];
			Vector2 vC = uvs[triangles[a+2]];
			float area = FrontFacingUVArea(vA,vB,vC);
			// The triangle's expected sample count goes to Poisson.GetPoisson, and its result sets
			// how many points are drawn.
			int poissonEventCount = Poisson.GetPoisson(area*samplesPerUVUnit);

			meshArea += area;

			for(int event_index=0;event_index<poissonEventCount;event_index++) {

				// scoresMade counts the samples actually drawn, so sampling stops once past 20000.
				if (scoresMade > 20000) {
					Starship.Log("Bailing after too many samples - target : " + poissonEventCount);
					break;
				}

				float rndA, rndB, rndC;
				RandomBarycentric(out rndA, out rndB, out rndC);

				Vector2 uvTestPoint = (vA * rndA) + (vB * rndB) + (vC * rndC);
				int pieceIndex = LookupPieceIndex(uvTestPoint);
				if (pieceIndex != -1) {
					// Background hits still count in scoresMade, which lowers the winning
					// percentage.
					matchScores[pieceIndex]++;
				}
				scoresMade++;
			}
		}

		Starship.Log("Piece match did " + scoresMade + " samples");

		int largestScore = 0;
		int winningPieceIndex = -1;
		for (int a=0;a<pieces.Length;a++) {
			// A winner needs at least one hit, so scoresMade is above zero whenever
			// winningPieceIndex is set. Ties keep the lower index.
			if (matchScores[a] > largestScore) {
				largestScore = matchScores[a];
				winningPieceIndex = a;

			}


		}

		PieceScoreCard card = new PieceScoreCard();

		if (winningPieceIndex != -1) {
			card.piece = pieces[winningPieceIndex];
			card.runtimePiece = piecesRuntime[winningPieceIndex];

			// Divides by the samples actually drawn, so the cap does not lower this percent.
			card.percentPieceCoveringSource = 100.0f * matchScores[winningPieceIndex] / scoresMade;

			// what percent of the target piece did we cut?
			// size of original piece * percent coverage = area
			// in uv space, see what part of the full area was cut
			float targetPieceArea = (piecesRuntime[winningPieceIndex].texelCount / (float)totalTexelCount);
			float cutArea = card.percentPieceCoveringSource  * 0.01f * meshArea;

			// Example: 80 of 100 samples on the piece gives 80%; a mesh UV area of 0.1 then gives
			// a cut area of 0.08, and a piece covering 0.2 of the texture gives 40%.
			card.percentSourceCapturedByPiece = 100.0f * cutArea / targetPieceArea;

			// check
			Starship.Log("Matched piece :: " + card.percentPieceCoveringSource + " : " + card.percentSourceCapturedByPiece);

		} else {
			Starship.Log("No piece match");
			card.piece = null;
		}

		return card;

	}

	// Update is called once per frame
	void Update () {
	
	}
 
}
