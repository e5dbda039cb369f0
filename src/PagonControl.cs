/*
 * Shows a rank badge for a trophy count: a background and icon sprite chosen by tier, plus one to
 * three icons placed at slot positions for the rank within the tier. Ranks are grouped three per
 * tier, and SetPagon can be called again to refresh every part of the badge.
 */
using UnityEngine;

public class PagonControl : BaseControlContainer
{
	public GameObject pagonBackground;

	public GameObject ico1;

	public GameObject ico2;

	public GameObject ico3;

	public GameObject icoSlot1;

	public GameObject icoSlot2a;

	public GameObject icoSlot2b;

	public GameObject icoSlot3a;

	public GameObject icoSlot3b;

	public GameObject icoSlot3c;

	public PagonControl()
	{
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public void SetPagon(int iTrophies)
	{
		int playerRankByTrophies = Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(iTrophies);
		// Integer division happens before the float cast, so FloorToInt has nothing left to floor;
		// e.g. rank 5 gives tier 1 and position 1.
		int rankTier = Mathf.FloorToInt((float)((playerRankByTrophies - 1) / 3));
		int rankInTier = Mathf.FloorToInt((float)((playerRankByTrophies - 1) % 3));
		// Tier 1 selects "pagonBackground02" and "pagonIco02"; sprite numbers start at 01 for tier
		// 0.
		string spriteName = "pagonBackground" + string.Format("{0:00}", rankTier + 1);
		Usefull.Sprite.ChangeSprite(this.pagonBackground, spriteName, string.Empty);
		string icoSpriteName = "pagonIco" + string.Format("{0:00}", rankTier + 1);
		Usefull.Sprite.ChangeSprite(this.ico1, icoSpriteName, string.Empty);
		Usefull.Sprite.ChangeSprite(this.ico2, icoSpriteName, string.Empty);
		Usefull.Sprite.ChangeSprite(this.ico3, icoSpriteName, string.Empty);
		// Position 0 shows one icon, 1 shows two and 2 shows three, each at its own layout slot. A
		// rank below 1 gives a negative position, so no branch runs and the icons keep their
		// previous state.
		if (rankInTier == 0)
		{
			this.ico1.GetComponent<BaseControl>().Activate(true);
			this.ico2.GetComponent<BaseControl>().Activate(false);
			this.ico3.GetComponent<BaseControl>().Activate(false);
			Usefull.SetLocalPosition(this.ico1, this.icoSlot1.transform.localPosition);
		}
		else if (rankInTier == 1)
		{
			this.ico1.GetComponent<BaseControl>().Activate(true);
			this.ico2.GetComponent<BaseControl>().Activate(true);
			this.ico3.GetComponent<BaseControl>().Activate(false);
			Usefull.SetLocalPosition(this.ico1, this.icoSlot2a.transform.localPosition);
			Usefull.SetLocalPosition(this.ico2, this.icoSlot2b.transform.localPosition);
		}
		else if (rankInTier == 2)
		{
			this.ico1.GetComponent<BaseControl>().Activate(true);
			this.ico2.GetComponent<BaseControl>().Activate(true);
			this.ico3.GetComponent<BaseControl>().Activate(true);
			Usefull.SetLocalPosition(this.ico1, this.icoSlot3a.transform.localPosition);
			Usefull.SetLocalPosition(this.ico2, this.icoSlot3b.transform.localPosition);
			Usefull.SetLocalPosition(this.ico3, this.icoSlot3c.transform.localPosition);
		}
	}
}
