/*
 * Fills one row of a projectile list with the projectile's sprite, level and stored amount. The
 * sprite comes from a projectile data record built with amount 1 and the current player's
 * credential id.
 */
using UnityEngine;

public class NotificationProjectileElementControl : MonoBehaviour
{
	public tk2dSprite projectileIco;

	public TextFieldExtension projectileLevel;

	public TextFieldExtension projectileNumber;

	public NotificationProjectileElementControl()
	{
	}

	public void SetProjectile(PlayerJSONProfile.CastleData.AmmoStoredData projectile)
	{
		ProjectileManager.BaseProjectileData baseProjectileData = new ProjectileManager.BaseProjectileData(projectile.projectileId, 1, projectile.projectileLevel, Singleton.DataManager.Credentials.Id);
		this.projectileIco.SetSprite(baseProjectileData.SpriteId);
		this.projectileLevel.SetTextOnLabel(projectile.projectileLevel.ToString(), true, false, false, false);
		this.projectileNumber.SetTextOnLabel(projectile.projectileAmount.ToString(), true, false, false, false);
	}
}
