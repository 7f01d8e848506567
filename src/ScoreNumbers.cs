/*
 * Draws a number string as a row of sprite images, one per character, built from a left template
 * image and spaced by per-glyph kerning. SetValue rebuilds the row, NumberSet chooses the sprite
 * set and redraws, and SetAlpha spreads the first image's colour to the rest.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScoreNumbers : MonoBehaviour
{
	// Images
	public Sprite[] m_Numbers = null;
	public Canvas m_Canvas = null;
	public float [] m_Kerning = null;
	public GameObject m_leftImage = null;
	
	// Members
	private int m_NumberSet = 0;
	private string m_Text = string.Empty;
	private GameObject[] m_ImageObjects = null;
	private Image[] m_Images;
	private bool m_bUseAlt = false;
	
	public int NumberSet
	{
		set
		{
			m_NumberSet = value;
			// A non-empty current text is redrawn at once with the new set.
			if(m_Text != string.Empty)
			{
				SetValue(m_Text);
			}
		}
	}
	
	private void Init()
	{
		// The left image becomes slot 0 and the layout template; this runs only while m_Images is
		// still null.
		if(m_leftImage != null && m_Images == null)
		{
			m_Images = new Image[1];
			m_Images[0] = m_leftImage.GetComponent<Image>();
			Starship.Assert(m_Images[0] != null, "Left images doesn't have an Image component?");
			m_ImageObjects = new GameObject[1];
			m_ImageObjects[0] = m_leftImage;
		}
	}
	
	// Use this for initialization
	public void Start()
	{
		Init();
	}

	/// <summary>
	/// Sprites come in sets of 11, digits 0 to 9 and then '/', so set 1 and '7' give sprite 18.
	/// Kerning is per glyph and shared by all sets. A character that fails to parse is logged,
	/// keeps its current sprite and gets a spacing of 1.0.
	/// </summary>
	private float SetImage(Image img, char c)
	{
		// Default space
		float sp = 1.0f;          
		try
		{
			int ns = m_NumberSet * 11;
			if(c == '/')
			{
				img.sprite = m_Numbers[10 + ns];
				sp = m_Kerning[10];
			}
			else
			{
				img.sprite = m_Numbers[int.Parse(c.ToString()) + ns];
				sp = m_Kerning[int.Parse(c.ToString())];
			}
		} 
		catch(Exception e)
		{
			Starship.Log("Conversion error " + e.ToString());
		}
		return sp;
	}
	
	public void UseAltImages(bool bAlt)
	{
		m_bUseAlt = bAlt;
	}
	
	Vector2 VectAddX(Vector2 vect, float fOffset)
	{
		vect.x += fOffset;
		return vect;
	}
	
	private void GenerateImages()
	{
		int cNewSize = m_Text.Length;
		int cOldSize = m_ImageObjects.Length;
		
		if(m_Images == null || m_Images.Length == 0)
		{
			Init();
		}
		
		// Every glyph is hidden first, so an empty string shows nothing and a shorter string
		// leaves no old glyphs visible.
		this.Disable();
		if(cNewSize == 0)
		{
			return;
		}
		Array.Resize(ref m_ImageObjects, cNewSize);
		Array.Resize(ref m_Images, cNewSize);
		
		RectTransform trans = m_Images[0].rectTransform;
		
		float fWidth = trans.rect.width;
		
		float f1 = SetImage(m_Images[0], m_Text[0]);
		
		m_ImageObjects[0].SetActive(true);
		
		float a = f1;
		
		// Each glyph moves along x by the template's anchor width times the summed kerning of the
		// glyphs before it. With width 0.1 and kerning 0.8 then 1.0, the third glyph sits 0.18 to
		// the right.
		float fDelta = trans.anchorMax.x - trans.anchorMin.x;
		
		Transform parentTransform = m_ImageObjects[0].transform.parent;
		
		for(int i = 1; i < cNewSize; i++)
		{
			if(i >= cOldSize)
			{
				m_ImageObjects[i] = new GameObject("Img" + i);
				m_Images[i] = m_ImageObjects[i].AddComponent<Image>();
				m_ImageObjects[i].transform.SetParent(parentTransform, false);
			}
			
			m_Images[i].rectTransform.anchorMax = VectAddX(trans.anchorMax, fDelta * a);
			m_Images[i].rectTransform.anchorMin = VectAddX(trans.anchorMin, fDelta * a);
			m_Images[i].rectTransform.anchoredPosition = trans.anchoredPosition;
			m_Images[i].rectTransform.offsetMax = trans.offsetMax;
			m_Images[i].rectTransform.offsetMin = trans.offsetMin;
			m_Images[i].rectTransform.localScale = Vector3.one;

			f1 = SetImage(m_Images[i], m_Text[i]);
			a += f1;
			m_ImageObjects[i].SetActive(true);
		}
	}
	
	public void SetAlpha()
	{
		if(gameObject.activeInHierarchy)
		{
			// New images start with the default colour, so the first image's colour, alpha
			// included, is copied to the rest. Nothing happens while the object is inactive.
			for(int n = 1; n < m_Images.Length; ++n) 
			{
				m_Images[n].color = m_Images[0].color;
			}
		}
	}
	
	public void SetAlpha(float fAlpha)
	{
		Color c = m_Images[0].color;
		c.a = fAlpha;
		m_Images[0].color = c;
		SetAlpha();
	}
	
	void OnDisable()
	{
		Disable();
	}
	
	void OnEnable()
	{
		if(m_ImageObjects != null)
		{
			for(int n = 0; n < m_ImageObjects.Length; ++n) 
			{
				if(m_ImageObjects[n] != null)
				{
					m_ImageObjects[n].SetActive(true);
				}
			}
		}
	}
	
	public void Disable()
	{
		if(m_ImageObjects != null)
		{
			for(int n = 0; n < m_ImageObjects.Length; ++n) 
			{
				if(m_ImageObjects[n] != null)
				{
					m_ImageObjects[n].SetActive(false);
				}
			}
		}
	}
	
	public void UpdateImages()
	{
		SetAlpha();
		SetValue(m_Text);
	}
	
	public void SetValue(string strValue)
	{
		if(m_ImageObjects == null) 
		{
			Init();
		}
		
		if(m_ImageObjects.Length > 0)
		{
			m_Text = strValue;
			GenerateImages();
		}
	}
}
