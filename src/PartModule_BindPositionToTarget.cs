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
    /// Converts the target's world position into this object's local space; used only when Target
    /// is set before Awake.
    /// </summary>
    Vector3 GetTargetDef()      { return transform.worldToLocalMatrix.MultiplyPoint(Target.position); }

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
                // The target point is converted a second time here when the system simulates in
                // Local space.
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
