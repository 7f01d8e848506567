using UnityEngine;

/// <summary>
/// Follows a projectile toward its target from just behind and above it, and slows game time by a
/// curve as impact nears.
/// </summary>
public class MissileCam : CameraBase 
{
    public float m_zOffset = 2f;
    public float m_yOffset = 1f;
    public ProjectileBase m_projectileToTrack;
    Vector3 m_collisionPosition;
    Transform m_target;
    float m_bulletTimeBegins;
    float m_TimeTillImpact;
    public AnimationCurve m_bulletTimeCurve;
    float m_bulletTimeScale;
    /// <summary>
    /// Starts negative so IsActive is false until SetMissileCam arms it.
    /// </summary>
    float m_bulletLifeTime = -1f;
    public float m_timeAfterImpact = 4f;
    bool m_begin;
    float m_height;

    public float bulletLifeTime { get { return m_bulletLifeTime; } set { m_bulletLifeTime = value; } }

    public float timeTillImpact { get { return m_TimeTillImpact; } set { m_TimeTillImpact = value; } }

    public bool IsActive()
    {
        // Needs a live projectile, a target and time left, so it turns false once the projectile
        // is dropped after collision.
        return m_projectileToTrack && m_target != null && m_bulletLifeTime >= 0;
    }

    public void SetMissileCam(ProjectileBase projectileToTrack, Transform projectileTarget, float timeTillImpact, float bulletTimeStart, float bulletTimeScale = 1f)
    {
        // Nothing is armed or pushed unless both projectile and target exist.
        if (projectileToTrack && projectileTarget)
        {
            // The camera outlives the impact, e.g. 3s to impact plus 4s after gives 7s of life.
            m_bulletLifeTime = timeTillImpact + m_timeAfterImpact;
            m_TimeTillImpact = timeTillImpact;
            m_projectileToTrack = projectileToTrack;
            m_target = projectileTarget;

            m_bulletTimeBegins = bulletTimeStart;
            m_bulletTimeScale = bulletTimeScale;

            CameraManager.Instance.PushCamera(this);
            // Makes the next update take the current height as the floor for the climb-only
            // smoothing.
            m_begin = true;
        }
    }

    public override void CameraUpdate()
    {
        // The same countdown is the fallback exit, so the camera always leaves even if nothing
        // else clears it.
        m_bulletLifeTime -= TimingManager.gameDeltaTime;
        if (m_bulletLifeTime < 0f)
        {
            //Fallback action if something has gone wrong and i've forgotten to clear the missile cam.
            if (CameraManager.Instance.GetCurrentCamera() as MissileCam) //if this cam is the active camera, pop it
                CameraManager.Instance.PopCamera();

            // Time scale is set to normal before the references are dropped, so slow motion cannot
            // outlive the camera.
            TimingManager.SetTimeScale(1f, 0f); //always return time to normal
            m_projectileToTrack = null;
            m_target = null;
            BulletTimeEffects.Instance.ExitBulletTime();
        }
        else
        {
            // After detonation the last known position is kept, so the camera keeps framing the
            // impact point.
            if (m_projectileToTrack && !m_projectileToTrack.hasDetonated)
                m_collisionPosition = m_projectileToTrack.GetTransform().position;

            if(m_begin)
            {
                m_height = m_collisionPosition.y;
            }
            m_begin = false;

            // A dropping path is pulled 70% back toward the highest point seen, e.g. height 10 and
            // y 4 gives 8.2, so the camera dips less than the projectile.
            if (m_collisionPosition.y < m_height)
            {
                m_collisionPosition.y = (m_height - m_collisionPosition.y) * 0.7f + m_collisionPosition.y;
            }
            else 
            {
                m_height = m_collisionPosition.y;
            }

            
            // This reads m_target without a null check, so the target must outlive the camera's
            // life.
            Vector3 forward = (m_target.position - m_collisionPosition).normalized; //normalised vector between the target and the projectile
            // The offset points away from the target, so the camera sits behind the projectile
            // looking past it at the target.
            Vector3 offSet = (-forward * m_zOffset) + (Vector3.up * m_yOffset);
            Vector3 usePos = m_collisionPosition + offSet;
            Quaternion useRot = Quaternion.LookRotation(m_target.position - usePos); //look at where we're going.
            SetCameraPositionAndRotation(usePos, useRot);


            if (m_projectileToTrack)
            {
                // Time since slow motion began: negative until the remaining travel time drops
                // below m_bulletTimeBegins.
                float curTime = m_bulletTimeBegins - m_TimeTillImpact;
                // Measured before this decrement, so the curve lags one frame behind.
                m_TimeTillImpact -= TimingManager.gameDeltaTime;

                //in case something has gone awry, always explode the bullet if our travel time has gone below 0
                if (m_TimeTillImpact < 0f && !m_projectileToTrack.hasDetonated)
                    m_projectileToTrack.DestroyProjectile(false);

                if (!m_projectileToTrack.hasCollided && !m_projectileToTrack.hasDetonated)
                {
                    if (curTime > 0f)
                    {
                        // The curve input runs from 0 when slow motion starts to 1 at impact, e.g.
                        // begins 2s, 0.5s left gives 0.75.
                        float progress = m_bulletTimeCurve.Evaluate((curTime)/(m_bulletTimeBegins));
                        float timeScale = progress * m_bulletTimeScale;
                        TimingManager.SetTimeScale(timeScale, 0f);

                        // Effects start only when time is actually slowed and only once.
                        if (timeScale < 1f && !BulletTimeEffects.Instance.IsInBulletTime())
                            BulletTimeEffects.Instance.EnterBulletTime(true);

                    }
                }
                else //bullet has collided and can no longer be tracked.
                {
                    // Time resets on collision, not on camera exit, so the after-impact shot plays
                    // at normal speed.
                    BulletTimeEffects.Instance.ExitBulletTime();
                    TimingManager.SetTimeScale(1f, 0f);
                    m_projectileToTrack = null;
                    CameraManager.Instance.FlashScreen();

                }
            }
        }

        base.CameraUpdate();
    }
}
