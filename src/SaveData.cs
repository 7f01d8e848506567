/*
 * A key/value save store for a Unity game. Simple values go straight to PlayerPrefs under
 * slot-prefixed keys. Meshes, textures, vectors and arrays are held in a per-instance table and
 * written to .sav files under the persistent data path, or as per-component floats, when Save
 * runs. Save first asks every ISaveData component in the scene to push its state, then writes the
 * dirty table entries, two index strings, a version number, and flushes PlayerPrefs. Load applies
 * the slot prefix, clears the table and asks the same components to read back. Byte arrays take a
 * separate path: they are scrambled, checked by hash, and stored under hashed file names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using Object = UnityEngine.Object;

/// <summary>
/// A single component instance, made on demand by GetInstance, owns the object table. Nearly all
/// access goes through static methods that reach that instance through m_instance.
/// </summary>
public class SaveData : MonoBehaviour {

		/// <summary>
		/// Written to PlayerPrefs by SetSaveDataVersion on every Save; when the key is absent,
		/// GetSaveDataVersion reports 1.
		/// </summary>
		private const int SAVEDATA_VERSION = 2;

		/// <summary>
		/// One entry of the object table: the object to write plus the flags that decide when it is
		/// written and which index string lists it.
		/// </summary>
		public class SavedItem
		{
				public Object Item;
				public bool bDirty; //is the object dirty? if so it will want to be saved on next save..
				/// <summary>
				/// Chooses the index string in Save: true lists the key under "LoadAlways", false
				/// under "LoadOnRequest".
				/// </summary>
				public bool bAlwaysLoad;
				/// <summary>
				/// Its ToString name is written into the index strings and matches the type strings
				/// that LoadItem switches on.
				/// </summary>
				public AssetType assettype;

		
				/// <summary>
				/// Dirty defaults to true, so a freshly set item is written on the next Save.
				/// </summary>
				public SavedItem(Object ItemToSave, bool AlwaysLoad, bool Dirty = true)
				{
						bDirty = Dirty;
						Item = ItemToSave;
						bAlwaysLoad = AlwaysLoad;
						// The type is compared exactly, so a subclass of a listed type is recorded
						// as misc.
						if (ItemToSave!=null)
						{
								Type t = ItemToSave.GetType();
								assettype = GetAssetType(t);

						}
						else {
								assettype = AssetType.misc;

				}
		}


		
				/// <summary>
				/// Maps raw engine and array types to AssetType. GetAssetType does the same for the
				/// wrapper classes that the table actually stores.
				/// </summary>
				public static AssetType GetAssetTypeFromNative(Type t)
				{
						AssetType at = AssetType.misc;
						if (t==typeof(Mesh))
						{
								at = AssetType.mesh; 
						} else 
						if (t==typeof(Texture2D) || t==typeof(Texture))
						{
								at = AssetType.texture;
						} else if (t==typeof(Vector4[]))
						{
								at = AssetType.vect4array;
						}
						else if (t==typeof(Vector3[]))
						{
								at = AssetType.vect3array;
						} else if (t==typeof(Vector2[]))
						{
								at = AssetType.vect2array;
						} else if (t==typeof(Vector4))
						{
								at = AssetType.vect4;
						} else if (t==typeof(Vector3))
						{
								at = AssetType.vect3;
						} else if (t==typeof(Vector2))
						{
								at = AssetType.vect2;
						} else if (t==typeof(byte[]))
						{
								at = AssetType.bytearray;
						} else {
								at = AssetType.misc;
						}
			
						return at;
				}

				/// <summary>
				/// Used by the SavedItem constructor. Matching is by exact type equality, so only
				/// the listed wrappers and Mesh, Texture and Texture2D get a specific kind.
				/// </summary>
				public static AssetType GetAssetType(Type t)
				{
						AssetType at = AssetType.misc;
						if (t==typeof(Mesh))
						{
								at = AssetType.mesh; 
						} else 
						if (t==typeof(Texture2D) || t==typeof(Texture))
						{
								at = AssetType.texture;
						} else if (t==typeof(SavedVect4Array))
						{
								at = AssetType.vect4array;
						}
						else if (t==typeof(SavedVect3Array))
						{
								at = AssetType.vect3array;
						} else if (t==typeof(SavedVect2Array))
						{
								at = AssetType.vect2array;
						} else if (t==typeof(SavedVect4))
						{
								at = AssetType.vect4;
						} else if (t==typeof(SavedVect3))
						{
								at = AssetType.vect3;
						} else if (t==typeof(SavedVect2))
						{
								at = AssetType.vect2;
						} else if (t==typeof(SavedByteArray))
						{
								at = AssetType.bytearray;
						} else {
								at = AssetType.misc;
						}


		
						return at;

				}
		}
		/// <summary>
		/// Keys here already carry the slot prefix from GetKey. Save iterates the table to build
		/// the index strings and to write the files.
		/// </summary>
		private Dictionary<string, SavedItem> m_objects = new Dictionary<string, SavedItem>();

 	
		

		
		/// <summary>
		/// Prepends the current slot prefix. With m_SaveSlot "SLOT2_", the key "score" becomes
		/// "SLOT2_score"; with an empty prefix the key is unchanged.
		/// </summary>
		public static string GetKey(string strKey)
		{
				return m_SaveSlot + strKey;
		}
		

		/// <summary>
		/// Set by LoadSlotInfo. It stays empty for slot 0, so keys are then used exactly as given.
		/// </summary>
		public static string m_SaveSlot = String.Empty;
		/// <summary>
		/// While true, Save and SaveByteArrayExplicitKey return without writing anything. Load
		/// resets it to false.
		/// </summary>
		public static bool m_SwitchingSlots = false;
	
		public static void SetFloat(string Key, float Value)
		{
				string strKey = GetKey(Key);
				PlayerPrefs.SetFloat (strKey,Value);
	
		}
	
		public static  void SetInt(string Key, int Value)
		{
				string strKey = GetKey(Key);
				PlayerPrefs.SetInt (strKey, Value);
		
		}
	
		/// <summary>
		/// Skips the slot prefix. Used for values shared by all slots, such as the slot number
		/// itself.
		/// </summary>
		public static  void SetIntExplicitKey(string Key, int Value)
		{
				PlayerPrefs.SetInt (Key, Value);
	
		}
	


		public static  void SetBool(string Key, bool Value)
		{
				string strKey = GetKey(Key);
				// PlayerPrefs has no bool type, so the value is stored as 1 or 0; GetBool treats
				// any non-zero value as true.
				int val = Value?1:0;
				PlayerPrefs.SetInt (strKey, val);
		}
		
		/// <summary>
		/// PlayerPrefs has no 64-bit integer, so the value is stored as decimal text and GetLong
		/// parses it back.
		/// </summary>
		public static  void SetLong(string Key, long Value)
		{
				string strKey = GetKey(Key);
				PlayerPrefs.SetString (strKey, Value.ToString());
		}
		
		/// <summary>
		/// The "R" round-trip format keeps enough digits for GetDouble to parse back the same
		/// double.
		/// </summary>
		public static  void SetDouble(string Key, double Value)
		{
				string strKey = GetKey(Key);
				PlayerPrefs.SetString (strKey, Value.ToString("R"));
				
		}
		
		/// <summary>
		/// The bit pattern is kept through the int cast: 4000000000 is stored as -294967296, and
		/// GetUint casts it back to 4000000000.
		/// </summary>
		public static  void SetUint(string Key, uint Value)
		{
				string strKey = GetKey(Key);
				PlayerPrefs.SetInt (strKey, (int)Value);
		}
		
		/// <summary>
		/// Packs the colour into one int with ColorToUint, so a single PlayerPrefs entry holds all
		/// four channels.
		/// </summary>
		public static  void SetColor(string Key, Color Value)
		{
				string strKey = GetKey(Key);
				uint ColVal = ColorToUint(Value);
				PlayerPrefs.SetInt (strKey, (int)ColVal);
		}
		
		public static  void SetString(string Key, string Value)
		{
				string strKey = GetKey(Key);
				PlayerPrefs.SetString (strKey, Value);
		}
	
		

		
		
		public static int GetIntExplicitKey(string Key, int Default = 0)
		{
				return PlayerPrefs.GetInt(Key,Default);
		}

		public static int GetInt(string Key, int Default = 0)
		{
				return GetIntExplicitKey(GetKey(Key),Default);
		}
		
		public static bool GetBool(string Key, bool Default = false)
		{
				string strKey = GetKey(Key);
				// The default is converted to 1/0 before the lookup, so a missing key returns
				// Default unchanged.
				int iVal = PlayerPrefs.GetInt(strKey, Default?1:0);
				return iVal!=0;
		}
		
		/// <summary>
		/// The default is an int and goes through the same uint cast as stored values, so a
		/// negative default wraps to a large uint.
		/// </summary>
		public static uint GetUint(string Key, int Default = 0)
		{
				string strKey = GetKey(Key);
				return (uint) PlayerPrefs.GetInt(strKey, Default);
		}

		public static float GetFloat(string Key, float Default = 0f)
		{
				string strKey = GetKey(Key);
				return PlayerPrefs.GetFloat(strKey, Default);
		}
		
		/// <summary>
		/// An absent key gives an empty string, which returns Default. Stored text is parsed with
		/// double.Parse.
		/// </summary>
		public static double GetDouble(string Key, double Default = 0)
		{
				string strKey = GetKey(Key);
				string strVal = PlayerPrefs.GetString(strKey);
				return string.IsNullOrEmpty(strVal)?Default: double.Parse(strVal);
		}
		
		public static  long GetLong(string Key,long Default)
		{
				string strKey = GetKey(Key);
				string strVal = PlayerPrefs.GetString(strKey);
				return string.IsNullOrEmpty(strVal)?Default: long.Parse(strVal);
		}
		
		public static string GetString(string Key, string Default = "")
		{
				string strKey = GetKey(Key);
				return PlayerPrefs.GetString(strKey, Default);
		}


		/// <summary>
		/// Takes no default. A missing key reads as 0, which unpacks to a colour with every channel
		/// at 0.
		/// </summary>
		public static Color GetColor(string Key)
		{
				string strKey = GetKey(Key);
				uint iCol = (uint) PlayerPrefs.GetInt(strKey);
				return UintToColor(iCol);
		}
		
		




		/// <summary>
		/// Packs the channels as ARGB, one byte each; channels are expected in 0..1. For example,
		/// (r 1, g 0.5, b 0, a 1) gives bytes 255, 255, 127, 0, because 0.5*255 truncates to 127.
		/// </summary>
		private static uint ColorToUint(Color col)
		{
				uint res = (uint)((int)(col.a * 255.0f) << 24 |
				                 (int)(col.r*255.0f)<<16|
				                 (int)(col.g*255.0f)<< 8|
				                 (int)(col.b*255.0f));
				
				return res;
		}
	
		/// <summary>
		/// Reverses ColorToUint by masking out each byte and dividing by 255. A stored 127 comes
		/// back as about 0.498, so values do not round-trip exactly.
		/// </summary>
		private static Color UintToColor(uint col)
		{
				Color res = new Color((float)((col&0x00ff0000)>>16)/255.0f,
				                      (float)((col&0x0000ff00)>>8)/255.0f,
				                      (float)(col&0x000000ff)/255.0f,
				                      (((long)(col & 0xff000000))>>24)/255.0f); 
				
				return res;
		}
		
		//
		//These don't actually save the data until Save() is called.
		//
		private static  void SetObject(string Key, Object ob,bool AlwaysLoad = true)
	
		{
				// The key is prefixed here, so callers pass the plain key.
				string strKey = GetKey(Key); 
				SavedItem si = new SavedItem(ob, AlwaysLoad,true); 

				// GetInstance is called first so that m_instance is non-null on the following
				// lines. Setting an existing key replaces the whole SavedItem and marks it dirty
				// again.
				if (GetInstance().m_objects.ContainsKey(strKey))
				{
						m_instance.m_objects[strKey] = si;
				}
				else
				{
						m_instance.m_objects.Add(strKey,si);

						
				}
		}
		
		public static  void SetMesh(string Key, Mesh mesh, bool AlwaysLoad = true)
		{
				SetObject(Key,mesh,AlwaysLoad);
		}
		
		public static  void SetTexture(string Key, Texture texture, bool AlwaysLoad = true)
		{
				SetObject(Key,texture, AlwaysLoad);
		}
		
		public static  void SetTexture2D(string Key, Texture2D texture,bool AlwaysLoad = true)
		{
				SetObject(Key,texture,AlwaysLoad);
		}
		
		/// <summary>
		/// The array is wrapped so it can live in the table of Unity Objects. SaveObjects later
		/// writes it unscrambled through SerialiseByteArray, unlike SaveByteArray.
		/// </summary>
		public static  void SetByteArray(string Key,byte[] array,bool AlwaysLoad = true)
		{
				SavedByteArray so = new SavedByteArray();
				so.array = array;
				SetObject(Key,so,AlwaysLoad);
		}
	
		public static  void SetVector4Array(string Key, Vector4[] array,bool AlwaysLoad = true)
		{
				SavedVect4Array so = new SavedVect4Array();
				so.array = array;
				SetObject(Key,so,AlwaysLoad);
		}
	
		public static  void SetVector3Array(string Key, Vector3[] array,bool AlwaysLoad = true)
		{
				SavedVect3Array so = new SavedVect3Array();
				so.array = array;
				SetObject(Key,so,AlwaysLoad);
		}
	
		public static  void SetVector2Array(string Key, Vector2[] array,bool AlwaysLoad = true)
		{
				SavedVect2Array so = new SavedVect2Array();
				so.array = array;
				SetObject(Key,so,AlwaysLoad);
		}
		
		
		
		public static  void SetVector4(string Key, Vector4 vect)
		{
				
				SavedVect4 so = new SavedVect4();
				so.v4 = vect;
				SetObject(Key,so,true);
		}
	
		/// <summary>
		/// Stored as a SavedVect4 in x, y, z, w order. GetQuaternion reads it back in the same
		/// order.
		/// </summary>
		public static  void SetQuaternion(string Key, Quaternion quat)
		{
	
	
				SavedVect4 so = new SavedVect4();
				so.v4  = new Vector4(quat.x,quat.y,quat.z,quat.w);
				SetObject(Key,so,true);
		}	
	
		public static void SetVector3(string Key, Vector3 vect)
		{
				SavedVect3 so = new SavedVect3();
				so.v3 = vect;
				SetObject(Key,so,true);
		}
		
		
	
		public static  void SetVector2(string Key, Vector2 vect)
		{
	
			SavedVect2 so = new SavedVect2();
	
				so.v2 = vect;
				SetObject(Key,so,true);
	
		}

		/// <summary>
		/// Looks only in the in-memory table and never creates the instance, so it returns null
		/// both before any instance exists and for keys that are absent.
		/// </summary>
		private static Object GetObject(string Key)
		{
				string strKey = GetKey(Key);
				if (m_instance!=null)
				{
						if (m_instance.m_objects.ContainsKey(strKey))
						{
								SavedItem sobj  = m_instance.m_objects[strKey];
								return sobj.Item; 
						}
				}


				return null;
		}
	
		public static  Mesh GetMesh(string Key)
		{

				Object ob = GetObject(Key);

				if (ob!=null)
				{
						return ob as Mesh; 
				}
				return null;
		}
	
		public static  Texture GetTexture(string Key)
		{
				Object ob = GetObject(Key);
				
				if (ob!=null)
				{
						return ob as Texture; 
				}
				return null;
		}
	
		public static  Texture2D GetTexture2D(string Key)
		{

				Object ob = GetObject(Key);
				
				if (ob!=null)
				{
						return ob as Texture2D; 
				}
				return null; 
		}


		public static  Vector4[] GetVector4Array(string Key)
		{
				Object ob = GetObject(Key);
				
				// Compares the reference directly, bypassing UnityEngine.Object's overloaded
				// equality, because the wrappers are made with new rather than by the engine. The
				// key must hold a SavedVect4Array, otherwise the as-cast gives null and reading
				// .array throws.
				if (!object.ReferenceEquals(ob,null))
				{
						return (ob as SavedVect4Array).array;
				}
				return null; 
		}
		
		public static  byte[] GetByteArray(string Key)
		{
				Object ob = GetObject(Key);
				
				if (!object.ReferenceEquals(ob,null))
				{
						return (ob as SavedByteArray).array;
				}
				return null; 
		}
	
	
		public static  Vector3[] GetVector3Array(string Key)
		{
				Object ob = GetObject(Key);
				
				if (!object.ReferenceEquals(ob,null))
				{
						return (ob as SavedVect3Array).array;
				}
				return null; 
				
				
		}
	
		public static  Vector2[] GetVector2Array(string Key)
		{
				Object ob = GetObject(Key);
				
				if (!object.ReferenceEquals(ob,null))
				{
						return (ob as SavedVect2Array).array;
				}
				return null; 
		}
		
		/// <summary>
		/// Looks first in the object table, then falls back to the per-component floats that
		/// SaveFile writes. Returns Vector4.zero when neither exists.
		/// </summary>
		public static  Vector4 GetVector4(string Key)
		{

				Object ob = GetObject(Key);
				
				if (!object.ReferenceEquals(ob,null))
				{
						return (ob as SavedVect4).v4;
				}
				
				
				string strKey = GetKey(Key);
				{
						// The "_w" key is checked, since only the four-component form writes it.
						if (PlayerPrefs.HasKey(strKey +"_w" ))
						{
				
								Vector4 res = new Vector4(PlayerPrefs.GetFloat(strKey+"_x"),
				                                          PlayerPrefs.GetFloat(strKey+"_y"),
				                                          PlayerPrefs.GetFloat(strKey+"_z"),
				                                          PlayerPrefs.GetFloat(strKey+"_w"));
								SavedVect4 so = new SavedVect4();
								so.v4 = res;
								SetObject(Key,so,true); //now convert it to the new format
								return res;
			
			
						}
				}
				return Vector4.zero;
		}
	
		/// <summary>
		/// Same lookup order as GetVector4. Returns the identity rotation, not zero, when no value
		/// is found.
		/// </summary>
		public static  Quaternion GetQuaternion(string Key)
		{
				Object ob = GetObject(Key);
				
				if (!object.ReferenceEquals(ob,null))
				{
						SavedVect4 v = ob as SavedVect4;
						return new Quaternion(v.v4.x,v.v4.y,v.v4.z,v.v4.w);
				}
				else
					{
						string strKey = GetKey(Key);
						{
								if (PlayerPrefs.HasKey(strKey +"_w" ))
								{
					

										Quaternion res = new Quaternion(PlayerPrefs.GetFloat(strKey+"_x"),
						                                          PlayerPrefs.GetFloat(strKey+"_y"),
						                                          PlayerPrefs.GetFloat(strKey+"_z"),
						                                          PlayerPrefs.GetFloat(strKey+"_w"));
											SavedVect4 so = new SavedVect4();
											so.v4 = new Vector4(res.x,res.y,res.z,res.w);
											SetObject(Key,so,true); //now convert it to the new format
											return res;
				
								}
				
						}
				}
				return Quaternion.identity;
		}
	
		public static  Vector3 GetVector3(string Key)
		{

				Object ob = GetObject(Key);
				
				if (!object.ReferenceEquals(ob,null))
				{
						return (ob as SavedVect3).v3;
				}
				else
				{
				
				
						string strKey = GetKey(Key);
						{
								// The "_z" key marks a stored three-component value. Note that a
								// stored Vector4 also has "_z", so it would be read here as its
								// first three components.
								if (PlayerPrefs.HasKey(strKey+"_z" ))
								{
					
										Vector3 res = new Vector3(PlayerPrefs.GetFloat(strKey+"_x"),
						                                          PlayerPrefs.GetFloat(strKey+"_y"),
						                                          PlayerPrefs.GetFloat(strKey+"_z"));
					
										SavedVect3 so = new SavedVect3();
										so.v3 = res;
										SetObject(Key,so,true); //now convert it to the new format
										return res;
					
			
				
								}
						}
				}
				return Vector3.zero;
		}
	
		public static  Vector2 GetVector2(string Key)
		{
	

				Object ob = GetObject(Key);
				
				if (!object.ReferenceEquals(ob,null))
				{
						return (ob as SavedVect2).v2;
				}
				else
				{
				
				
						string strKey = GetKey(Key);
						{
								// The "_y" key is written by every vector form, so any stored
								// vector satisfies this check.
								if (PlayerPrefs.HasKey(strKey+"_y" ))
								{
					
										Vector2 res = new Vector2(PlayerPrefs.GetFloat(strKey+"_x"),
						                                          PlayerPrefs.GetFloat(strKey+"_y"));
					
					
										SavedVect2 so = new SavedVect2();
										so.v2 = res;
					
										SetObject(Key,so,true); //now convert it to the new format
					

										return res;
				

				
								}
						}
				}
				return Vector2.zero;
		}
		
		
		/// <summary>
		/// A key counts as present if it is a plain PlayerPrefs entry, if it has a "_y" component
		/// (covering vectors that SaveFile saved), or if it is in the object table.
		/// </summary>
		public static  bool HasKey(string Key)
		{
				string strKey = GetKey(Key);
				
				if (PlayerPrefs.HasKey (strKey) || PlayerPrefs.HasKey (strKey + "_y")) {
						
						return true;
						
				} else if (m_instance != null && m_instance.m_objects.ContainsKey (strKey)) {
				
						return true; 
				}
				
				return false;
		}
		
		
		
		
	
	
		public static  string GetOutputFolder()
		{
		
				return Application.persistentDataPath;
		}
	
	
		/// <summary>
		/// The writers below emit raw 4-byte floats with no count or header. The readers therefore
		/// work out element counts from the file length alone.
		/// </summary>
		private static void WriteV2Array(Vector2[] v2,BinaryWriter binwrite)
		{
				foreach (Vector2 v in  v2 ) {
			
						binwrite.Write(v.x);
						binwrite.Write(v.y);
			
				}
		
		}
	
		private static void WriteV3Array(Vector3[] v3,BinaryWriter binwrite)
		{
		
				foreach (Vector3 v in  v3 ) {
			
						binwrite.Write(v.x);
						binwrite.Write(v.y);
						binwrite.Write(v.z);
			
			
				}
		}
	
		private static void WriteV4Array(Vector4[] v4,BinaryWriter binwrite)
		{
				foreach( Vector4 v in  v4 ) {
						binwrite.Write(v.x);
						binwrite.Write(v.y);
						binwrite.Write(v.z);
						binwrite.Write(v.w);
			
						
				}
	
				
		}
	
		private static void WriteColorArray(Color[] cols,BinaryWriter binwrite)
		{
				foreach( Color v in  cols ) {
						binwrite.Write(v.r);
						binwrite.Write(v.g);
						binwrite.Write(v.b);
						binwrite.Write(v.a);
				}
		}
	
	
	
		/// <summary>
		/// The layout is: flag, vertex count, index count, submesh count, each submesh's index
		/// count and indices, then vertices, then each optional stream in flag-bit order.
		/// LoadMeshFromFile reads it in the same order, so the two must change together.
		/// </summary>
		private static void SerialiseMesh(Object obj, string strFilename)
		{
		
				Mesh mesh = (Mesh) obj;
		
		
				// FileMode.Create truncates any existing file, so a shorter mesh never leaves old
				// bytes at the end.
				using (Stream stream = File.Open(strFilename,FileMode.Create)) {
			
						// Bit 1 is always set. Higher bits mark optional streams: a mesh with
						// normals and uv but nothing else gives 1|2|16 = 19.
						int flag = 1;
			
						if (mesh.normals.Length > 0)
								flag |= 2;
						if (mesh.tangents.Length > 0)
								flag |= 4;
						if (mesh.colors.Length > 0)
								flag |= 8;
						if (mesh.uv.Length > 0)
								flag |= 16;
						if (mesh.uv1.Length > 0)
								flag |= 32;
						if (mesh.uv2.Length > 0)
								flag |= 64;
						
						BinaryWriter binwrite = new BinaryWriter(stream);
						binwrite.Write(flag);
						binwrite.Write(mesh.vertices.Length);
						binwrite.Write(mesh.triangles.Length);
						binwrite.Write(mesh.subMeshCount);
						
						// Each submesh's indices are written with their own count, so
						// LoadMeshFromFile can rebuild submeshes of different sizes.
						for (int s = 0; s < mesh.subMeshCount; s++) {
								int[] tris = mesh.GetTriangles(s);
								binwrite.Write(tris.Length);
								for (int i = 0; i < tris.Length; i++) {

										binwrite.Write(tris[i]);
								}
						}
						// The optional streams follow the vertices in the same order as the flag
						// bits. Each one has vertex-count elements, so no per-stream length is
						// needed.
						WriteV3Array(mesh.vertices, binwrite);
						if (mesh.normals.Length > 0)
								WriteV3Array(mesh.normals, binwrite);
						if (mesh.tangents.Length > 0)
								WriteV4Array(mesh.tangents, binwrite);
						if (mesh.colors.Length > 0)
								WriteColorArray(mesh.colors, binwrite);
						if (mesh.uv.Length > 0)
								WriteV2Array(mesh.uv, binwrite);
						if (mesh.uv1.Length > 0)
								WriteV2Array(mesh.uv1, binwrite);
						if (mesh.uv2.Length > 0)
								WriteV2Array(mesh.uv2, binwrite);
			
						stream.Close();
						
				}
			
		}


		static void SerialiseTexture(Texture2D tex, string strFilename)
		{
				

				// EncodeToPNG needs a readable texture. Any exception here propagates to
				// SaveFile's catch.
				using (Stream stream = File.Open(strFilename,FileMode.Create)) {
				
						
						byte [] array = tex.EncodeToPNG();

						BinaryWriter binwrite = new BinaryWriter(stream);

						// BinaryWriter.Write(byte[]) writes the bytes with no length prefix. The
						// file is therefore a plain PNG, and LoadTextureFromFile reads the whole
						// file back.
						binwrite.Write(array);
						
						stream.Close();
				}

				return;

	
		}
	
		static void SerialiseVect4Array(Vector4[] array, string strFilename)
		{
				
				using (Stream stream = File.Open(strFilename,FileMode.Create)) {
				
						BinaryWriter binwrite = new BinaryWriter(stream);
						WriteV4Array(array, binwrite);
						
						stream.Close();
				}

		}
		public void SaveVector4Array(Vector4[] array, string strKey)
		{
				string strKey2 = GetKey(strKey);
				// The slot prefix is applied here, and LoadVector4Array applies it too, so the two
				// agree on the file name.
				SerialiseVect4Array(array,GetOutputFolder() + "/" + strKey2 + ".sav");
		}

		/// <summary>
		/// Writes immediately rather than at the next Save. The file name is the MD5 text of the
		/// key, and the content is scrambled with that same key. LoadByteArrayExplicitKey therefore
		/// needs the identical key string.
		/// </summary>
		public static void SaveByteArrayExplicitKey(byte[] array,string strKey)
		{
				if (m_SwitchingSlots) return;
				byte[] ret;
				ret	= PreprocessSave(array,strKey);
				SerialiseByteArray(ret,GetOutputFolder() + "/" + MangleString(strKey) + ".sav");
		}
		
		public static void SaveByteArray(byte[] array,string strKey)
		{
				string strKey2 = GetKey(strKey);

				SaveByteArrayExplicitKey(array,strKey2);

		}

		public static void DeleteByteArrayExplicitKey(string strKey)
		{
			
				// Deletes the file that SaveByteArrayExplicitKey would write for this key. A
				// missing file is ignored.
				string file = GetOutputFolder() + "/" + MangleString(strKey) + ".sav";
				if (File.Exists (file)) {
						File.Delete (file);
				}
		}
	
		public static void DeleteByteArray (string strKey)
		{
				string strKey2 = GetKey(strKey);
				DeleteByteArrayExplicitKey(strKey2);
		
		}
	
	
		static void SerialiseVect3Array(Vector3[] array, string strFilename)
		{
				
				using (Stream stream = File.Open(strFilename,FileMode.Create)) {
				
						BinaryWriter binwrite = new BinaryWriter(stream);
						WriteV3Array(array, binwrite);
						
						stream.Close();
				}
		}
		
		public void SaveVector3Array(Vector3[] array, string strKey)
		{
				
				
				// The file name uses strKey exactly as given, with no slot prefix.
				// LoadVector3Array builds the same name.
				SerialiseVect3Array(array,GetOutputFolder() + "/" + strKey + ".sav");
		}
	
		public void SaveVector2Array(Vector2[] array, string strKey)
		{
				
				
				SerialiseVect2Array(array,GetOutputFolder() + "/" + strKey + ".sav");
		}
	
		static void SerialiseVect2Array(Vector2[] array, string strFilename)
		{
				
				using (Stream stream = File.Open(strFilename,FileMode.Create)) {
				
						BinaryWriter binwrite = new BinaryWriter(stream);
						WriteV2Array(array, binwrite);
						
						stream.Close();
				}
		}
	
		/// <summary>
		/// The file holds only the raw bytes, so LoadByteArrayFromFile takes the file length as the
		/// array length.
		/// </summary>
		static void SerialiseByteArray(byte[] array, string strFilename)
		{
				Starship.Log(strFilename);
				using (Stream stream = File.Open(strFilename,FileMode.Create)) {
				
						BinaryWriter binwrite = new BinaryWriter(stream);
						binwrite.Write(array);
						
						stream.Close();
				}
		}



		//
		//Write Data to Disk
		//
		private  static void SaveFile(string strFilename,Object obj, string key)
		{






				try
						{

						// Types are dispatched by exact runtime type. Arrays, meshes and textures
						// go to their own file, while single vectors go to PlayerPrefs floats
						// under key plus "_x", "_y", and so on; for those, strFilename is not
						// used.
						if (typeof(Mesh) == obj.GetType())
								 {
										SerialiseMesh(obj,strFilename);
								} //endif mesh
								else
								if (typeof(Texture2D) == obj.GetType())
								{
										SerialiseTexture(obj as Texture2D,strFilename);
								} //endif tex2d
								else
								if (typeof(Texture) == obj.GetType())
								{
										// An object whose exact type is Texture is passed through
										// an as-cast to Texture2D before encoding.
										SerialiseTexture(obj as Texture2D,strFilename);
								} //endif texture
								else 
								if (typeof(SavedVect4Array) == obj.GetType())
								{
										SerialiseVect4Array((obj as SavedVect4Array).array,strFilename);
								} //endif Vector4Array
								else 
								if (typeof(SavedVect3Array) == obj.GetType())
								{
										SerialiseVect3Array((obj as SavedVect3Array).array,strFilename);
								}
								else
								if (typeof(SavedVect2Array) == obj.GetType())
								{
										SerialiseVect2Array((obj as SavedVect2Array).array,strFilename);
								} //endif Vector2Array
								else
								if (typeof(SavedVect4) == obj.GetType())
								{
										// The four components are stored separately so that the
										// GetVector4 and GetQuaternion fallbacks can rebuild them.
										SavedVect4 v4 = obj as SavedVect4;

										PlayerPrefs.SetFloat(key + "_x",v4.v4.x);
										PlayerPrefs.SetFloat(key + "_y",v4.v4.y);
										PlayerPrefs.SetFloat(key + "_z",v4.v4.z);
										PlayerPrefs.SetFloat(key + "_w",v4.v4.w);
									
								} //endif Vector4
								else
								if (typeof(SavedVect3) == obj.GetType())
								{
										SavedVect3 o = obj as SavedVect3; 
										
										PlayerPrefs.SetFloat(key + "_x", o.v3.x);
										PlayerPrefs.SetFloat(key + "_y", o.v3.y);
										PlayerPrefs.SetFloat(key + "_z", o.v3.z);
										
										
								} //endif Vector3
								else
								if (typeof(SavedVect2) == obj.GetType())
								{
										SavedVect2 o = obj as SavedVect2; 
										
										PlayerPrefs.SetFloat(key + "_x", o.v2.x);
										PlayerPrefs.SetFloat(key + "_y", o.v2.y);
										
										
								} //endif Vector2
								else
								if (typeof(SavedByteArray) == obj.GetType())
								{
										SerialiseByteArray((obj as SavedByteArray).array,strFilename);
								} //endif ByteArray
								else{
										// Wrappers with no matching case, and misc items, are only
										// logged.
										Starship.Log("SaveData : Failed to save item " + strFilename);
								}//endif something...
						
						
				} catch ( Exception e)
				{
						// Every serialisation error is caught and logged, so one bad item does not
						// stop SaveObjects from writing the rest.
						Starship.LogWarning("Save.SaveFile(): Failed to serialize object to a file " + strFilename + 
						                     " (Reason: " + e.ToString() + ")" );
				}

		} //end SaveFile()
	
		/// <summary>
		/// Does nothing when no instance exists. Each file is named after the prefixed table key,
		/// which keeps slots apart on disk.
		/// </summary>
		private static void SaveObjects()
		{
		
				if (m_instance == null)
						return;
                 
				//now save any generic objects we have referenced
				foreach( KeyValuePair<string, SavedItem> kv in m_instance.m_objects) {
						


						
						// Entries made with Dirty false are skipped. Entries set through SetObject
						// or LoadItem are dirty and get written.
						if (kv.Value.bDirty) //only save stuff that is dirty
						{
								string strFilename = GetOutputFolder() + "/" + kv.Key + ".sav";
								SaveFile(strFilename,kv.Value.Item, kv.Key);
								
						}
				}
		}
	
		/// <summary>
		/// Returns top-level GameObjects only, because the callers walk each root's children
		/// themselves.
		/// </summary>
		public static  List<GameObject>  GetRootObjectsInScene ()
		{
				GameObject[] rootobjs = (GameObject[] ) FindObjectsOfType(typeof(GameObject));
				List<GameObject> objs = new List<GameObject>();
		
				foreach (GameObject obj in rootobjs) {
						if (obj.transform.parent!=null)
						{
				
								continue;
						}
		
						// Flags are compared with ==, so only objects whose flags equal exactly
						// one of these three values are left out.
						if (obj.hideFlags == HideFlags.HideAndDontSave) {
								continue;
						}
		
						if (obj.hideFlags == HideFlags.NotEditable) {
								continue;
						}
		
						if (obj.hideFlags == HideFlags.HideInHierarchy) {
								continue;
						}
		
						objs.Add (obj);
		
				}
		
				return objs;
		}
		
	
		

		
	
	
		/// <summary>
		/// Runs SaveSaveData on every ISaveData component in the scene. Those calls normally use
		/// the Set methods, which is why Save runs this before reading the table.
		/// </summary>
		private static void CallSaveFunctions()
		{
				List<GameObject> ret = GetRootObjectsInScene ();
		
				Starship.Log ("*-*-*-* CallSaveFunctions *-*-*-*");
				foreach (GameObject gobj in ret) {
				
						// Passing true includes inactive children, so disabled objects still save.
						Transform[] trans = gobj.GetComponentsInChildren<Transform> (true);
			
						foreach (Transform t in trans) {
								ISaveData saveComponent = t.gameObject.GetComponent (typeof(ISaveData)) as ISaveData;
				
								// The try is per component, so one failing SaveSaveData is logged
								// and the walk continues.
								try {
										if (saveComponent != null) {
												Starship.Log ("--- " + t.gameObject.name + "( " + t.gameObject.GetInstanceID ());
						
												saveComponent.SaveSaveData ();
						
										}
					
					
								} catch (Exception e) {
										Starship.Log ("Error calling save data functions ; \n" + e.ToString ());
								}
			
						}
				}
				Starship.Log ("*-*-*-* DONE DONE CallSaveFunctions *-*-*-*");
		}
	


		/// <summary>
		/// The same scene walk as CallSaveFunctions, calling LoadSaveData with the owning
		/// GameObject. Load clears the object table before this runs.
		/// </summary>
		static void CallLoadFunctions()
		{
				List<GameObject> ret = GetRootObjectsInScene ();
				
				foreach (GameObject gobj in ret) {
					
						Transform[] trans = gobj.GetComponentsInChildren<Transform> (true);
				
						foreach (Transform t in trans) {
								try {
										ISaveData saveComponent = t.gameObject.GetComponent (typeof(ISaveData)) as ISaveData;
			
										if (saveComponent != null) {
												saveComponent.LoadSaveData (t.gameObject);

										}
				
				
								} catch (Exception e) {
					
										Starship.Log ("Error loading save data -\n" + e.ToString ());
								}
					
						}
				}
		}

	/// <summary>
	/// Sends the quit event and flushes stats, then runs the full Save.
	/// </summary>
	public void  OnApplicationQuit (){
				
				analyticsSend.SendEvent(analytics_events.appilcation_quit);
				analyticsSend.FlushStats();
		Save();
	}
		

	/// <summary>
	/// Runs on pause, but not on resume, so state is written whenever the app goes to the
	/// background.
	/// </summary>
	public void  OnApplicationPause (bool paused)
	{
				if (paused)
				{
						Save();
						
						analyticsSend.FlushStats();
						analyticsSend.SendEvent(analytics_events.appilcation_quit);
				}
	}

		/// <summary>
		/// The order matters: components push their state first, then the table is indexed and
		/// written, then the version is stored and PlayerPrefs is flushed to disk.
		/// </summary>
		public static void Save()
		{
			// Skipped while a slot switch is under way, so state is not written under a
			// half-changed prefix.
			if (m_SwitchingSlots) return;
				string LoadAlwaysString = string.Empty;
				string LoadOnRequestString = string.Empty;
		
				
		
				if (m_instance != null) {
						// Must come before the loop, so that objects set during SaveSaveData
						// appear in the index strings and get written.
						CallSaveFunctions ();
			
						// Each entry becomes "key:type" followed by a backtick. For example, two
						// items give "SLOT1_a:mesh`SLOT1_b:bytearray`".
						foreach (KeyValuePair<string, SavedItem> kv in m_instance.m_objects) {
								if (kv.Value.bAlwaysLoad) {
										LoadAlwaysString += kv.Key + ":" + 	kv.Value.assettype.ToString() + "`";
								}
								 else
								{
										LoadOnRequestString += kv.Key + ":" + kv.Value.assettype.ToString() + "`";
								}
			
								Starship.Log("Saving " + kv.Key);
						}
			
						SaveObjects ();
			
						// Both index strings are stored under fixed keys without a slot prefix, so
						// each Save replaces them for all slots.
						PlayerPrefs.SetString ("LoadAlways", LoadAlwaysString);
						PlayerPrefs.SetString ("LoadOnRequest", LoadOnRequestString);
				}
				// The version is written even when no instance exists, because PlayerPrefs values
				// may still have been set through the static setters.
				SetSaveDataVersion();
						PlayerPrefs.Save ();
	
		}

		/// <summary>
		/// Removes all four vector component keys without checking them. It then removes either the
		/// plain PlayerPrefs entry or, only if there is none, the table entry.
		/// </summary>
		public static void DeleteKey(string Key)
		{
			string strKey = GetKey(Key);
			PlayerPrefs.DeleteKey(strKey + "_x");
			PlayerPrefs.DeleteKey(strKey + "_y");
			PlayerPrefs.DeleteKey(strKey + "_z");
			PlayerPrefs.DeleteKey(strKey + "_w");
			if (PlayerPrefs.HasKey(strKey))
				{
				
						PlayerPrefs.DeleteKey(strKey);
			} else if (m_instance != null) {
					if (m_instance.m_objects.ContainsKey(strKey))
						m_instance.m_objects.Remove(strKey);
			
			}
	}


		/// <summary>
		/// Checks the in-memory table only. Values kept solely in PlayerPrefs or on disk report
		/// false.
		/// </summary>
		public static bool HasObjectKey(string Key)
		{
				string strKey = GetKey(Key);

				if (m_instance != null) {
						if (m_instance.m_objects.ContainsKey(strKey))
						{
								return true;
						} else
						{
								return false;
						}

				}

				return false;

		}

		/// <summary>
		/// Clears every PlayerPrefs entry, including the index strings and version, and empties the
		/// table. Files on disk are left in place.
		/// </summary>
		public static void DeleteAll()
		{
				PlayerPrefs.DeleteAll();
				if (m_instance != null)
						m_instance.m_objects.Clear();

		}

		/// <summary>
		/// The wrappers below derive from UnityEngine.Object only so that plain data can sit in the
		/// Object-typed table. Each holds one value or array.
		/// </summary>
		private class SavedByteArray : Object
			{
		public byte[] array;
		}
	
	
	
		private class SavedVect4Array : Object
			{
					public Vector4[] array;
			};
		
		private class SavedVect3Array : Object
			{
					public Vector3[] array;
			};
		
		private class SavedVect2Array : Object
			{
					public Vector2[] array;
			};
		
		private class SavedVect4 : Object
			{
					public Vector4 v4;
			};
		
		private class SavedVect3 : Object
			{
					public Vector3 v3;
			};
		
		private class SavedVect2 : Object
			{
					public Vector2 v2;
			};
		
		
		//
		//Read...
		//
		public void ReadV2Array(BinaryReader binread, int Num, ref Vector2[] Result)
	{
		
			// Result must already hold at least Num elements; it is filled in place, two floats
			// per element.
			for (int i = 0; i < Num; i++) {
					Result[i].x = binread.ReadSingle();
					Result[i].y = binread.ReadSingle();
			}
	}
	
	/// <summary>
	/// Fills three floats per element, matching WriteV3Array.
	/// </summary>
	public void ReadV3Array(BinaryReader binread, int Num, ref Vector3[] Result)
	{
		for (int i = 0; i < Num; i++) {
			Result[i].x = binread.ReadSingle();
			Result[i].y = binread.ReadSingle();
			Result[i].z = binread.ReadSingle();
		}

	}
	
	
	public void ReadV4Array(BinaryReader binread, int Num, ref Vector4[] Result)
	{
	
	
		for (int i = 0; i < Num; i++) {
			Result[i].x = binread.ReadSingle();
			Result[i].y = binread.ReadSingle();
			Result[i].z = binread.ReadSingle();
			Result[i].w = binread.ReadSingle();
		}
	}
	
	public void ReadColorArray(BinaryReader binread,int Num, ref Color[] Result)
	{
	
		for (int i = 0; i < Num; i++) {
					Result[i].r = binread.ReadSingle();
					Result[i].g = binread.ReadSingle();
					Result[i].b = binread.ReadSingle();
					Result[i].a = binread.ReadSingle();
			}
	}

	
	/// <summary>
	/// Reads the layout that SerialiseMesh writes. Any exception, such as a short or missing file,
	/// is logged and returns null.
	/// </summary>
	Mesh LoadMeshFromFile(string strFilename)
	{
			Mesh mesh = null; 

			try {
		
		
					using (Stream stream = File.OpenRead(strFilename)) {
							BinaryReader binread = new BinaryReader(stream);
				
							// The flag bits decide which optional streams follow the vertices.
							// They must be read in the same order they were written.
							int flag = binread.ReadInt32();
							int vertexlen = binread.ReadInt32();
							int trilen = binread.ReadInt32();
							Mesh m = new Mesh();
				
							m.subMeshCount = binread.ReadInt32();
							int[][] tris = new int[m.subMeshCount][];
							for (int s = 0; s < m.subMeshCount; s++) {
									// Each submesh's index array is sized from its own stored
									// count.
									tris [s] = new int[binread.ReadInt32()];
									for (int i = 0; i < tris[s].Length; i++) {
											tris [s][i] = binread.ReadInt32();
									}
							}
				
							Vector3[] verts = new Vector3[vertexlen];
				
							ReadV3Array(binread,vertexlen,ref verts);
							 
							m.vertices = verts;
				
				
							// Every optional stream has vertexlen elements, matching what
							// SerialiseMesh wrote.
							if ((flag & 2) != 0) {
									Vector3[] normals = new Vector3[vertexlen];
									ReadV3Array(binread,vertexlen,ref normals);
									m.normals = normals;
							}
				
							if ((flag & 4) != 0) {
									Vector4[] tangents = new Vector4[vertexlen];
				                    ReadV4Array(binread,vertexlen,ref tangents);
									m.tangents = tangents;
							}
				
							if ((flag & 8) != 0) {
									Color[] colors = new Color[vertexlen];
									
									ReadColorArray(binread,vertexlen,ref colors);
									m.colors = colors;
							}
				
							if ((flag & 16) != 0) {
									Vector2[] v2 = new Vector2[vertexlen];
					
					
									ReadV2Array(binread,vertexlen,ref v2);
									m.uv = v2;
							}
				
							if ((flag & 32) != 0) {
									Vector2[] v2 = new Vector2[vertexlen];
					
									ReadV2Array(binread,vertexlen,ref v2);
									m.uv1 = v2;
							}
				
							if ((flag & 64) != 0) {
									Vector2[] v2 = new Vector2[vertexlen];
									
									ReadV2Array(binread,vertexlen,ref v2);
									m.uv2 = v2;
							}
				
							// Triangles are assigned last, after the vertices, because the mesh
							// checks indices against its current vertex count.
							for (int s = 0; s < m.subMeshCount; s++) {
									m.SetTriangles(tris[s], s);
							}

				
							mesh = m;

							stream.Close();
					}
			} catch ( Exception e)
			{
					Starship.LogWarning("LoadMeshFromFile(): Failed to load mesh" + strFilename +
					                     " (Reason: " + e.ToString() + ")" );
			}
		
			// This is null if any step threw, since mesh is set only after the full read.
			return mesh;
	}
	

		/// <summary>
		/// A missing or unreadable file is logged and gives null.
		/// </summary>
		public Object LoadTextureFromFile(string strFilename)
		{
				Object ob = null;
				try {
			
						using (Stream stream = File.OpenRead(strFilename)) {
								
								BinaryReader binread = new BinaryReader(stream);
								
								// The 4x4 size is a placeholder; LoadImage replaces the contents
								// and size with the decoded image.
								Texture2D tex = new Texture2D(4, 4);


								FileInfo fileInfo = new System.IO.FileInfo(strFilename);
								long LenOfFile = fileInfo.Length;
								// The whole file is passed to LoadImage, since SerialiseTexture
								// wrote the PNG with no header.
								tex.LoadImage(binread.ReadBytes((int)LenOfFile));

								stream.Close();
								
								ob = tex;
								
						}
				} catch ( Exception e)
				{
						Starship.LogWarning("LoadTextureFromFile(): Failed to load texture" + strFilename +
						                     " (Reason: " + e.ToString() + ")" );
				}
				return ob;
		}
		

		Object LoadVect4ArrayFromFile(string strFilename)
		{
				SavedVect4Array item = new SavedVect4Array();
				
				try {
			
			
						int len = 0;
						FileInfo fileInfo = new System.IO.FileInfo(strFilename);
						long LenOfFile = fileInfo.Length;
						// Each Vector4 is 16 bytes, so the count is length shifted right by 4. A
						// 160-byte file gives 10 elements.
						len = (int)(LenOfFile >> 4);
			
						using (Stream stream = File.OpenRead (strFilename)) {
							
								BinaryReader binread = new BinaryReader(stream);
								Vector4[] array = new Vector4[len];
				                ReadV4Array(binread,len,ref array);
			
								item.array = array;   
				
								return item;
						}
				} catch (Exception e)
				{
						Starship.Log("Error loading " + strFilename + "\n" + e.ToString());
				
				}
				return null;
		}

		Object LoadVect3ArrayFromFile(string strFilename)
		{
				try {
			
			
						int len = 0;
						FileInfo fileInfo = new System.IO.FileInfo(strFilename);
						long LenOfFile = fileInfo.Length;
						// Each Vector3 is 12 bytes, so a 120-byte file gives 10 elements.
						len = (int)(LenOfFile / (sizeof(float)*3));
			
				using (Stream stream = File.OpenRead (strFilename)) {
					
					BinaryReader binread = new BinaryReader(stream);
					Vector3[] array = new Vector3[len];
					ReadV3Array(binread,len,ref array);
			

						SavedVect3Array item = new SavedVect3Array();
						item.array = array;   
								return item;
				}
			} catch (Exception e)
			{
					Starship.Log("Error loading " + strFilename + "\n" + e.ToString());
				
			}
			return null;
		}

		Object LoadVect2ArrayFromFile(string strFilename)
		{
				try {
		
						int len = 0;
						FileInfo fileInfo = new System.IO.FileInfo(strFilename);
						long LenOfFile = fileInfo.Length;
						// Each Vector2 is 8 bytes, so the count is length shifted right by 3. An
						// 80-byte file gives 10 elements.
						len = (int)(LenOfFile >>3);
			
				using (Stream stream = File.OpenRead (strFilename)) {
					
						BinaryReader binread = new BinaryReader(stream);
						Vector2[] array = new Vector2[len];
					    ReadV2Array(binread,len,ref array);

						SavedVect2Array item = new SavedVect2Array();
						item.array = array;   
													
						return item;
				}
				} catch (Exception e)
				{
						Starship.Log("Error loading " + strFilename + "\n" + e.ToString());
				
				}
				return null;
		}


		/// <summary>
		/// Public, and static so that LoadByteArrayExplicitKey can use it without an instance.
		/// Returns null on any read error.
		/// </summary>
		public static Object LoadByteArrayFromFile(string strFilename)
		{

				try {
			
						FileInfo fileInfo = new System.IO.FileInfo(strFilename);
						long totalFileSizeBytes = fileInfo.Length;

			
						using (Stream stream = File.OpenRead (strFilename)) {
			
								BinaryReader binread = new BinaryReader(stream);
		
								
								SavedByteArray item = new SavedByteArray();
								// Reads the whole file; the length is cast to int.
								item.array = binread.ReadBytes((int)totalFileSizeBytes);   
								return item;
						}
				} catch (Exception e)
				{
						Starship.Log("Error loading " + strFilename + "\n" + e.ToString());
				
				}
				return null;
		}

		public static byte[] LoadByteArray(string strKey)
		{
				return LoadByteArrayExplicitKey(GetKey(strKey));
		}

		/// <summary>
		/// Reverses SaveByteArrayExplicitKey: hashes the key to find the file, then unscrambles and
		/// checks the content. Returns null if the file is missing or the check fails.
		/// </summary>
		public static byte[] LoadByteArrayExplicitKey(string strKey)
		{

				Object obj = LoadByteArrayFromFile(GetOutputFolder () + "/" + MangleString(strKey) + ".sav");
				if (object.ReferenceEquals(obj,null))
				{
						return null; 

				}

				byte[] array = (obj as SavedByteArray).array;

				// The same key string that was used to save must be passed, because it takes part
				// in unmasking the stored key.
				return UnPreprocessSave(array,strKey);

		}

		public  Vector4[] LoadVector4Array(string strKey)
		{
		
				// Applies the slot prefix, matching SaveVector4Array.
				Object obj = LoadVect4ArrayFromFile(GetOutputFolder () + "/" + GetKey(strKey) + ".sav");
				if (!object.ReferenceEquals(obj,null))
				{
							return (obj as SavedVect4Array).array;
				}
		
				return null; 
		}
	
	
		public  Vector3[] LoadVector3Array(string strKey)
		{
				// Uses strKey without a slot prefix, matching SaveVector3Array.
				Object obj = LoadVect3ArrayFromFile(GetOutputFolder () + "/" + strKey + ".sav");
				if (!object.ReferenceEquals(obj,null))
				{
						return (obj as SavedVect3Array).array;
				}
				
				return null; 
		}
		
	
		public Vector2[] LoadVector2Array(string strKey)
		{
				Object obj = LoadVect2ArrayFromFile(GetOutputFolder () + "/" + strKey + ".sav");
				if (!object.ReferenceEquals(obj,null))
				{
						return (obj as SavedVect2Array).array;
				}
				
				return null; 
		}
	
	

	
	/// <summary>
	/// strName must already carry the slot prefix. strType is an AssetType name as written in the
	/// index strings. Types without a case here give null.
	/// </summary>
	Object LoadItem(string strName, string strType, bool bStoreOnObjectList = true)
	{

			
			Object ret = null;

			// Loading happens only when HasKey reports nothing for the name, so an existing entry
			// is not reloaded.
			if (!HasKey(strName)) {
				switch (strType) {
				case "mesh":
							ret =  LoadMeshFromFile (GetOutputFolder () + "/" + strName + ".sav");
							break;
				case "texture":
							ret = LoadTextureFromFile(GetOutputFolder () + "/" + strName + ".sav");
							break;
				case "vect4array":
							ret =  LoadVect4ArrayFromFile(GetOutputFolder () + "/" + strName + ".sav");
							break;
				case "vect3array":
							ret =  LoadVect3ArrayFromFile(GetOutputFolder () + "/" + strName + ".sav");
							break;
				case "vect2array":
							ret =  LoadVect2ArrayFromFile(GetOutputFolder () + "/" + strName + ".sav");
							break;
				case "bytearray":
							ret = LoadByteArrayFromFile (GetOutputFolder () + "/" + strName + ".sav");
							break;

				} //endswitch
			} //endif !haskey
		

		// A loaded item is stored as always-load and dirty, so the next Save writes it back to
		// disk and lists it in "LoadAlways".
		if (!object.ReferenceEquals(ret,null) && bStoreOnObjectList) {
		
				// The name passed in is already prefixed, so it is stored as is.
				m_objects[strName] = new SavedItem(ret, true, true);
		}
		
		
	
		return ret;
	}
	
	

		/// <summary>
		/// Slot numbers start at 1; 0 or a missing value means the unprefixed slot. For example, n
		/// = 3 sets the prefix to "SLOT3_".
		/// </summary>
		public static void LoadSlotInfo()
		{
				int n = 	GetIntExplicitKey("SaveDataSlot",0); //save data slot start at 1, so 0 is THE ORIGINAL SLOT

				// For n = 0 the prefix is left as it is, so it is not reset to empty here.
				if (n > 0) {
						m_SaveSlot = "SLOT" + n.ToString() + "_";
				}
		}
		
	/// <summary>
	/// Sets the slot prefix before the components' LoadSaveData run, so their Get calls use this
	/// slot's keys.
	/// </summary>
	public static void Load()
	{
				// Cleared first, so a Save after this load is no longer skipped.
				m_SwitchingSlots = false;
	
			string LoadAlwaysString = PlayerPrefs.GetString ("LoadAlways");

				LoadSlotInfo();
		
		
				string[] loads = LoadAlwaysString.Split(new char[1]{ '`' });
		
					GameData gd = GameData.Get();
		
	 
		
				GetInstance();


				if (m_instance!=null)
				{

						// Emptied so that objects from an earlier load or slot are not mixed into
						// this one.
						m_instance.m_objects.Clear();

						CallLoadFunctions ();
				}


	
	}
	
	
		/// <summary>
		/// Loads one on-request item into the table unless the key already resolves through
		/// GetObject.
		/// </summary>
		public static void RequestLoad(string Key, string strType)
	{
			string LoadOnRequestString = PlayerPrefs.GetString("LoadOnRequest");
			string[] loads = LoadOnRequestString.Split(new char[1]{ '`' });
			GetInstance();
		
		
		if (m_instance!=null)
		{
				// GetObject works on the plain key and LoadItem on the prefixed key; both end up
				// on the same table entry.
				if (GetObject(Key) == null)
				{
				m_instance.LoadItem(GetKey(Key),strType,true);

				} else
				{
						Starship.Log("RequestLoad : Item " + Key + " already loaded..");
				}
		}

	}
	
	

	
	/// <summary>
	/// Loads straight from the file without caching, because LoadItem gets false. Each call reads
	/// the file again and returns a new Mesh.
	/// </summary>
	public static Mesh LoadMesh(string strKey)
	{
			
			Object ret = null;
		
			GetInstance();

			if (m_instance!=null)
			{
				string strKey2 = GetKey(strKey);
					
				 // LoadItem returns null when HasKey finds the key already present, so this gives
				 // null in that case.
				 ret = m_instance.LoadItem(strKey2,"mesh",false);


				if (!object.ReferenceEquals(ret,null))
				{
						return ret as Mesh;
				}
				

					
			}
			return null; 
			
	}
	
	
	
		public static Texture LoadTexture(string strKey)
		{
				Object ret = null;
				
				GetInstance();
			if (m_instance!=null)
				{
					string strKey2 = GetKey(strKey);
					ret = m_instance.LoadItem (strKey2, "texture", false);
					
					
					if (!object.ReferenceEquals(ret,null)) {
							return ret as Texture;
					
					}
					
					
					
				}
				return null;
		}


		/// <summary>
		/// Writes immediately and bypasses the table, so the mesh is not listed in the index
		/// strings.
		/// </summary>
		public static void SaveMesh (Mesh mesh,string strKey)
		{
				string strKey2 = GetKey(strKey);
				string strFilename = GetOutputFolder() + "/" + strKey2 + ".sav";
				SaveFile(strFilename,mesh, strKey2);
		}
	
		public static void SaveTexture (Texture texture,string strKey)
		{
				string strKey2 = GetKey(strKey);
				string strFilename = GetOutputFolder() + "/" + strKey2+ ".sav";
				SaveFile(strFilename,texture, strKey2);
		}
		
	
		/// <summary>
		/// True for the single-vector wrappers, which SaveFile stores as PlayerPrefs floats rather
		/// than files.
		/// </summary>
		private static bool IsVectorType(Object obj)
		{
				if (obj is SavedVect2 || obj is SavedVect3 || obj is SavedVect4)
				{
						return true;
				}
				return false;
		}
	
		/// <summary>
		/// Drops every table entry, including dirty ones, so unsaved objects are lost. GC.Collect
		/// then runs at once.
		/// </summary>
		public static void UnloadTransient()
		{
				if (m_instance!=null)
				{
						m_instance.m_objects.Clear();
						GC.Collect();
				}
		
		}
	
		private static SaveData m_instance = null;
		/// <summary>
		/// Creates the holder GameObject lazily on first use. Static callers that only read check
		/// m_instance instead, so they never create it.
		/// </summary>
		public static SaveData GetInstance()
		{
		
		
		
				
				if (m_instance == null)
				{
						
						GameObject savedatago = new GameObject("Save Data");
			
			
						m_instance = savedatago.AddComponent<SaveData>();
						// The holder is parented under the runtime root object; its lifetime
						// therefore follows that root.
						savedatago.transform.parent = RuntimeObjects.GetRootObject().transform;

				}
		
				return m_instance;
		}
	
		/// <summary>
		/// Clears the static reference so the next GetInstance builds a new instance instead of
		/// using a destroyed one.
		/// </summary>
		private void OnDestroy()
		{
				m_instance = null;
		}



		/// <summary>
		/// XORs arrayIn into arrayInOut in place. arrayIn must be at least as long as arrayInOut,
		/// which holds for the 16-byte MD5 blocks used here.
		/// </summary>
		static void MixIn(byte[] arrayInOut, byte[] arrayIn)
		{
				for (int i = 0; i < arrayInOut.Length; ++i) {
			
						arrayInOut[i] = (byte)((int)arrayInOut[i] ^ (int)arrayIn[i]);
				}
		}

		/// <summary>
		/// Formats bytes as decimal numbers, each followed by a space; for example {1, 255} gives
		/// "1 255 ".
		/// </summary>
		static string ArtTos(byte[] bytes)
		{
				string s = String.Empty;
				for (int i=0;i < bytes.Length;i++)
				{
						s = s + bytes[i].ToString() + " ";
				}
				return s;
		}

		/// <summary>
		/// Makes 16 random bytes, the size of an MD5 hash, so the key can be XORed with hashes byte
		/// for byte.
		/// </summary>
		static byte[] MakeKey()
		{
				byte[] key = new byte[16];
				RandomNumberGenerator rng = new RNGCryptoServiceProvider();
				rng.GetBytes(key);
				
				return key;
		}

		/// <summary>
		/// Copies length bytes starting at index into a new array. It throws if the range is
		/// outside data.
		/// </summary>
		static byte[] SubArray(byte[] data, int index, int length)
		{
				byte[] result = new byte[length];
				Array.Copy(data, index, result, 0, length);
				return result;
		}

		/// <summary>
		/// Turns a key into a fixed-length file name: the MD5 of its ASCII bytes as
		/// hyphen-separated hex pairs, 47 characters in all.
		/// </summary>
		private static string MangleString( string input)
		{
				MD5 md5 = MD5.Create();
				// ASCII encoding turns non-ASCII characters into '?', so keys that differ only in
				// those characters give the same name.
				return BitConverter.ToString (md5.ComputeHash (System.Text.ASCIIEncoding.ASCII.GetBytes (input)));
		}




		/// <summary>
		/// Output length is input length plus 32. A 100-byte array becomes 132 bytes. The input
		/// array is cloned, so the caller's copy is not changed.
		/// </summary>
		private static byte[] PreprocessSave(byte[] data,string keyVal)
		{

				MD5 md5 = MD5.Create();
				
				// initial hash
				byte[] hash1 = md5.ComputeHash(data);
				// The random key XORed with the key-name hash is what ConvertInPlace uses.
				// UnPreprocessSave recovers exactly that value.
				byte[] key = MakeKey();
				byte[] md5keyVal =  md5.ComputeHash (System.Text.ASCIIEncoding.ASCII.GetBytes (keyVal)); //get an md5 key of the hash value (we need it later when we restore)
				MixIn(key,md5keyVal); //mix it for paranoia


				// scramble the data with the key
				data = (byte[])data.Clone();
				// Scrambles the cloned data with a keystream derived from the key. The same call
				// unscrambles it, because XOR undoes itself.
				ConvertInPlace(data, key, md5);
				
				// run hash again on encrypted data and XOR with key
				MixIn(key, md5.ComputeHash(data));
				MixIn(key,md5keyVal);
				// data, then the masked key, then the original hash
				return Merge3(data, key, hash1);
		}


		/// <summary>
		/// Concatenates the three arrays in order. UnPreprocessSave's SubArray offsets depend on
		/// this order and on the last two being 16 bytes each.
		/// </summary>
		static byte[] Merge3(byte[] in1, byte[] in2, byte[] in3)
		{
				byte[] ret = new byte[in1.Length + in2.Length + in3.Length];
				int idx = 0;
				
				for (int i = 0; i < in1.Length; ++i)
						ret[idx++] = in1[i];
				
				for (int i = 0; i < in2.Length; ++i)
						ret[idx++] = in2[i];
				
				for (int i = 0; i < in3.Length; ++i)
						ret[idx++] = in3[i];

				return ret;
		}




		/// <summary>
		/// Input must hold at least 32 bytes, the two trailing 16-byte blocks. For a 132-byte
		/// input, data is bytes 0 to 99, hash1 is the masked key at 100 to 115, and hash2 is the
		/// original hash at 116 to 131.
		/// </summary>
		static byte[] UnPreprocessSave(byte[] input,string keyVal)
		{
				MD5 md5 = MD5.Create();

				byte[] md5keyVal =  md5.ComputeHash (System.Text.ASCIIEncoding.ASCII.GetBytes (keyVal)); //get an md5 key of the hash value (we need it later when we restore)

				
				// extract encrypted data and hashes from input
				byte[] data = SubArray(input, 0, input.Length - (128 / 8) * 2);
				// Despite its name, this block is the masked key. XORing it with the hash of the
				// scrambled data and the key-name hash gives back the keystream seed.
				byte[] hash1 = SubArray(input, input.Length - (128 / 8) * 2, 16);
				byte[] hash2 = SubArray(input, input.Length - 16, 16);
				
				// compute data hash XOR key and decrypt
				MixIn(hash1, md5.ComputeHash(data));
				MixIn(hash1,md5keyVal);
				// Unscrambles in place with the recovered key, producing the original bytes if the
				// file and key name match.
				ConvertInPlace(data, hash1, md5);
				
				// hash data again to check key
				byte[] chk = md5.ComputeHash(data);
				// XORing with the stored hash gives all zeros only when the recovered data hashes
				// to the original value.
				MixIn(chk, hash2);

				// Any non-zero byte means the content or key name did not match, and null is
				// returned instead of the data.
				for( int i = 0; i < chk.Length; ++i )
				{
						if (chk[i] != 0)
						{
						 return null; //failed... don't return garbage
						}
				}
		
				return data;
		}



		/// <summary>
		/// The keystream is MD5(key) for the first 16 bytes, MD5 of that for the next 16, and so
		/// on. A 40-byte array uses three blocks, the third for bytes 32 to 39.
		/// </summary>
		private static void ConvertInPlace(byte[] data, byte[] key, MD5 md5)
		{
				// Assigning to the parameter leaves the caller's key array unchanged; only the
				// local reference is replaced.
				key =  md5.ComputeHash(key);
				
				int originalKeyIdx = 0;
				for (int i = 0; i < data.Length; ++i)
				{
				
						if (originalKeyIdx >= key.Length)
						{
								originalKeyIdx = 0;
							
								// Each new block hashes the previous block, so the stream depends
								// only on the starting key.
								key =  md5.ComputeHash(key);
						}
						
						data[i] ^= key[originalKeyIdx++];
				}
		}


		/// <summary>
		/// Returns 1 when the key is absent, so data written before any versioned Save reads as
		/// version 1.
		/// </summary>
		private static int GetSaveDataVersion()
		{
			return PlayerPrefs.GetInt ("SAVEDATA_VERSION",1);
		}

		private static void SetSaveDataVersion()
		{
				PlayerPrefs.SetInt("SAVEDATA_VERSION",SAVEDATA_VERSION);
		}
	
		/// <summary>
		/// The member names double as the type strings in the index strings and in LoadItem's
		/// switch. Renaming one changes what is written and matched.
		/// </summary>
		public enum AssetType : int
		{
				mesh,
				texture,
				vect4array,
				vect3array,
				vect2array,
				vect2,
				vect3,
				vect4,
				bytearray,
				misc
		}



}
