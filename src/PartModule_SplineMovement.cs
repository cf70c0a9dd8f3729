/*
 * Flies coin particles along a cubic Bezier curve from each particle's spawn point to a target
 * with eased timing. Each frame it compares the particle count with the previous frame, and a drop
 * calls CoinReachBar. After the first frame with particles, an empty system raises OnFinished;
 * before that nothing moves. The spawn point is kept in the particle's axisOfRotation, written
 * while its lifetime still equals its start lifetime.
 */
using System;
using ALNOMEX;
using UnityEngine;



[RequireComponent(typeof(ParticleSystem))]
public class PartModule_SplineMovement : MonoBehaviour
{
    public delegate Vector3 GetTargetDelegate();
    public delegate void CoinReachBarDelegate();

	public Texture2D tex;
    public Transform Target;
    public GetTargetDelegate GetTarget;
    public CoinReachBarDelegate CoinReachBar;
    public event Action <PartModule_SplineMovement>  OnFinished;

    /// <summary>
    /// Becomes 1 on the first frame with particles and is never reset, so OnFinished fires on every
    /// later frame in which the system is empty.
    /// </summary>
    int initTrigger;
    int particlesCount;

    void RaiseEvent_OnFinished()
    {
        if( OnFinished != null ) OnFinished(this);
    }

    Vector3 p0, p1, p2, p3;


    coinEffect_00 parent {
        get {
            return transform.GetComponentInParent<coinEffect_00>();
        }
    }

    Vector3 GetTargetDef()      { return Target.position; }

    void Awake()
    {
        if (Target != null)
        {
            GetTarget   = GetTargetDef;
        }

    }

    void Update()
    {
        ProcessUpdate(Time.deltaTime);
    }

    void ProcessUpdate(float deltaTime)
    {
        // Makes one call per frame however many particles vanished.
        if( particlesCount > GetComponent<ParticleSystem>().particleCount ) {
            if( CoinReachBar != null )
                    CoinReachBar();
        }

        particlesCount      = GetComponent<ParticleSystem>().particleCount;
        if( initTrigger == 0 && particlesCount > 0 ) {
            initTrigger = 1;
        }

        if( initTrigger != 0 ) {
            if (particlesCount == 0) {
                RaiseEvent_OnFinished();
            }
            else {
                var targetPos           = GetTarget();

                if(parent.gameObject == null) {
                    return;
                }

                if (GetComponent<ParticleSystem>().simulationSpace == ParticleSystemSimulationSpace.Local)
                {
                    targetPos = transform.worldToLocalMatrix.MultiplyPoint(targetPos);
                }

                ParticleSystem.Particle[]   particles   = new ParticleSystem.Particle[particlesCount];
                GetComponent<ParticleSystem>().GetParticles(particles);

                for (int i = 0; i < particles.Length; i++)
                {
                    if (particles[i].lifetime == particles[i].startLifetime)
                    {
                        particles[i].axisOfRotation = particles[i].position;
                    }

                    var   remainingLifetime                 = particles[i].lifetime;
                    var   elapsed                           = particles[i].startLifetime - remainingLifetime;
                    // Progress includes this frame's step. For example, a start lifetime of 1 s
                    // with 0.4 s left and a 0.1 s frame gives 0.7.
                    var   progress                          = (elapsed + deltaTime) / particles[i].startLifetime;
                    var   t                                 = AqUtils.EaseOut(0, 1, progress, 1.5f);

                    // The control points are the spawn point, the spawn point raised 0.5 along z,
                    // the target shifted 0.5 along x toward the particle's side, and the target.
                    p0      = particles[i].axisOfRotation;
                    p1      = particles[i].axisOfRotation + new Vector3(0f, 0f, 0.5f);
                    p2      = targetPos - new Vector3(0.5f, 0f, 0f) * Mathf.Sign( targetPos.x - particles[i].position.x );
                    p3      = targetPos;

                    var newPos                              = BPoint(t, p0, p1, p2, p3);

                    particles[i].position                   = newPos;
                }

                GetComponent<ParticleSystem>().SetParticles(particles, particles.Length);
            }
        }
    }

    /// <summary>
    /// For a cubic Bezier, t=0 gives p0, t=1 gives p3, and t=0.5 gives (p0+3p1+3p2+p3)/8.
    /// </summary>
    Vector3 BPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        var   t1        = 1f - t;
        var   tt        = t * t;
        var   t1t1      = t1 * t1;
        var   t1t1t1    = t1t1 * t1;
        var   ttt       = tt * t;

        var   point     = t1t1t1 * p0 + 3f * t1t1 * t * p1 + 3f * t1 * tt * p2 + ttt * p3;
        return point;
    }
}
