/*
 * Draws IMGUI indicators for live enemies and projectiles on every repaint. Targets that are off
 * screen or behind the camera get an arrow that slides along a screen border and rounds the
 * corners. Visible targets get a small icon, plus a pulsing reticle when targeted. Sprites come
 * from two six-entry tables indexed by enemy type, with 3 added for the targeted variant. Entries
 * are sorted farthest first, so nearer indicators are drawn on top. Clicking an edge arrow turns
 * the rail camera toward that enemy and starts auto-targeting on it.
 */
using UnityEngine;

using UnityEngine.UI;

public class EnemyIndicators : MonoBehaviour {

	public Sprite m_spriteDirectionTexture;
	public Sprite m_spriteDirectionTextureGreen;

	public Sprite m_spriteArmedDirectionTexture;
	public Sprite m_spriteArmedDirectionTextureGreen;
	public Sprite m_spriteTargetIndicator;
	public Sprite m_spriteWeaponIndicator;
	public Sprite m_spriteWeaponIndicatorGreen;


	public Sprite m_spriteDistantTexture;
	public Sprite m_spriteDistantTextureArmed;
	public Sprite m_spriteDistantTextureProjectile;

	public Sprite m_spriteDistantTextureGreen;
	public Sprite m_spriteDistantTextureArmedGreen;
	public Sprite m_spriteDistantTextureProjectileGreen;

	public float m_DirectionSize = 64.0f;
	public float m_SmallArrowSize = 32.0f;
	public float m_SmallArrowDistance = 150.0f;

	public float m_DistantSize = 32.0f;
	public float m_ProjectileSize = 60.0f;

	/// <summary>
	/// A value of zero or less turns off both the distance cutoff and the edge fade.
	/// </summary>
	public float m_MaxDistance = 50.0f;

	public float m_OnScreenFadeAlpha = 0.5f;
	public float m_FadeInOutBorder = 10.0f;

	public bool m_OnScreenObscuredOnly = false;

	public float m_CornerCurveSize = 50.0f;

	public float m_TargetedSize = 32.0f;

	public RailCam m_RailCam;
	public bool m_FlipArrowDirections = false;

	public float m_FlashRate = 2.0f;

	public float m_FlashSize = 0.5f;

	public AnimationCurve m_ProjectileIndicatorSize;
	public AnimationCurve m_TargetCurve;

	public float m_FireWarningTime = 1.0f;

	/// <summary>
	/// Advanced once per repaint; it drives the sine flash on projectile arrows.
	/// </summary>
	float m_fTimer = 0;
	/// <summary>
	/// The mouse state from the previous repaint, so a click only counts on the frame the button
	/// goes down.
	/// </summary>
	bool m_bWasMouseDown = false;

	/// <summary>
	/// The first three entries are indexed by m_eType cast to int; the last three are the same
	/// types in their targeted (green) form.
	/// </summary>
	Sprite[] m_Indicators = new Sprite[6];
	Sprite[] m_OnScreenIndicators = new Sprite[6];

	// Use this for initialization
	void Start () {
		m_Indicators[0] = m_spriteDirectionTexture;
		m_Indicators[1] = m_spriteArmedDirectionTexture;
		m_Indicators[2] = m_spriteWeaponIndicator;

		m_Indicators[3] = m_spriteDirectionTextureGreen;
		m_Indicators[4] = m_spriteArmedDirectionTextureGreen;
		m_Indicators[5] = m_spriteWeaponIndicatorGreen;

		m_OnScreenIndicators[0] = m_spriteDistantTexture;
		m_OnScreenIndicators[1] = m_spriteDistantTextureArmed;
		m_OnScreenIndicators[2] = m_spriteDistantTextureProjectile;

		m_OnScreenIndicators[3] = m_spriteDistantTextureGreen;
		m_OnScreenIndicators[4] = m_spriteDistantTextureArmedGreen;
		m_OnScreenIndicators[5] = m_spriteDistantTextureProjectileGreen;
	}

