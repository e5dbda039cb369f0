/*
 * Freezes a room tile for a set time. BeginEffect plays particles and a sound, swaps the owner's
 * damage multiplier for its own, and disables the battle room on the owner's parent. Update fades
 * the sprite's alpha along maskScale over the duration using scaled time. Once the duration has
 * passed, EndEffect reactivates the room, restores the multiplier and destroys the effect object.
 */
using UnityEngine;

public class FreezeEffect : BaseRoomTileEffect
{
	// Public properties to emulate constructor.
	public AnimationCurve maskScale;
	public float fDurationEffect = 5;
	public float fDamageMultiplier = 5.0f;

	public GameObject freezeParticles;


	// Private fields and properties
	float							_fElapsedTime = 0;
	/// <summary>
	/// The owner's multiplier from before the effect, put back by EndEffect.
	/// </summary>
	float							fOldDamageMultiplier = 0;
	BaseRoomTile					_effectOwner;

	// Update is called once per frame
	public override void	Update ()
	{
		base.Update();
		
		_fElapsedTime += Time.deltaTime;
		
		// The curve is sampled by the fraction of the duration elapsed: 2.5 seconds of 5 samples
		// it at 0.5.
		float f = maskScale.Evaluate(_fElapsedTime / fDurationEffect);
		
		GetComponent<tk2dSprite>().color = new Color(1, 1, 1, f);
		
		// ------------------------
		if (fDurationEffect < _fElapsedTime)
		{
			EndEffect(_effectOwner);
		}
	}

	public override void BeginEffect(BaseRoomTile owner)
	{
		base.BeginEffect(owner);
		
		if (freezeParticles != null && 
			freezeParticles.GetComponent<ParticleControl>() != null)
		{
			freezeParticles.GetComponent<ParticleControl>().Play(1, false);
		}
		
		SoundManager.PlaySFX(SoundManager.Load("fxGameDestroRoomFreeze"), true, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		
		//Урон
		fOldDamageMultiplier = owner.fDamageMultiplier;
		owner.fDamageMultiplier = fDamageMultiplier;
		
		_effectOwner = owner;

		//замораживаем
		BaseRoomBattle b = owner.transform.parent.GetComponent<BaseRoomBattle>();
		// Without a battle room parent the effect ends at once, which restores the damage
		// multiplier set above.
		if (b != null)
		{
			b.DisableRoom();
		}
		else
		{
			EndEffect(owner);
		}
	}

	public override void EndEffect(BaseRoomTile owner)
	{
		base.EndEffect(owner);
		
		//размораживаем
		BaseRoomBattle b = owner.transform.parent.GetComponent<BaseRoomBattle>();
		if (b != null)
		{
			b.ActivateRoom();
		}
		
		//Урон
		owner.fDamageMultiplier = fOldDamageMultiplier;
		
		//Убрали эффект
		MonoBehaviour.DestroyObject(gameObject);

	}
	
	
	/// <summary>
	/// Must run before BeginEffect for the new multiplier to be applied to the owner.
	/// </summary>
	public void SetParams(float duration, float damageMultiplier)
	{
		fDurationEffect = duration;
		fDamageMultiplier = damageMultiplier;
	}


}
