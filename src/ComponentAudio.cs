/*
 * Plays collision sounds for a physics object, with volume scaled by impact speed and by a
 * multiplier limited to 0.5–1.5 that follows the object's scale. Only DYNAMIC objects play, and
 * between two DYNAMIC objects the one with higher collisionSoundPriority wins. Sounds are skipped
 * while the object has a renderer that is not visible.
 */
using UnityEngine;

public class ComponentAudio : MonoBehaviour
{
	public enum AudioGroup
	{
		NEUTRAL,
		STATIC,
		DYNAMIC
	}

	public enum PlaybackPositioning
	{
		PARENT_POSITON,
		PRESET_POSITION
	}

	protected enum ActionSoundState
	{
		UNKNOWN,
		EXIST,
		NOT_EXIST
	}

	public AudioGroup Group;

	public string collisionSound = string.Empty;

	public int collisionSoundPriority;

	public string desctructionSound = string.Empty;

	public int desctructionSoundPriority;

	protected Renderer _thisRenderer;

	protected Transform _thisTransform;

	protected float _volumeMultiplier = 1f;

	public const float maxVolumeVelocity = 20f;

	/// <summary>
	/// Squared speed threshold: impacts slower than 3 units per second make no sound.
	/// </summary>
	public const float sqrNoSoundVelocity = 9f;

	protected Vector3 _minScale;

	protected float _scaleSpan = -1f;

	private int _connectedSounds;

	public float VolumeMultiplier
	{
		get
		{
			return _volumeMultiplier;
		}
		set
		{
			_volumeMultiplier = value;
			if (_volumeMultiplier > 1.5f)
			{
				_volumeMultiplier = 1.5f;
			}
			if (_volumeMultiplier < 0.5f)
			{
				_volumeMultiplier = 0.5f;
			}
		}
	}

	public int ConnectedSounds
	{
		get
		{
			return _connectedSounds;
		}
		set
		{
			_connectedSounds = value;
		}
	}

	public virtual void Awake()
	{
		_thisRenderer = GetComponent<Renderer>();
		_thisTransform = base.transform;
	}

	private void Start()
	{
		// Collision callbacks still reach a disabled MonoBehaviour, so this does not silence
		// OnCollisionEnter.
		base.enabled = false;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (null != _thisRenderer && !_thisRenderer.isVisible)
		{
			return;
		}
		if (collision.relativeVelocity.sqrMagnitude < sqrNoSoundVelocity)
		{
			return;
		}
		if (collisionSound == string.Empty)
		{
			return;
		}
		ContactPoint[] contacts = collision.contacts;
		// Contacts are tried in order until one reports that a sound played.
		foreach (ContactPoint contactPoint in contacts)
		{
			if (PlayCollisionSound(contactPoint.otherCollider.transform.root.gameObject, contactPoint.normal, collision.relativeVelocity.magnitude))
			{
				break;
			}
		}
	}

	protected virtual bool PlayCollisionSound(GameObject collider, Vector3 normal, float velocity)
	{
		// Volume is speed over 20, e.g. speed 10 with multiplier 1.2 gives 0.5 * 1.2 = 0.6; speeds
		// above 20 give more than 1.
		float num = velocity / maxVolumeVelocity;
		if (CalculatePriority(collider))
		{
			return StopAndPlay(PlaybackPositioning.PARENT_POSITON, base.gameObject.transform, collisionSound, num * _volumeMultiplier);
		}
		return false;
	}

	private void onManipulatorScale(Vector3 newScale)
	{
		// -1 marks the span as not yet computed; it is read once from the object's minimum and
		// maximum scale.
		if (_scaleSpan == -1f)
		{
			_minScale = Singleton.DataViewer.Properties.GetObjectMinimumScale(base.gameObject);
			Vector3 objectMaximumScale = Singleton.DataViewer.Properties.GetObjectMaximumScale(base.gameObject);
			_scaleSpan = objectMaximumScale.x - _minScale.x;
		}
		float num = newScale.x - _minScale.x;
		num /= _scaleSpan;
		// E.g. minimum x scale 1, maximum 3 and new scale 2 give 0.5 + 0.5 = 1.0, and the setter
		// clamps the result to 0.5–1.5.
		VolumeMultiplier = 0.5f + num;
	}

	protected bool CalculatePriority(GameObject otherGameObject)
	{
		if (Group == AudioGroup.DYNAMIC)
		{
			ComponentAudio component = otherGameObject.GetComponent<ComponentAudio>();
			// Ties do not yield, so two DYNAMIC objects with equal priority both play.
			if (component != null && component.Group == AudioGroup.DYNAMIC && component.collisionSoundPriority > collisionSoundPriority)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	protected bool StopAndPlay(PlaybackPositioning positioning, Transform parent, string soundUid, float volume)
	{
		return false;
	}

	public void ItemDestroyed()
	{
		// Plays only if a destruction sound is set and the object has no renderer or a visible
		// one.
		if (!(desctructionSound == string.Empty) && (!(null != _thisRenderer) || _thisRenderer.isVisible))
		{
			StopAndPlay(PlaybackPositioning.PRESET_POSITION, base.gameObject.transform, desctructionSound, 1f * _volumeMultiplier);
		}
	}
}
