/*
 * Flies a star from the world origin to a star icon. Init shows the trace star, records its start
 * and end, pulses it and waits for the pulse to peak. Update then runs a one-second flight on real
 * time. At the end the icon is switched to "star01" and pulsed, and the trace star is hidden.
 */
using UnityEngine;

/// <summary>
/// This script controls handles animation for stars that are inside object with prefab FlyingStar
/// </summary>
public class FlyingStarControl : BaseControl
{
	public AnimationCurve traceProgress;
	public GameObject traceStar;

	private Vector3 endPosition;
	private Vector3 startPosition;
	private Vector3 endStarScale;
	private bool _bStartFlying = false;
	private float time = 0.0f;

	private GameObject starsContainerReference;

	#region Core MonoBehaviour implementation
	protected override void Start ()
	{
		base.Start ();
		// The trace star stays hidden until Init shows it.
		traceStar.GetComponent<BaseControl>().Activate( false );
	}

	protected override void Update ()
	{
		base.Update();

		if (_bStartFlying == true)
		{
			time += Singleton.TimeMachine.deltaTimeReal;

			if(time < 1)
			{
				Vector3 worldPosition = Vector3.Lerp(startPosition, endPosition, traceProgress.Evaluate(time));
				traceStar.transform.position = worldPosition;

				// Scale is lerped by raw time rather than by the curve, so it changes linearly
				// while the position follows traceProgress.
				traceStar.GetComponent<tk2dSprite>().scale = Vector3.Lerp(Vector3.one, endStarScale, time);
			}
			else
			{
				_bStartFlying = false;
				time = 0.0f;

				Usefull.Sprite.ChangeSprite(starsContainerReference, "star01", string.Empty);
				ShakeIco(0.15f);
				traceStar.GetComponent<BaseControl>().Activate( false );
			}
		}
	}
	#endregion

	#region External methods
	public void Init(GameObject StarIconRef)
	{
		traceStar.GetComponent<BaseControl>().Activate( true );
		starsContainerReference = StarIconRef;

		 // The target takes the icon's X and Y but this object's Z, so the flight stays in one
		 // depth plane.
		 endPosition = new Vector3(StarIconRef.transform.position.x, 
		                                       StarIconRef.transform.position.y, 
		                                       transform.position.z);

		startPosition = Vector3.zero;
		startPosition.z = transform.position.z;
		
		traceStar.transform.position = startPosition;		
		traceStar.transform.localScale = new Vector3( 1f, 1f, 1f );

		// The flight ends at the icon's sprite scale, so the trace star grows or shrinks to match
		// the icon.
		endStarScale = starsContainerReference.GetComponent<tk2dSprite>().scale;

		traceStar.GetComponent<PulseBehaviour>().PulseOnce();
		// The flight starts only from this callback, once the pulse reaches its maximum scale.
		traceStar.GetComponent<PulseBehaviour>().OnPulseMaxScaleReached += OnPulseMaxScaleReached;

		SoundManager.PlaySFX("fxGameBattleStarWin", true);
	}

	private void OnPulseMaxScaleReached(GameObject go)
	{
		_bStartFlying = true;
	}

	public void ShakeIco(float pulseT)
	{
		// The pulse time is halved, so the 0.15 passed from Update becomes 0.075.
		starsContainerReference.GetComponent<PulseBehaviour>().pulseTime = pulseT / 2;
		starsContainerReference.GetComponent<PulseBehaviour>().PulseOnce();
	}

	#endregion
}