	Sprite GetTexture(LiveEnemies.RenderList rl, bool bTargeted)
	{
		int nIndex = (int)rl.m_eType;
		
		// An armed enemy that is not about to fire shows the plain arrow, unless the
		// on-screen-obscured-only mode is set.
		if ((rl.m_eType == LiveEnemies.EnemyType.BadGuyArmed) && (!rl.WillFire()) && !m_OnScreenObscuredOnly)
			nIndex = 0;

		if (bTargeted)
			nIndex += 3;

		return m_Indicators[nIndex];
	}

	/// <summary>
	/// The parameters are taken in reverse order, so List.Sort orders by camDist descending:
	/// farthest first. Entries with a null object compare as equal.
	/// </summary>
	public int CompareItems(LiveEnemies.RenderList I2, LiveEnemies.RenderList I1)
	{
		if( I1.m_obj == null || I2.m_obj == null )
			return 0;

		if (I1.camDist == I2.camDist) return 0;
		if (I1.camDist < I2.camDist) return -1;
		return 1;
	}

	void OnGUI()
	{
		// All sizes are scaled against a 1024-pixel-wide reference. Example: at 2048 wide, scale
		// is 2 and a 64-pixel arrow becomes 128.
		float scale = Screen.width / 1024.0f;
		float size = m_DirectionSize * scale;
		float smallSize = m_SmallArrowSize * scale;

		float angle = 0;

		float screenWidthHalf = Screen.width * 0.5f;
		float screenHeightHalf = Screen.height * 0.5f;

		float xLimit = screenWidthHalf - size * 0.5f;
		float yLimit = screenHeightHalf - size * 0.5f;

		float smallXLimit = screenWidthHalf - smallSize * 0.5f;
		float smallYLimit = screenHeightHalf - smallSize * 0.5f;

		float limitWidth = xLimit;
		float limitHeight = yLimit;
		
		// GUI.color is lerped from white toward this colour by "opacity", so a higher value fades
		// the indicator more: 0 draws it opaque and 1 makes its alpha 0.
		Color screenColor = new Color( 255, 255, 255, 0);

		float distantSize = m_DistantSize * scale;
		float projectileSize = m_ProjectileSize * scale;

		float targetSize = m_TargetedSize * scale;

		float sizeSmall = m_SmallArrowSize * scale;
		
		bool mouseDown = Input.GetMouseButton(0);
		
		float activeSize = size;
		float borderScale = 0.1f;

		Matrix4x4 oldMatrix = GUI.matrix;

		HeroAutoTargeting aw = null;

		HeroControlScript hero = Singleton<TheGame>.Instance.hero;

		if (hero != null)
		{
			aw = hero.activeAutoTargetingWeapon;
		}

		// This is set before the repaint filter, so layout events pass it on as well.
		LiveEnemies.m_FireWarningTime = m_FireWarningTime;

		// Only repaint events draw and advance the timer, which keeps the flash speed tied to
		// frames actually drawn.
		if (Event.current.type != EventType.Repaint)
			return;

		m_fTimer += Time.deltaTime;

		//prepare for manual mouse selection
		int nFireType = -1;
		Vector3 vFirePos = Vector3.zero;
		GameObject fireObj = null;

		foreach (LiveEnemies.RenderList rl in Singleton<LiveEnemies>.Instance.m_LiveEnemies)
		{
			rl.Presort();
		}

		// The sort is farthest first, so nearer indicators are painted over farther ones, and
		// during click testing the nearest arrow under the cursor is the last one to be recorded.
		Singleton<LiveEnemies>.Instance.m_LiveEnemies.Sort(CompareItems);

		foreach (LiveEnemies.RenderList rl in Singleton<LiveEnemies>.Instance.m_LiveEnemies)
		{
			if ( !rl.IsActive() )
				continue;

			if ((rl.m_badGuy != null) && (rl.m_badGuy.IsDead() || rl.m_badGuy.IsSpawning() || rl.m_badGuy.IsDespawning()))
				continue;
			
			Vector3 toTarget = rl.GetTarget().position - Camera.main.transform.position;
			float distance = toTarget.magnitude;

			if ((distance > m_MaxDistance) && (m_MaxDistance>0))
				continue;

			// Targets behind the camera plane are skipped, even though WorldToScreenPoint would
			// still return a mirrored point for them.
			if (Vector3.Dot(toTarget, Camera.main.transform.forward) < 0)
				continue;

			Vector3 v = Camera.main.WorldToScreenPoint(rl.GetTarget().position);

			GameObject testObj = rl.m_obj;

			if (rl.m_aimTarget != null)
			{
				testObj = rl.m_aimTarget.gameObject;
			}
			
			float opacity = 0;
			float flashSize = 0;

			// Past m_SmallArrowDistance, the smaller arrow and its border limits are used, and the
			// arrow starts partly faded by m_OnScreenFadeAlpha.
			if (distance > m_SmallArrowDistance)
			{
				activeSize = smallSize;
				limitWidth = smallXLimit;
				limitHeight = smallYLimit;
				opacity = m_OnScreenFadeAlpha;
			}
			else
			{
				activeSize = size;
				limitWidth = xLimit;
				limitHeight = yLimit;
			}

			// Within m_FadeInOutBorder of the maximum distance, fading scales with the remaining
			// distance; at the exact limit opacity is 1.
			if ((m_FadeInOutBorder > 0) && (m_MaxDistance > 0) && (m_MaxDistance - distance <= m_FadeInOutBorder))
			{
				// Example: with max 50, border 10 and distance 45, t is 0.5, so opacity ends up
				// halfway between its current value and 1.
				opacity = Mathf.Lerp(1.0f, opacity, (m_MaxDistance - distance)/m_FadeInOutBorder);
			}
			
			if(rl.m_eType == LiveEnemies.EnemyType.Projectile)
			{
				// For projectiles, the distance-based opacity is replaced by a sine pulse between
				// 0 and 1 at m_FlashRate cycles per second. The extra size grows with the curve
				// evaluated at fDistNorm, which is 1 at the camera and 0 at the maximum distance.
				float fDistNorm = 1.0f - distance/ m_MaxDistance;

				float flash = (m_ProjectileIndicatorSize.Evaluate(fDistNorm) * m_FlashSize);
				opacity = ((Mathf.Sin(m_fTimer * Mathf.PI * 2.0f * m_FlashRate) + 1.0f) / 2.0f);
				flashSize = activeSize * flash * opacity;
			}

			if (v.x < 0 || v.x > Screen.width || v.y < 0 || v.y > Screen.height || v.z < 0)
			{
				// Screen y runs upward, while IMGUI y runs downward from the top.
				v.y = Screen.height - v.y;
				
				bool betweenXBorders = false;
				bool betweenYBorders = true;

				Sprite whichTexture = null; 

				angle = 0;

				Vector3 arrowLocation = v;

				float flipOffset = 0;

				if (m_FlipArrowDirections)
				{
					flipOffset = 180;
				}

				arrowLocation.x -= screenWidthHalf;
				arrowLocation.y -= screenHeightHalf;

				Vector3 normDirection = arrowLocation.normalized;
				// The slope x/y keeps the arrow on the line from the screen centre toward the
				// target while one coordinate is clamped to a border.
				float normalDirection = normDirection.x/normDirection.y;

				if (arrowLocation.y <= -limitHeight)
				{
					arrowLocation.y = -limitHeight;
					arrowLocation.x = arrowLocation.y * normalDirection;
					angle = 90 + flipOffset;
				}

				if (opacity < m_OnScreenFadeAlpha)
				{
					if ( rl.IsObscured() )
						opacity = m_OnScreenFadeAlpha;
				}

				if ((arrowLocation.y > limitHeight) || (arrowLocation.z < 0))
				{
					arrowLocation.y = limitHeight;
					arrowLocation.x = arrowLocation.y * normalDirection;
					angle = -90 + flipOffset;
				}

				// The left and right clamps run after the top and bottom ones, so near a corner
				// the side edge wins and y is recomputed from the slope.
				if (arrowLocation.x <= -limitWidth)
				{
					arrowLocation.x = -limitWidth;
					arrowLocation.y = arrowLocation.x/normalDirection;
					angle = 0+flipOffset;
					betweenYBorders = false;
				}

				else if (arrowLocation.x > limitWidth)
				{
					arrowLocation.x = limitWidth;
					arrowLocation.y = arrowLocation.x/normalDirection;
					angle = 180 + flipOffset;
					betweenYBorders = false;
				}
				
				bool targeted = false;

				if ( aw )
				{
					if ((aw.IsTargeted(testObj)) || (aw.IsTargeted(rl.m_obj)))
					{
						targeted = true;
					}
				}

				if ((rl.m_targetingInfo && rl.m_targetingInfo.IsBeingTrackedByProjectile()) ||
				    (rl.m_badGuy && rl.m_badGuy.isTargeted))
				{
					targeted = true;
				}
				
				whichTexture = GetTexture(rl,targeted);

				rl.IsTargeted = targeted;

				float cornerSize = m_CornerCurveSize * scale;

				// This converts from centre-relative to top-left coordinates: an arrowLocation in
				// -limit..limit maps to rect.x in 0..Screen.width - activeSize.
				Rect rect = new Rect(arrowLocation.x + limitWidth, arrowLocation.y + limitHeight, activeSize, activeSize);

				float topLimit = Screen.height - activeSize - cornerSize;
				float rightLimit = Screen.width - activeSize - cornerSize;

				float angle2 = 0;

				// Within cornerSize of a corner, the arrow is moved onto a quarter circle of
				// radius cornerSize so it rounds the corner instead of jumping. Example for the
				// top left: with rect.y 0 and rect.x = cornerSize/2, angle2 = -112.5 degrees, a
				// point on that arc.
				if ((rect.x < cornerSize) && (rect.y < cornerSize))
				{
					if (rect.y == 0)
						angle2 = -((1 - (rect.x / cornerSize)) * 45) - 90;
					else
						angle2 = -((rect.y / cornerSize) * 45) - 135;

					rect.x = (Mathf.Cos(angle2 * Mathf.Deg2Rad) * cornerSize) + cornerSize;
					rect.y = (Mathf.Sin(angle2 * Mathf.Deg2Rad) * cornerSize) + cornerSize;
				}

				else if ((rect.x < cornerSize) && (rect.y > topLimit))
				{
					float diff = rect.y - topLimit;

					if (rect.x == 0)
						angle2 = -((diff / cornerSize) * 45) + 180;
					else
						angle2 = ((1 - (rect.x / cornerSize)) * 45) + 90;
					
					rect.x = (Mathf.Cos(angle2 * Mathf.Deg2Rad) * cornerSize) + cornerSize;
					rect.y = (Mathf.Sin(angle2 * Mathf.Deg2Rad) * cornerSize) + topLimit;
				}
				
				else if ((rect.x > rightLimit) && (rect.y > topLimit))
				{
					float diff = rect.y - topLimit;
					float diff2 = rect.x - rightLimit;

					if (arrowLocation.x == limitWidth)
						angle2 = ((diff) / cornerSize) * 45;
					else
						angle2 = ((1 - (diff2 / cornerSize)) * 45) + 45;

					rect.x = (Mathf.Cos(angle2 * Mathf.Deg2Rad) * cornerSize) + rightLimit;
					rect.y = (Mathf.Sin(angle2 * Mathf.Deg2Rad) * cornerSize) + topLimit;
				}

				else if ((rect.x > rightLimit) && (rect.y < cornerSize))
				{
					float diff = rect.x - rightLimit;

					if (arrowLocation.x == limitWidth)
						angle2 = ((rect.y / cornerSize) * 45) - 45;
					else
						angle2 = - ((1 - (diff / cornerSize)) * 45) - 45;

					rect.x = (Mathf.Cos(angle2 * Mathf.Deg2Rad) * cornerSize) + rightLimit;
					rect.y = (Mathf.Sin(angle2 * Mathf.Deg2Rad) * cornerSize) + cornerSize;
				}

				// Untargeted projectile arrows grow by flashSize around their centre, in step with
				// the pulse.
				if ((rl.m_eType == LiveEnemies.EnemyType.Projectile) && (!targeted))
				{
					rect.x -= flashSize * 0.5f;
					rect.y -= flashSize * 0.5f;
					rect.width += flashSize;
					rect.height += flashSize;
				}

				GUI.color = Color.Lerp(Color.white, screenColor, opacity);
				//rotate texture around pivot
				Vector2 rotatePoint;

				rotatePoint.x = rect.x + rect.width * 0.5f;
				rotatePoint.y = rect.y + rect.height * 0.5f;

				GUIUtility.RotateAroundPivot(angle, rotatePoint);
				DrawTexture(rect, whichTexture);
				
				// RotateAroundPivot changed GUI.matrix, so it is restored before the reticle
				// border is drawn.
				GUI.matrix = oldMatrix;

				if (targeted)
				{
					GUI.color = Color.white;

					float border = rect.width * borderScale;

					Rect borderRect = new Rect(rect.x - border * 0.5f, rect.y - border * 0.5f, rect.width + border, rect.height + border);
					DrawTexture(borderRect, m_spriteTargetIndicator);
				}

				// The rect is flipped back to bottom-left origin so it can be compared with
				// Input.mousePosition.
				rect.y = Screen.height - rect.y - rect.height;

				// A click counts only on the press edge and only while time is running. A later
				// match in the loop overwrites an earlier one, so the nearest clicked arrow wins.
				if (mouseDown && !m_bWasMouseDown && rect.Contains(Input.mousePosition))
				{
					if (TimingManager.timeScale > 0)
					{
						nFireType = (int)rl.m_eType;
						vFirePos = rl.GetTarget().position;
						fireObj = rl.m_obj;
					}
				}
			}
			else
			{
				GUI.color = Color.white;

				float selectedSize = distantSize;

				if (rl.m_eType == LiveEnemies.EnemyType.Projectile)
				{
					selectedSize = projectileSize;
				}

				float halfSelectedSize = selectedSize / 2;

				bool targeted = false;

				if ( aw )
				{
					if ((aw.IsTargeted(testObj)) || (aw.IsTargeted(rl.m_obj)))
					{
						targeted = true;
					}
				}

				if ((rl.m_targetingInfo && rl.m_targetingInfo.IsBeingTrackedByProjectile()) ||
					(rl.m_badGuy && rl.m_badGuy.isTargeted))
				{
					targeted = true;
				}
				
				Sprite whichTexture = GetTexture(rl,targeted);

				rl.IsTargeted = targeted;

				bool bObscured = rl.IsObscured();

				// The icon appears only after its condition has held for more than 0.1 seconds of
				// game time. The timer is reset to 0 whenever the condition fails.
				if ((v.z >= 0 && !m_OnScreenObscuredOnly) || ((bObscured) && (rl.m_eType!= LiveEnemies.EnemyType.Projectile)))
				{
					rl.m_fObcsuredTimer += TimingManager.gameDeltaTime;
					if (rl.m_fObcsuredTimer > 0.1f)
					{
						if (distance <= m_FadeInOutBorder)
						{
							// Close targets fade out: with a border of 10 and a distance of 4,
							// opacity is 0.6; at distance 0 it is 1, so the icon is invisible.
							opacity = 1.0f - (distance / m_FadeInOutBorder);
						}
						if ((bObscured) && (opacity < m_OnScreenFadeAlpha))
						{
							opacity = m_OnScreenFadeAlpha;
						}

						GUI.color = Color.Lerp (Color.white, screenColor, opacity);

						int nIndex = (int)rl.m_eType;
						
						
						if ((!m_OnScreenObscuredOnly) && (rl.m_eType == LiveEnemies.EnemyType.BadGuyArmed) && (!rl.WillFire()))
							nIndex = 0;

						if (targeted)
							nIndex += 3;

						Sprite texture = m_OnScreenIndicators[nIndex];

						if (texture != null)
							DrawTexture(new Rect (v.x - halfSelectedSize, Screen.height - v.y - halfSelectedSize, selectedSize, selectedSize), texture);
					}
				}
				else
				{
					rl.m_fObcsuredTimer = 0;
				}

				if (v.z > 0 && targeted)
				{
					// For the first 0.4 seconds of game time after targeting starts, the reticle
					// is enlarged by up to 2.5 times the curve value and faded by it. Example:
					// with a curve value of 1 at t = 0, it is drawn at 3.5 times size.
					float targetFlashTime = 0.4f;

					float fTargetSize = targetSize;
					float targetFade = 0.0f;

					if (rl.m_fTargetTimer < targetFlashTime)
					{
						targetFade = m_TargetCurve.Evaluate(1.0f - (rl.m_fTargetTimer/targetFlashTime));
						fTargetSize *= 1.0f + (2.5f * targetFade);
					}

					float halfTargetSize = fTargetSize /2;

					GUI.color = Color.Lerp (Color.white, screenColor, targetFade);
					DrawTexture(new Rect (v.x - halfTargetSize, Screen.height - v.y - halfTargetSize, fTargetSize, fTargetSize), m_spriteTargetIndicator);
					rl.m_fTargetTimer += TimingManager.gameDeltaTime;
				}

			}
		}

		if (nFireType > -1)
		{
			if (m_RailCam != null)
			{
				// The camera only turns if it already has a non-zero look vector.
				if (m_RailCam.lookVector.sqrMagnitude > 0.01f)
					m_RailCam.LookAt(vFirePos, -1, 0.3f);
			}
			
			if (aw)
			{
				aw.BeginAutoTargeting(fireObj);
			}
		}

		// Only repaint events reach this line, so edge detection compares one repaint with the
		// next.
		m_bWasMouseDown = mouseDown;
	}

