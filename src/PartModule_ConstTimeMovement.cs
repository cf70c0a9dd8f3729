/*
 * Steers each live particle toward a target so it arrives as its lifetime ends. OnFinished is
 * raised on every frame in which under a frame of duration remains and no particles are alive.
 * Awake sets GetTarget to read Target's position only if Target is assigned; otherwise a caller
 * must set GetTarget.
 */
using System;
using UnityEngine;



[RequireComponent(typeof(ParticleSystem))]
public class PartModule_ConstTimeMovement : MonoBehaviour
{
    public delegate Vector3 GetTargetDelegate();

    public Transform Target;
    public GetTargetDelegate GetTarget;
    public event Action <PartModule_ConstTimeMovement>          OnFinished;
    void RaiseEvent_OnFinished()
    {
        if( OnFinished != null ) OnFinished(this);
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
        var particleCount       = GetComponent<ParticleSystem>().particleCount;

        if( GetComponent<ParticleSystem>().duration - GetComponent<ParticleSystem>().time <= deltaTime &&
            particleCount == 0 )
        {
            RaiseEvent_OnFinished();
        }
        else
        {
            var targetPos           = GetTarget();

            if( GetComponent<ParticleSystem>().simulationSpace == ParticleSystemSimulationSpace.Local )
            {
                targetPos           = transform.worldToLocalMatrix.MultiplyPoint(targetPos);
            }

            ParticleSystem.Particle[]   particles   = new ParticleSystem.Particle[particleCount];
            GetComponent<ParticleSystem>().GetParticles(particles);

            for (int i = 0; i < particles.Length; i++)
            {
                // A particle with at most one frame of life left snaps onto the target.
                if (particles[i].lifetime <= deltaTime)
                {
                    particles[i].position   = targetPos;
                }
                else
                {
                    // Moves by the remaining distance divided by the frames left. For example, 10
                    // units away with 0.5 s left at 0.1 s per frame moves 2 units.
                    var delta1  = (targetPos - particles[i].position) / ( particles[i].lifetime / deltaTime );

                    particles[i].position += delta1;
                }
            }

            GetComponent<ParticleSystem>().SetParticles(particles, particles.Length);
        }
    }
}
