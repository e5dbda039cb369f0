/*
 * Jitters the object's local position and z rotation at random around where it stood when shaking
 * started, for shakeTime seconds of real time, then puts it back. The jitter range is scaled by
 * shakeProgress sampled at normalized time 0 to 1, or stays at full range when no curve is set.
 */
using UnityEngine;

public class ShakePositionBehaviour : MonoBehaviour
{
	//Speed of shaking
	public float shakeTime = 1.0f;

	//The magnitude of shaking
	public float shakeForce = 25;

	//The magnitude of rotating
	public float rotateForce = 0.05f;


	public AnimationCurve shakeProgress = null;
	
	private bool _bShake;
	
	private float _fTimeCounter;
	private Vector3 _v3StartPosition = Vector3.zero;
	
	
	private void Start()
	{
		_bShake = false;
		_fTimeCounter = 0;
	}
	
	public void EnableShaking(bool bEnable)
	{
		if(bEnable)
		{
			_bShake = true;
			// The start position is captured only on enable; disabling returns the object here and
			// zeroes its rotation.
			_v3StartPosition = gameObject.transform.localPosition;
		}
		else
		{
			Usefull.SetLocalPosition(gameObject.transform, _v3StartPosition);
			gameObject.transform.localRotation = Quaternion.Euler(0,0,0);
			_bShake = false;
		}
		
		_fTimeCounter = 0.0f;
	}
	
	private void Update()
	{
		if(_bShake)
		{
			_fTimeCounter+= Singleton.TimeMachine.deltaTimeReal / shakeTime;
			
			// The last frame still applies a jitter at time 1, and then the EnableShaking(false)
			// call below restores position and rotation.
			if(_fTimeCounter > 1.0f)
			{
				_fTimeCounter = 1.0f;
				_bShake = false;
			}

			float progress = 1f;

			if(shakeProgress != null)
			{
				progress = shakeProgress.Evaluate(_fTimeCounter);
			}

			// Example: a shakeForce of 25 and a curve value of 0.4 give offsets between -10 and 10
			// on each axis.
			float fShakeRandomX = MathUtils.Random.Range( -shakeForce * progress, shakeForce * progress );
			float fShakeRandomY = MathUtils.Random.Range( -shakeForce * progress, shakeForce * progress );
			
			Usefull.SetLocalPosition(gameObject.transform, _v3StartPosition + new Vector3(fShakeRandomX, fShakeRandomY));

			float fRotateForce = MathUtils.Random.Range(-rotateForce * progress, rotateForce * progress);

			gameObject.transform.localRotation= Quaternion.Euler(0,0,fRotateForce);

			if(_bShake == false)
			{
				EnableShaking(false);
			}
		}
	}
}
