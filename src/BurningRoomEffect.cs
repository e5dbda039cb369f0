/*
 * Runs a self-destroying fire effect that starts only when SetLifeTime is called. It starts a
 * looping fire sound and fades the graphic in, then grows the sprite from a random small scale to
 * a random larger one over two seconds. Near the end of its lifetime it fades the sound and
 * graphic out and shrinks the sprite back, then destroys the object. Update does nothing until
 * SetLifeTime sets _init, and the hideInit and deleteInit flags let the fade-out and the destroy
 * each start once.
 */
using System;
using UnityEngine;

public class BurningRoomEffect : MonoBehaviour {
    private float fadeTime = 1.0f;
    private float lifeTime;
    private float timeStamp;
    private bool _init = false;
    private float initScale;
    private float maxScale;
    private bool hideInit = false;
    private bool deleteInit = false;
    private bool grow = false;
    private float time = 0;
    private AudioSource fireSound;
	
    void Update ()
    {
        if (_init)
        {
            // The fade-out starts fadeTime before the end of the lifetime; with lifeTime 5 and
            // fadeTime 1 it starts 4 seconds after SetLifeTime.
            if ((UnityEngine.Time.time - timeStamp) > (lifeTime - fadeTime) && !hideInit)
            {
                hideInit = true;
                if (fireSound != null)
                    SoundManager.CrossOut(1.0f, fireSound, null);
                gameObject.GetComponent<BaseGraphicControl>().Hide(fadeTime);
            }
            if ((UnityEngine.Time.time - timeStamp) > lifeTime && !deleteInit)
            {
                deleteInit = true;
                UnityEngine.Object.Destroy(gameObject);
            }
            if(grow)
            {
                time += Singleton.TimeMachine.deltaTimeReal;
                if(time < 2.0f)
                {
                    gameObject.GetComponent<tk2dSprite>().scale = Vector3.Lerp(new Vector3(initScale, initScale), new Vector3(maxScale, maxScale), time / 2.0f);
                }
                else
                {
                    grow = false;
                    time = 0;
                }
            }
             // Growing and shrinking share the time counter; growth resets it to zero when it
             // ends, so the shrink then runs from zero over one second of real time.
             if (hideInit)
            {
                time += Singleton.TimeMachine.deltaTimeReal;
                if (time < 1.0f )
                {
                    gameObject.GetComponent<tk2dSprite>().scale = Vector3.Lerp(new Vector3(maxScale, maxScale), new Vector3(initScale, initScale), time);
                }
            }
        }
    }

    public void SetLifeTime(float value)
    {
        lifeTime = value;
        // Caps the fade at the lifetime, so lifeTime - fadeTime in Update never goes below zero; a
        // lifetime of 0.5 gives a 0.5 second fade.
        fadeTime = Mathf.Min(fadeTime, lifeTime);
        timeStamp = UnityEngine.Time.time;
        initScale = MathUtils.Random.Range(0.3f, 0.5f);
        maxScale = MathUtils.Random.Range(1.0f, 1.5f);
        _init = true;
        grow = true;
        gameObject.GetComponent<tk2dSprite>().scale = new Vector3(initScale, initScale);
        gameObject.GetComponent<BaseGraphicControl>().Show(fadeTime);

        fireSound = SoundManager.PlayCappedSFX("fxGameDestroRoomFire", "destructionFire", true, float.MaxValue, float.MaxValue, default(Vector3));
    }

    /// <summary>
    /// Stops the looping fire sound when the object goes away, including before the crossfade
    /// started by the fade-out has finished.
    /// </summary>
    protected void OnDestroy()
    {
        if (fireSound != null)
            fireSound.Stop();
    }
}
