using UnityEngine;



/// <summary>
/// Snaps every live particle onto the target each frame, so the effect stays pinned to a moving
/// object.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class PartModule_BindPositionToTarget : MonoBehaviour
{
    public delegate Vector3 GetTargetDelegate();

    public Transform Target;
    public GetTargetDelegate GetTarget;

    /// <summary>
    /// Returns the target's world position; used only when Target
    /// is set before Awake.
    /// </summary>
    Vector3 GetTargetDef()      { return Target.position; }

    void Awake()
    {
        if (Target != null)
        {
            GetTarget = GetTargetDef;
        }
    }

    void Update()
    {
        ProcessUpdate(Time.deltaTime);
    }

    void ProcessUpdate(float deltaTime)
    {
        if (GetComponent<ParticleSystem>().isPlaying)
        {
            // GetTarget must be assigned by Awake or by the caller before playback, or this call
            // throws.
            var targetPos           = GetTarget();

            if( GetComponent<ParticleSystem>().simulationSpace == ParticleSystemSimulationSpace.Local )
            {
                // The world-space target point is converted to local space here when the system
                // simulates in Local space.
                targetPos           = transform.worldToLocalMatrix.MultiplyPoint(targetPos);
            }

            ParticleSystem.Particle[]   particles   = new ParticleSystem.Particle[GetComponent<ParticleSystem>().particleCount];
            GetComponent<ParticleSystem>().GetParticles(particles);

            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].position   = targetPos;
            }

            GetComponent<ParticleSystem>().SetParticles(particles, particles.Length);
        }
    }
}
