/*
 * Floating GUI text shown over a world object, in one of two modes. StartFlyEffect drives a state
 * machine from LateUpdate: fade in, start the grow coroutine, move from the object to a random
 * point above it, wait for the growth to finish, fade out, then destroy. SetStillText instead pins
 * the text, with its balloon background sized to fit, one unit above a target. That mode wins when
 * both flags are set. World positions are converted to GUI screen positions every frame, so the
 * text follows camera movement.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TextParticle : BaseControlContainer 
{
	public float growFactor;
	public float moveTime;
	public float growTime;
	public float waitTime;
  
  public float plainTextMultiplier = 1;

  public GameObject textMesh;
  public AnimationCurve moveCurve;
  public AnimationCurve plainTextScaler;

  public Color goldColor;
  public Color manaColor;
  public Color rubyColor;
  public Color plainTextColor;
	public tk2dSlicedSprite backgroundBaloon;
  
  private State floatingTextState;
  private float _fElapsedMoveTime;
  private float _fRandX;

  Vector3 v3StartPosWorld;
  Vector3 v3EndPosWorld;
  private bool _bScaleEnd = false;
  private bool _bMoveEnd = false;
  
  private bool _bFly = false;
  private bool _bStay = false;

  GameObject trueParent;

	public void StartFlyEffect(string text, ResourceManager.ResourceType resourceType, GameObject parentPosition, float FlyHight = 1.0f, float scaleMultiplier = -1)
	{
		backgroundBaloon.GetComponent<BaseControl>().Activate(false);
		
		_bFly = true;

		textMesh.GetComponent<TextFieldExtension>().SetTextOnLabel(text,true);
		floatingTextState = State.INIT;

		// Sideways drift is random within plus or minus FlyHight, the rise height. Example:
		// FlyHight 1 ends one unit up, and up to one unit left or right.
		_fRandX = UnityEngine.Random.Range(-FlyHight,FlyHight);

		textMesh.gameObject.GetComponent<BaseGraphicControl>().Hide();

    // The default of -1 leaves the scaler's multiplier unchanged.
    if (scaleMultiplier > 0)
    {
      this.GetComponent<UIScaler>().curveScaleMultiplier = scaleMultiplier;
    }		
		
		v3StartPosWorld = parentPosition.transform.position;
    v3EndPosWorld = parentPosition.transform.position + new Vector3(_fRandX, FlyHight, 0);

    _bScaleEnd = false;
		_bMoveEnd = false;

		// Resource types other than gold, mana and ruby keep the text's current color.
		switch (resourceType)
		{
		case ResourceManager.ResourceType.GOLD:
			textMesh.GetComponent<BaseGraphicControl>().SetColor(goldColor);
			break;
		case ResourceManager.ResourceType.MANA:
			textMesh.GetComponent<BaseGraphicControl>().SetColor(manaColor);
			break;
		case ResourceManager.ResourceType.RUBY:
			textMesh.GetComponent<BaseGraphicControl>().SetColor(rubyColor);
			break;
		default:
			break;
		}
  }
  
  //parentPosition - game objekt where position should be parent
	public void SetStillText(string text, GameObject parentPosition)
  {
    this.GetComponent<UIScaler>().scaleMultiplierCurve = plainTextScaler;
    this.GetComponent<UIScaler>().curveScaleMultiplier = plainTextMultiplier;

    _bStay = true;
    trueParent = parentPosition;

    textMesh.GetComponent<BaseGraphicControl>().SetColor(plainTextColor);
    textMesh.GetComponent<TextFieldExtension>().SetTextAndUpdateSlicedSize(text, false, 50, backgroundBaloon);

    SetVisible(true);
  }

  void LateUpdate()
	{
    if (_bStay)
    {
      StillUpdate();
    }
    else if (_bFly)
    {
      FlyUpdate();
    }
	}

  void StillUpdate()
  {
    // Re-anchored every frame, so the text tracks a moving target.
    this.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(trueParent.transform.position + new Vector3(0, 1, 0));
  }

  void FlyUpdate()
  {
    Vector3 v3StartPos = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(v3StartPosWorld);
    Vector3 v3EndPos = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(v3EndPosWorld);

    // Once the move has ended, the text stays pinned to the end point through all later states.
    if (_bMoveEnd == true)
    {
      this.transform.position = v3EndPos;
    }

    switch (floatingTextState)
    {
      case State.INIT:
        floatingTextState = State.GROW;

        SetVisible(true);
        break;
      case State.GROW:
        // Growth runs alongside the move as a coroutine; WAIT holds until the coroutine sets
        // _bScaleEnd.
        StartCoroutine(Scale());

        floatingTextState = State.FLY;
        break;
      case State.FLY:

        if (_fElapsedMoveTime < moveTime)
        {
          // Progress is elapsed time over moveTime, shaped by moveCurve.
          transform.position = Vector3.Lerp(v3StartPos, v3EndPos, moveCurve.Evaluate(_fElapsedMoveTime / moveTime));
          _fElapsedMoveTime += Time.deltaTime;
        }
        else
        {
          this.transform.position = v3EndPos;
          _bMoveEnd = true;
          floatingTextState = State.WAIT;
        }
        break;
      case State.WAIT:
        if (_bScaleEnd == true)
        {
          floatingTextState = State.HIDE;
        }

        break;
      case State.HIDE:
        SetVisible(false);
        floatingTextState = State.DELETE;
        break;
      case State.DELETE:
        // The object is destroyed only once the 0.2-second fade started in HIDE reports hidden.
        if (textMesh.gameObject.GetComponent<BaseGraphicControl>().IsHided())
        {
          Destroy(gameObject);
        }
        break;
      default:
        break;
    }    
  }
  
  private IEnumerator Scale()
  {
    float elapsedTime = 0f;

    while (elapsedTime < growTime)
    {
      elapsedTime += Time.deltaTime;
      // Scale is increased, not set, on each frame until growTime has passed.
      textMesh.transform.localScale += Vector3.one * moveCurve.Evaluate(growTime / elapsedTime) * growFactor;
      yield return null;
    }

    _bScaleEnd = true;
  }

  private void SetVisible(bool value)
  {
    if (!value)
      textMesh.GetComponent<BaseGraphicControl>().Hide(0.2f);
    else
      textMesh.GetComponent<BaseGraphicControl>().Show(0.2f);
  }

  private enum State 
  {
    INIT,
    GROW,
    FLY,
    WAIT,
    HIDE,
    DELETE
  }
}
