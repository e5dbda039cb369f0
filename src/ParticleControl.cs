/*
 * Controls every ParticleSystem on this object and its children as one effect: play at a given
 * speed, stop, or simulate, collecting the systems lazily on first use. Listeners hear START, STOP
 * and DESTROY through OnParticleStateChange. When destroy-after-playing is set, Update removes the
 * whole GameObject once no system reports playing, raising DESTROY first. Optionally it also turns
 * the object about z to face its direction of travel.
 */
using UnityEngine;

public class ParticleControl : MonoBehaviour
{
    public ParticleManager.ParticleType particleType;
    public bool applyRotation = false;
    public float fAngleCorrection = 0;
    public bool playAfterInit = false;

    public delegate void ParticleStateEvent(ParticleStateEnum state);
    /// <summary>
    /// The default is a no-op, so the calls below need no null check.
    /// </summary>
    public ParticleStateEvent OnParticleStateChange = (state) => { return; };

    public enum ParticleStateEnum
    {
        START,
        STOP,
        DESTROY
    }

    /// <summary>
    /// Collected once in Init, so child systems added later are not controlled.
    /// </summary>
    ParticleSystem[] particles = null;
    bool _bInitialized = false;
    const float fMoveEpsilon = 0.001f;
    bool _bDestroyAfterPlaying = false;
    Vector3 v3PrevPosition = Vector3.zero;

    void Start()
    {
        // Play, Simulate or Stop may already have run Init before Start.
        if (!_bInitialized)
            Init();

        if (playAfterInit)
            Play();
    }

    void Init()
    {
        particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        v3PrevPosition = gameObject.transform.position;
        _bInitialized = true;
    }

    void Update()
    {
        if (applyRotation)
        {
            Vector3 delta = gameObject.transform.position - v3PrevPosition;
            // Only x and y movement counts. Steps of 0.001 or less keep the current rotation, so a
            // standing or jittering object does not snap around.
            if (Mathf.Abs(delta.x) > fMoveEpsilon || Mathf.Abs(delta.y) > fMoveEpsilon)
            {
                // LookRotation aims along the movement; the next line keeps only its x Euler
                // angle, which ToEuler returns in radians, converting it to degrees, negating it
                // as a z rotation and adding fAngleCorrection.
                gameObject.transform.rotation = Quaternion.LookRotation(delta);
                gameObject.transform.rotation = Quaternion.Euler(0, 0, -gameObject.transform.localRotation.ToEuler().x * Mathf.Rad2Deg + fAngleCorrection);
            }
            // Refreshed every frame, even below the threshold, so slow drift never adds up into a
            // turn.
            v3PrevPosition = gameObject.transform.position;
        }

        if (_bDestroyAfterPlaying)
            if (!IsPlaying())
            {
                // DESTROY is raised before Destroy, while the GameObject is still intact for
                // listeners.
                OnParticleStateChange(ParticleStateEnum.DESTROY);
                Destroy(gameObject);
            }
    }

    public void Play(float playbackSpeed = 1f, bool destroyAfterPlaying = false)
    {
        if (!_bInitialized)
            Init();

        foreach (ParticleSystem particle in particles)
        {
            particle.playbackSpeed = playbackSpeed;
            particle.Play();
        }
        // With the default of false, a plain Play cancels a destroy scheduled by an earlier Stop.
        _bDestroyAfterPlaying = destroyAfterPlaying;

        OnParticleStateChange(ParticleStateEnum.START);
    }

    public void Simulate(float fSimulateT)
    {
        if (!_bInitialized)
            Init();

        foreach (ParticleSystem particle in particles)
        {
            particle.Simulate(fSimulateT);
        }
    }

    /// <summary>
    /// With the default of true, stopping schedules destruction of the GameObject once every system
    /// has finished.
    /// </summary>
    public void Stop(bool destroyAfterPlaying = true)
    {
        if (!_bInitialized)
            Init();

        foreach (ParticleSystem particle in particles)
            particle.Stop();

        _bDestroyAfterPlaying = destroyAfterPlaying;

        OnParticleStateChange(ParticleStateEnum.STOP);
    }

    public bool IsPlaying()
    {
        // Before Init no systems have been collected, so this reports not playing.
        if (!_bInitialized)
            return false;

        foreach (ParticleSystem particle in particles)
        {
            if (particle.isPlaying)
                return true;
        }

        return false;
    }
}
