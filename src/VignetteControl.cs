/*
 * Stretches a sliced sprite to cover the visible scene and tints it with vignetteColor.
 */
using UnityEngine;

public class VignetteControl : BaseGraphicControl {
	
	public Color vignetteColor = Color.black;
	
	// Use this for initialization
	protected override void Start () {
		base.Start();
		RefreshVignette();
	}
	
	public void RefreshVignette() {
		Vector2 visibleSceneArea = Usefull.Sprite.GetSceneSize();
		// Dividing by the sprite scale makes the scaled size match the scene; with 1024 by 768 and
		// scale 2 the dimensions become 512 by 384, then 1% larger to cover the edges.
		visibleSceneArea.x /= this.GetComponent<tk2dSlicedSprite>().scale.x;
		visibleSceneArea.y /= this.GetComponent<tk2dSlicedSprite>().scale.y;
		this.GetComponent<tk2dSlicedSprite>().dimensions = visibleSceneArea*1.01f;
		SetColor(vignetteColor, true, true, true);
	}
}
