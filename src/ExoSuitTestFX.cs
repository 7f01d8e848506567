/*
 * Drives a looping build-up shader effect on an animated suit. Start caches the default clip's
 * animation state and rewrites the effect material's EffectMap once into a per-texel timing map;
 * Update then advances rezT, feeds it and the edge settings to the material, and restarts the
 * sweep whenever the animation loops.
 */
using UnityEngine;

public class ExoSuitTestFX : MonoBehaviour {

	public float dropHeight = 0.4f;
	public float amimSpeed = 1f;
	public float rezSpeed = 1f;
	float rezT = -0.2f;
	float startY;

	Material effectMaterial;

	public GameObject effectObj;

	AnimationState runState;

	public float leadEdgeBias;
	public float leadEdgeCrackleMod;

	// Use this for initialization
	void Start () 
	{
		Animation anim = GetComponent<Animation>();
		runState = anim[anim.clip.name];

		startY = transform.position.y;
		
		GetSkinnedMeshVerts.StartTimer();
		PreprocessEffectTexture();
		GetSkinnedMeshVerts.EndTimer("PreprocessEffectTexture");

	}
	
	// Update is called once per frame
	void Update () 
	{
		rezT+=rezSpeed*Time.deltaTime;
		// Sweep time runs up to 2, then wraps to -0.5; with rezSpeed 1 a full cycle takes 2.5
		// seconds.
		if(rezT>2)rezT=-.5f;
		Vector3 pos = transform.position;

		transform.position=pos;
		effectMaterial.SetFloat("RezAlpha",0.5f);
		effectMaterial.SetFloat("RezAlpha2",1f-rezT);
		effectMaterial.SetFloat("backBias",leadEdgeBias);
		effectMaterial.SetFloat("effectAlpha", leadEdgeCrackleMod);
		
		// When the animation passes its end, one loop is subtracted to keep its phase and the
		// sweep restarts, so both stay in step.
		if(runState.normalizedTime > 1)
		{
			rezT = -0.5f;
			runState.normalizedTime--;
		}

		runState.speed=amimSpeed;
	}

	// Earlier of two times, where zero means unreached and is ignored.
	static float MinReached(float a, float b)
	{
		if(a==0)return b;
		if(b==0)return a;
		return Mathf.Min(a,b);
	}

	void PreprocessEffectTexture()
	{
		effectMaterial = effectObj.GetComponent<SkinnedMeshRenderer>().materials[0];
		
		Texture effectMap = effectMaterial.GetTexture("EffectMap");
		Starship.Log("EffectMap is "+effectMap);
		Texture2D tex = effectMaterial.GetTexture("EffectMap") as Texture2D;
		
		int width = tex.width;
		int height = tex.height;


		Texture2D resultTex = new Texture2D(width, height, TextureFormat.RGBA32, true,true);

		float[,] calcTex = new float[width,height];

		int x,y;
		
		int numColumns = 0;
		for (x = 0; x < width; x++)
		{
			for (y = 0; y < height; y++)
			{
				Color pix = tex.GetPixel(x,y);
				// Red scaled to 0-255 seeds trigger times; a nonzero value gives that texel a
				// start time.
				float time = pix.r*255;
				calcTex[x,y]=time;
				if(time!=0)numColumns++;
			}
		}

		Starship.Log("Cells with forced trigger time = "+numColumns);

		int pass = 0;
		
			do
			{
				pass++;
				Starship.Log("EffectTex pass "+pass);
				numColumns = 0;
				for (x = 0; x < width; x++)
				{
					for (y = 0; y < height; y++)
					{
						Color pix = tex.GetPixel(x,y)*255;
						// Green is the spread speed; a texel with green zero is never updated and
						// acts as a barrier.
						if(pix.g==0)continue;
						
						int left = x==0?x:x-1;
						int right = x==width-1?x:x+1;
						int below = y==0?y:y-1;
						int above = y==height-1?y:y+1;
						
						// Crossing time per cell is width*0.1/green, diagonals 1.41 times that;
						// e.g. width 256 and green 128 give 0.2, so a straight neighbour at 10
						// gives 10.2 and a diagonal one 10.282.
						float tCell = width*0.1f/pix.g;
						float tStraight=tCell;
						float tDiag = tStraight*1.41f;
						float tBetter = 0f;
						
						tBetter = MinReached(tBetter,calcTex[left,below]);
						tBetter = MinReached(tBetter,calcTex[left,above]);
						tBetter = MinReached(tBetter,calcTex[right,below]);
						tBetter = MinReached(tBetter,calcTex[right,above]);
						
						if(tBetter!=0)
							tBetter+=tDiag;
						
						float tBetter2 = 0f;
						
						tBetter2 = MinReached(tBetter2,calcTex[x,below]);
						tBetter2 = MinReached(tBetter2,calcTex[x,above]);
						tBetter2 = MinReached(tBetter2,calcTex[left,y]);
						tBetter2 = MinReached(tBetter2,calcTex[right,y]);
						
						if(tBetter2!=0)
							tBetter2+=tStraight;
						
						float t = MinReached(tBetter,tBetter2);
						
						if(t==0)continue;
						
						// Keeps the lowest arrival time; passes repeat until one changes nothing,
						// like a shortest-path relaxation.
						if(calcTex[x,y]==0 || calcTex[x,y]>t)
						{
							calcTex[x,y]=t;
							numColumns++;
						}
					}
				}
			}while(numColumns!=0);

		float min=-1,max=-1;
		
		for (x = 0; x < width; x++)
		{
			for (y = 0; y < height; y++)
			{
				float val = calcTex[x,y];
				
				if(val==0)continue;
				
				if(min==-1 || val<min)min=val;
				if(max==-1 || val>max)max=val;
			}
		}

		Color out_col = new Color(0,0,0,255);
		for (x = 0; x < width; x++)
		{
			for (y = 0; y < height; y++)
			{
				float val = calcTex[x,y];
				float out_val=1;
				
				if(val!=0)
				{
					val+=UnityEngine.Random.Range(-.01f,.01f);
					// Reached texels, slightly jittered, map into about 0.02 to 0.98 between min
					// and max, e.g. min 5, max 25, value 15 gives 0.5; unreached texels stay 1,
					// and blue is copied from the source.
					out_val=((val-min)/(max-min))*.96f+.02f;
				}
				
				out_col.r=out_col.g=out_col.b=out_col.a=out_val;

				out_col.b=tex.GetPixel(x,y).b;
				resultTex.SetPixel(x,y,out_col);
			}
		}

		resultTex.Apply(true,false);

		effectMaterial.SetTexture("EffectMap",resultTex);
	}
}
