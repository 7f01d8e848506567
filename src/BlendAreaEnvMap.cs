/*
 * Finds every AreaCubeMap in the scene and, for an object position, picks up to two probe volumes
 * that contain it. It then sets a blend factor and per-probe warp offsets, and writes the matching
 * cubemaps and settings to two material arrays. CollectCubemapProbes must run before
 * AssignCubeMaps; until then m_MapInfo is null and nothing is assigned. An index into m_MapInfo is
 * also used to index m_probeCubemaps and m_convolvedProbeCubemaps, so all three must line up.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[AddComponentMenu ("Effects/BlendAreaEnvMap")]
public class BlendAreaEnvMap : MonoBehaviour {
	public bool doConvolution;
	public float BlendPenetration = 0.8f;
	public float warpMul = 0.05f;
	public bool enableBlend = true;
	public float WarpYC = 0.5f;
	public float WarpYX = -0.5f;
	public float lateralWarpMul = 1.0f;
	public float DepthDependant = 1.0f;
	public float DVVFactor;
	public float specularConvolvePower = 10.0f;
	public float specularConvolveBoost = 10.0f;
	
	public Camera probeCamera;

	public Cubemap[]    m_probeCubemaps;
	public Cubemap[]    m_convolvedProbeCubemaps;
	public AreaCubeMapInfo[]    m_MapInfo;

  /// <summary>
  /// NDF is a normalized distance where 1 means the volume's surface, so only values of 1 or less
  /// count as inside. Scale is the size used to rank volumes.
  /// </summary>
  struct EnvCandidate
  {
    public int    CubeIndex;
    public float  NDF;
		public float	Scale;
  }
  
  void Start () {
  }
  
  void Update () {
  }
  public void  CollectCubemapProbes  (){
    List<AreaCubeMapInfo> tempMapInfo=new List<AreaCubeMapInfo>();
		print ("CollectCubemapProbes");
		AreaCubeMap[] foundMaps=FindObjectsOfType(typeof(AreaCubeMap)) as AreaCubeMap[];

		AreaCubeMapInfo info = default(AreaCubeMapInfo);

		foreach(AreaCubeMap foundMap in foundMaps)
		{
    	info.transform = foundMap.transform;
    	info.position.x = foundMap.transform.position.x;
    	info.position.y = foundMap.transform.position.y;
    	info.position.z = foundMap.transform.position.z;
      info.eShape=foundMap.Shape;
    	info.vScale.x = foundMap.transform.localScale.x;
    	info.vScale.y = foundMap.transform.localScale.y;
    	info.vScale.z = foundMap.transform.localScale.z;

			tempMapInfo.Add(info);
		}
    m_MapInfo=tempMapInfo.ToArray();
  }
  
  /// <summary>
  /// Writes the same cubemaps, warps, blend and depth settings to every material in the array.
  /// </summary>
  void SetMaterials (ref Material[] materials,ref EnvCubesettings info)
  {
    foreach (Material myMat in materials)
    {
      myMat.SetTexture("_Cube1",info.env0);
      myMat.SetTexture("_Cube2",info.env1);
      myMat.SetVector("Cube1Warp",info.probe0Warp);
      myMat.SetVector("Cube2Warp",info.probe1Warp);
      myMat.SetFloat("CubeBlend",info.blendVal);
      myMat.SetFloat("DepthDependant",info.DepthDependant);
      myMat.SetFloat("DVVFactor",info.DVVFactor);
      myMat.SetFloat("WarpYC",info.WarpYC);
      myMat.SetFloat("WarpYX",info.WarpYX);
    }
  }
  
  
  public void AssignCubeMaps (ref Material[] materials,ref Material[] materialsconv,Vector3 objPos){
    EnvCubesettings info = default(EnvCubesettings);
    Vector3 blendPos;
    
    int minProbeNr=0;
    int maxProbeNr=0;   
    List<EnvCandidate> candidates = new List<EnvCandidate>();
    
    if(m_MapInfo==null)    return;
    
    for (int i=0;i<m_MapInfo.GetLength(0);i++)
    {
			var map = m_MapInfo[i];
      Vector3 probePos=map.position;
      Vector3 probeToObj=objPos-probePos;
      
      if(map.eShape==AreaEnvShape.Sphere)
      {
        // Sphere volumes use vScale.y as radius and compare squared distances, so radius 4 at
        // distance 2 gives NDF 4/16 = 0.25.
        float rSq=map.vScale.y * map.vScale.y;
        var normProbeToObj=probeToObj.sqrMagnitude / rSq;
        
        EnvCandidate candidate;
        candidate.NDF=normProbeToObj;
        candidate.Scale=map.vScale.y;
        candidate.CubeIndex=i;
        if(candidate.NDF <=1)candidates.Add(candidate);
        
      }
      else
      {
        // In local space a unit box spans -0.5 to 0.5, so doubling the largest absolute coordinate
        // gives 1 on its surface; local (0.3, 0.1, -0.2) gives 0.6.
        var LocalProbeToObj=map.transform.InverseTransformPoint(objPos);
        float maxScale=Mathf.Max(map.vScale.x,Mathf.Max(map.vScale.y,map.vScale.z));
        float NormDist=2.0f * Mathf.Max(Mathf.Abs(LocalProbeToObj.x),Mathf.Max(Mathf.Abs(LocalProbeToObj.y),Mathf.Abs(LocalProbeToObj.z)));

        EnvCandidate candidate;
        candidate.NDF=NormDist;
        candidate.Scale=maxScale;
        candidate.CubeIndex=i;
        if(candidate.NDF <=1)candidates.Add(candidate);
      }
    }
    
 		// Ascending scale puts the smallest containing volume in slot 0 and the next smallest in
 		// slot 1.
 		candidates.Sort((EnvCandidate x, EnvCandidate y) => { return x.Scale.CompareTo(y.Scale); });

    info.blendVal=0;
    // Both indices stay 0 here, so probe 0's cubemaps are still assigned, with no warp.
    if(candidates.Count==0)
    {
      info.probe0Warp=Vector3.zero;
      info.probe1Warp=Vector3.zero;
    }
    else  if(candidates.Count==1)
    {
       minProbeNr=candidates[0].CubeIndex;
       maxProbeNr=candidates[0].CubeIndex;
       
       info.blendVal=0;
      Vector3 probeMinPos=m_MapInfo[minProbeNr].position;
            
      // Both slots show the same cubemap, warped by the object's offset from that probe's centre.
      Vector3 warp=(objPos-probeMinPos)*warpMul*lateralWarpMul;
      info.probe0Warp=warp;
      info.probe1Warp=warp;

    }
    else
    {
       minProbeNr=candidates[0].CubeIndex;
       maxProbeNr=candidates[1].CubeIndex;

       // Only the smallest volume's NDF drives the blend.
       float blend=candidates[0].NDF;
      // Keeps the divisor at 0.1 or more and stores the clamped value back in the public field.
      BlendPenetration=Mathf.Max(0.1f,BlendPenetration);
       // Equals (NDF - 1) / P + 1, so blending starts at NDF 1 - P; with P 0.8, NDF 0.2 gives 0,
       // 0.6 gives 0.5 and 1 gives 1.
       blend=blend/BlendPenetration+ (1.0f- 1.0f/BlendPenetration);
      blend = Mathf.Clamp01 (blend);

       info.blendVal = blend;

      Vector3 probeMinPos=m_MapInfo[minProbeNr].position;
      Vector3 probeMaxPos=m_MapInfo[maxProbeNr].position;
      Vector3 minToMax=probeMaxPos-probeMinPos;
      
      // find world pos of projected point on the min max line (lets call blend pos)
      float fMul=Vector3.Dot(objPos-probeMinPos,minToMax/minToMax.sqrMagnitude);
      blendPos=probeMinPos+minToMax*fMul;
      
      // Each probe is warped by the vector from its centre to the projected point. The part of the
      // offset off the line between the probes is added on top, scaled by lateralWarpMul.
      info.probe0Warp=(blendPos-probeMinPos)*warpMul;
      info.probe1Warp=(blendPos-probeMaxPos)*warpMul;
      
      Vector3 additionalWarp=(objPos-blendPos)*warpMul*lateralWarpMul;
      info.probe0Warp+=additionalWarp;
      info.probe1Warp+=additionalWarp;


    }

		info.blendVal=Mathf.Clamp01(info.blendVal);
    // Warps are kept, but only probe 0 is shown.
    if(enableBlend==false)    info.blendVal=0;
      
    info.DepthDependant=DepthDependant;
    info.DVVFactor=DVVFactor;
    info.WarpYC=WarpYC;
    info.WarpYX=WarpYX;

    info.env0=m_probeCubemaps[minProbeNr];
    info.env1=m_probeCubemaps[maxProbeNr];
    
    SetMaterials (ref materials,ref info);
    // The second material set reuses the same blend and warps with the convolved cubemaps at the
    // same indices.
    info.env0=m_convolvedProbeCubemaps[minProbeNr];
    info.env1=m_convolvedProbeCubemaps[maxProbeNr];
    SetMaterials (ref materialsconv,ref info);
  }
  
}