	/// <summary>
	/// Converts the sprite's pixel rect into atlas UVs and shrinks the destination rect by the
	/// sprite's padding, so the visible pixels keep their place in the full sprite frame. Example:
	/// a sprite 60 wide with 2 pixels of padding on each side, drawn 64 wide, is drawn at x + 2
	/// with a width of 60.
	/// </summary>
	void DrawTexture(Rect position, Sprite sprite)
	{
		Texture texture = sprite.texture;
		Rect textureCoords = sprite.textureRect;
		Vector4 pad = UnityEngine.Sprites.DataUtility.GetPadding(sprite);

		Rect rect = new Rect(textureCoords.x / texture.width, textureCoords.y/texture.height, textureCoords.width / texture.width, textureCoords.height / texture.height);

		float allPads = pad.x + pad.z;
		float allPadsY = pad.y + pad.w;
		
		float newWidth = textureCoords.width + allPads ;
		float newHeight = textureCoords.height + allPadsY;

		float widthMult = position.width / newWidth;
		float heightMult = position.height / newHeight;

		position.x += pad.x * widthMult;
		position.y += pad.y * heightMult;
		position.width -= allPads * widthMult;
		position.height -= allPadsY * heightMult;

		GUI.DrawTextureWithTexCoords(position, texture, rect);
	}
}
