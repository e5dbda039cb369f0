using UnityEngine;

/*
 * This class plays collision sounds and skips repeated ones while rolling
 */
public class ComponentAudioRolling : ComponentAudio
{
	public string rollingSound = string.Empty;
	public int rollingSoundPriority = 0;

	private	bool	_isRolling = false;					// rolling could be playing softly (rolling over sand ball) or hard (rolling over iron)
	
	public const float rollingMinVelocity			= 0.01f;
	public const float rollingBasePitch				= 0.9f;
	public const float rollingPichtVelocityMultiplier= 0.01f;
	public const float rollingVolumeVelocityMultipier= 0.3f;
	public const float rollingMaximalPitch			= 1.0f;
	public const float rollingFadingOut				= 0.1f;

	public const float	rollingIgnoreCollisionsAngle = 0.4f;	// 0.4 rad = 23 deg
	private		int	_collisionActiveSmooth = 0;
	private	float	_previousCollisionCosinus = 0.0f;		// x component

	private Rigidbody _thisRigidbody;

	public override void Awake()
	{
		base.Awake();
		_thisRigidbody = this.GetComponent<Rigidbody>();
	}

	private void PlayRollingSound()
	{
		_isRolling = false;

		if( _collisionActiveSmooth > 0 && _thisRigidbody )
		{
			if( _thisRigidbody.angularVelocity.magnitude > rollingMinVelocity )
			{
			}
		}
	}


	protected override bool PlayCollisionSound( GameObject collider, Vector3 normal, float velocity )
	{
		bool notMultipleCollision = true;
		// While rolling, a new collision plays only if its normal's x component differs from the
		// last by more than rollingIgnoreCollisionsAngle, so steady contact along one surface
		// stays silent.
		if( _isRolling ) // only soft rolling is to be ignored
		{
			notMultipleCollision = false;
		 	float currentCollisionCosinus = normal.x; // assuming this is running in 2D here
			if( Mathf.Abs( _previousCollisionCosinus -currentCollisionCosinus ) > rollingIgnoreCollisionsAngle )
			{
				notMultipleCollision = true;
			}
			_previousCollisionCosinus = currentCollisionCosinus;
		}

		if( notMultipleCollision == true )
		{
			// Volume grows linearly with impact speed, e.g. velocity 10 gives 0.5 before the
			// multiplier; no clamp is applied here.
			float volume = velocity /20;
			if( CalculatePriority( collider ) )
			{
				return StopAndPlay( PlaybackPositioning.PARENT_POSITON, _thisTransform, collisionSound, volume *_volumeMultiplier );
			}
		}
		return false;
	}


	private void OnCollisionStay( Collision collision )
	{
		if( Singleton.TimeMachine.timeScale == 0.0f )
		{
			return;
		}

		// Keeps the collision counted as active for five more Update frames after contact, so
		// brief gaps in OnCollisionStay do not end it at once.
		_collisionActiveSmooth = 5;

		if( _isRolling ) // get collision angle for some clever collision sounds
		{
			// Only the last contact's normal is used; with a single contact pointIndex is 0 and
			// the stored angle is left unchanged.
			int pointIndex = collision.contacts.Length -1;
			if( 0 < pointIndex )
			{
				_previousCollisionCosinus = collision.contacts[ pointIndex ].normal.x;
			}
		}
	}

	private void Update()
	{
		PlayRollingSound();

		// Counts the smoothing window down by one per frame until it reaches zero.
		if( _collisionActiveSmooth > 0 )
		{
			_collisionActiveSmooth--;
		}
	}
}
