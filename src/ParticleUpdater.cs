/*
 * Advances a particle system by hand each frame using the TimeMachine's real delta time. A
 * non-looping system stops and rewinds once its accumulated play time exceeds startLifetime.
 */
using UnityEngine;

public class ParticleUpdater : MonoBehaviour
{
    private ParticleSystem _particleSystem;

    private float _playTime = 0;

    void Awake()
    {
        _particleSystem = this.GetComponent<ParticleSystem>();
    }

    void OnEnable()
    {
        // Restart is true here, so enabling replays the effect from its beginning.
        _particleSystem.Simulate(Singleton.TimeMachine.deltaTimeReal, false, true);
    }

    void Start()
    {
        _playTime = 0;
    }

    void Update()
    {
        if (!_particleSystem.loop && _playTime > _particleSystem.startLifetime)
        {
            _particleSystem.Stop();
            _particleSystem.time = 0;
            _playTime = 0;
            //тут можно было бы остановить обновление таймера, но мы наследуемся от MonoBehaviour, а не от Singleton
        }
        else
        {
            _particleSystem.Simulate(Singleton.TimeMachine.deltaTimeReal, false, false);
            _playTime += Singleton.TimeMachine.deltaTimeReal;
        }
    }
}
