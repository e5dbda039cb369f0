/*
 * Moves the object by moveVector every frame and, when jumpAfterSceneBorder is set, wraps it to
 * the opposite side once it is fully past a scene edge. The object's size comes from
 * BaseControlExtension.controlSize, or otherwise from the sprite's untrimmed bounds; with neither,
 * it stays zero.
 */
using UnityEngine;

public class SimpleMovingBehaviour : MonoBehaviour
{
	Vector2 _v2ObjectSize = Vector2.zero;
	Vector2 _v2SceneSize = Vector2.zero;
	
	public Vector2 moveVector = Vector2.zero;
	
	public bool jumpAfterSceneBorder=true;   

	private void Start()
	{
		BaseControlExtension bControl=GetComponent<BaseControlExtension>();
		
		if(bControl!=null)
		{
			DebugUtils.Log("null");
			_v2ObjectSize= bControl.controlSize;
		}
		else
		{
			tk2dSprite tk2Sprite= GetComponent<tk2dSprite>();
		
			if(tk2Sprite != null)
			{
				Vector3 bounds = tk2Sprite.CurrentSprite.GetUntrimmedBounds().size;
				_v2ObjectSize = new Vector2(bounds.x, bounds.y);
			}
		}
		
		_v2SceneSize = Usefull.Sprite.GetSceneSize();
	}
	
	private void Update()
	{		
		// change position to other side of scene
		
		if( jumpAfterSceneBorder && Mathf.Abs(gameObject.transform.localPosition.x) > (_v2SceneSize.x + _v2ObjectSize.x)/2 )
		{
			// The new position is built from x and y only, so it carries a z of 0.
			Usefull.SetLocalPosition( gameObject, new Vector3( -gameObject.transform.localPosition.x, gameObject.transform.localPosition.y) );
		}
		
		if( jumpAfterSceneBorder && Mathf.Abs(gameObject.transform.localPosition.y) > (_v2SceneSize.y + _v2ObjectSize.y)/2 )
		{
			Usefull.SetLocalPosition( gameObject, new Vector3( gameObject.transform.localPosition.x, -gameObject.transform.localPosition.y) );
		}
		
		Usefull.MoveLocalPosition( gameObject, moveVector );
	}

}
