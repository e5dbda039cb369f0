/*
 * A control that owns a list of child controls and forwards its show, hide, activate, enable and
 * gray-out calls to each of them, so a whole subtree fades and switches together. Children are
 * registered from the direct transform children in Awake, or later via AddControl, which also sets
 * the owner back-reference that BaseControl consults. When switching on, the container acts before
 * its children; when switching off, the children go first. After activation, AlignControls lays
 * out the alignedControls GameObjects in a row or column using their BaseControlExtension sizes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseControlContainer : BaseControl
{
    /// <summary>
    /// NONE turns AlignControls into a no-op returning 0. The CENTER types centre the row or column
    /// on the container's origin; the others start at the origin and grow in the named direction.
    /// </summary>
    public enum EAllignType
    {
        NONE = 0,
        CENTER_HORIZONTAL,
        CENTER_VERTICAL,
        TOP_TO_BOTTOM,
        BOTTOM_TO_TOP,
        LEFT_TO_RIGHT,
        RIGHT_TO_LEFT
    }

	public bool applySceleMultiplier;
	/// <summary>
	/// Children that receive every forwarded call; this can differ from alignedControls, which only
	/// drives layout.
	/// </summary>
	protected List<BaseControl> controls = new List<BaseControl>();
    public EAllignType allignType = EAllignType.NONE;
    public GameObject[] alignedControls;

	// Use this for initialization
	protected override void Awake()
	{
        base.Awake();
        // Only direct children are scanned; a grandchild belongs to whichever intermediate
        // container registers it.
        for (int i = 0; i < transform.childCount; ++i)
        {
            BaseControl curControl = transform.GetChild(i).GetComponent<BaseControl>();
            if (curControl != null)
            {
                AddControl(curControl);
            }
        }
	}

    protected override void Start()
    {
        base.Start();
		// Multiplies x and y only, leaving z, and does so once at Start.
		if (applySceleMultiplier)
		{
			float fSceleMultiplier = GetControlScaleMultiplier();
			gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * fSceleMultiplier, gameObject.transform.localScale.y * fSceleMultiplier,
			                                              gameObject.transform.localScale.z);
		}
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void ActivateInternal(bool active)
    {
        // Turning on goes self first, then children, so each child's Activate sees an active owner
        // and is not skipped; turning off handles the children first.
        if (active)
        {
            base.ActivateInternal(active);

            foreach (BaseControl control in controls)
            {
                control.Activate(active);
            }
        }
        else
        {
            foreach (BaseControl control in controls)
            {
                control.Activate(active);
            }

            base.ActivateInternal(active);
        }

        // Layout runs after the children are active because AlignControls only places active
        // entries.
        if (active)
        {
            AlignControls();
        }
    }

    protected override void EnableInternal(bool bEnable)
    {
        // Same ordering as activation: enable self before the children, and disable the children
        // before self; inactive children ignore the call.
        if (bEnable)
        {
            base.EnableInternal(bEnable);
            foreach (BaseControl control in controls)
            {
                control.Enable(bEnable);
            }
        }
        else
        {
            foreach (BaseControl control in controls)
            {
                control.Enable(bEnable);
            }

            base.EnableInternal(bEnable);
        }
    }

    protected override void ShowInternal(float fadingTime)
    {
        // Base runs first: with a zero time it sets this container to SHOW, and without that the
        // children's Show would see a hidden owner and return. Children get the same fading time
        // so they fade in step.
        base.ShowInternal(fadingTime);

        foreach (BaseControl control in controls)
        {
            control.Show(fadingTime);
        }
    }

    protected override void HideInternal(float fadingTime)
    {
        // Children are hidden first, so with a zero time their hides complete before this
        // container's OnHideCompleted deactivates it.
        foreach (BaseControl control in controls)
        {
            control.Hide(fadingTime);
        }

        base.HideInternal(fadingTime);
    }

    public override void SetGrayedOut(bool bGrayOut)
    {
        // Graying applies to self before the children; un-graying clears the children before self.
        if (bGrayOut)
        {
            base.SetGrayedOut(bGrayOut);

            foreach (BaseControl control in controls)
            {
                control.SetGrayedOut(bGrayOut);
            }
        }
        else
        {
            foreach (BaseControl control in controls)
            {
                control.SetGrayedOut(bGrayOut);
            }

            base.SetGrayedOut(bGrayOut);
        }
    }

    // Add control into list
    public void AddControl(BaseControl control)
    {
        // There is no duplicate check, so adding the same control twice lists it twice and
        // forwards every call to it twice.
        control.owner = this;
        controls.Add(control);
    }

    public float AlignControls(bool bDebugForce = false)
    {
        // Two passes: the first sums the sizes of the controls that count, and the second places
        // them, advancing offSet by each control's size around its controlCenter.
        float totalSize = 0f;
        if (allignType != EAllignType.NONE)
        {
            float offSet = 0f;

            for(int i = 0; i < alignedControls.Length; ++i)
            {
                // bDebugForce counts inactive entries too, except ones marked temporaryDisabled;
                // without it, only active entries count. Every entry must have a BaseControl
                // component.
                if (bDebugForce && alignedControls[i].GetComponent<BaseControl>().temporaryDisabled)
                    continue;

                if ((alignedControls[i].GetComponent<BaseControl>().IsActive() || bDebugForce) )
                {                
                    BaseControlExtension controlExtension = alignedControls[i].GetComponent<BaseControlExtension>();
                    if (controlExtension != null)
                    {
                        // Horizontal centring accumulates a negative width so the start offset
                        // below is the left edge; the final Abs turns it back into a positive
                        // total.
                        if (allignType == EAllignType.CENTER_HORIZONTAL)                        
                            totalSize -= controlExtension.GetLocalSize().x;                        
                        else if (allignType == EAllignType.CENTER_VERTICAL)
                            totalSize += controlExtension.GetLocalSize().y;
                        else if (allignType == EAllignType.LEFT_TO_RIGHT || allignType == EAllignType.RIGHT_TO_LEFT)
                            totalSize += controlExtension.GetLocalSize().x;
                        else if (allignType == EAllignType.TOP_TO_BOTTOM || allignType == EAllignType.BOTTOM_TO_TOP)
                            totalSize += controlExtension.GetLocalSize().y;
                    }
                }
            }

            // Example for CENTER_HORIZONTAL with widths 2 and 4 and zero centres: total -6, start
            // -3; the first is placed at -2 with the cursor at -1, and the second at 1 with the
            // cursor at 3.
            if (allignType == EAllignType.CENTER_HORIZONTAL || allignType == EAllignType.CENTER_VERTICAL)
                offSet = totalSize / 2;
            for(int i = 0; i < alignedControls.Length; ++i)
            {
                if (bDebugForce && alignedControls[i].GetComponent<BaseControl>().temporaryDisabled)
                    continue;

                if ((alignedControls[i].GetComponent<BaseControl>().IsActive() || bDebugForce))
                {
                    BaseControlExtension controlExtension = alignedControls[i].GetComponent<BaseControlExtension>();
                    if (controlExtension != null)
                    {
                        switch (allignType)
                        {
                            case EAllignType.CENTER_HORIZONTAL:
                            case EAllignType.LEFT_TO_RIGHT:
                                // Steps half the width, corrected by controlCenter, to this
                                // control's position, then the other half to its far edge.
                                offSet += (controlExtension.GetLocalSize().x / 2.0f - controlExtension.controlCenter.x);
                                Usefull.SetLocalPosition(alignedControls[i].transform, new Vector3(offSet, alignedControls[i].transform.localPosition.y));
                                offSet += (controlExtension.GetLocalSize().x / 2.0f + controlExtension.controlCenter.x);
                                break;
                            case EAllignType.RIGHT_TO_LEFT:
                                // Mirror of left-to-right: the cursor starts at 0 and moves
                                // negative, so the first control's right edge sits at the origin.
                                offSet -= (controlExtension.GetLocalSize().x / 2.0f + controlExtension.controlCenter.x);
                                Usefull.SetLocalPosition(alignedControls[i].transform, new Vector3(offSet, alignedControls[i].transform.localPosition.y));
                                offSet -= (controlExtension.GetLocalSize().x / 2.0f - controlExtension.controlCenter.x);
                                break;
                            case EAllignType.CENTER_VERTICAL:
                            case EAllignType.TOP_TO_BOTTOM:
                                // Vertical layouts move downward from offSet; for CENTER_VERTICAL
                                // that start is half the total height, and for TOP_TO_BOTTOM it is
                                // 0.
                                offSet -= (controlExtension.GetLocalSize().y / 2.0f + controlExtension.controlCenter.y);
                                Usefull.SetLocalPosition(alignedControls[i].transform, new Vector3(alignedControls[i].transform.localPosition.x, offSet));
                                offSet -= (controlExtension.GetLocalSize().y / 2.0f - controlExtension.controlCenter.y);
                                break;
                            case EAllignType.BOTTOM_TO_TOP:
                                offSet += (controlExtension.GetLocalSize().y / 2.0f - controlExtension.controlCenter.y);
                                Usefull.SetLocalPosition(alignedControls[i].transform, new Vector3(alignedControls[i].transform.localPosition.x, offSet));
                                offSet += (controlExtension.GetLocalSize().y / 2.0f + controlExtension.controlCenter.y);
                                break;
                        }
                    }
                }
            }
            // Returns the summed extent of the counted controls along the layout axis, or 0 for
            // NONE or when no entry has a BaseControlExtension.
            totalSize = Mathf.Abs(totalSize);
        }

        return totalSize;
    }

    public void AddControlToParent(BaseControl control)
    {
        // Uses the given control's transform parent, not this container; that parent must exist
        // and carry a BaseControlContainer.
        BaseControlContainer parentControl = control.transform.parent.GetComponent<BaseControlContainer>();
        parentControl.AddControl(control);
    }

	public static void StaticAddControlToParent(BaseControl control)
	{
		// Same lookup as AddControlToParent, but callable without an instance.
		BaseControlContainer parentControl = control.transform.parent.GetComponent<BaseControlContainer>();
		parentControl.AddControl(control);
	}

    // Remove control from the list
    public void RemoveControl(BaseControl control)
    {
        // Removes the first occurrence only; the owner is cleared even when the control was not in
        // the list.
        controls.Remove(control);
        control.owner = null;
    }

    public void RemoveControlFromParent(BaseControl control)
    {
        BaseControlContainer parentControl = control.transform.parent.GetComponent<BaseControlContainer>();
        parentControl.RemoveControl(control);
    }

    public BaseControl GetControl(int index)
    {
        // Throws ArgumentOutOfRangeException for an index outside 0 to GetLenght() - 1.
        return controls[index];
    }

    public int GetLenght()
    {
        return controls.Count;
    }

    public float GetCurrentDeviceGlobalScaleMultiplier()
    {
        // Recursive product of this container's multiplier with each owner's, continuing up to the
        // first owner without a BaseControlContainer on its GameObject.
        float returnResultMultipler = GetControlScaleMultiplier();

        if (owner != null)
        {
            if (owner.GetComponent<BaseControlContainer>() != null)
            {
                returnResultMultipler *= owner.GetComponent<BaseControlContainer>().GetCurrentDeviceGlobalScaleMultiplier();
            }
        }

        return returnResultMultipler;
    }

    public GameObject GetChildByName(string sChildName)
    {
        return GetChildByName(this.gameObject, sChildName);
    }

    private GameObject GetChildByName(GameObject Parent, string sChildName)
    {
        // Depth-first and pre-order: each child is checked by name and then searched recursively
        // before the next sibling, so the first match in that order wins. The starting object
        // itself is never matched, and null means no descendant has the name.
        for (int i = 0; i < Parent.transform.childCount; i++)
        {
            if (Parent.transform.GetChild(i).gameObject.name == sChildName)
            {
                return Parent.transform.GetChild(i).gameObject;
            }else
            {
                GameObject tmpResult = GetChildByName(Parent.transform.GetChild(i).gameObject, sChildName);
                if (tmpResult != null)
                {
                    return tmpResult;
                }
            }
        }

        return null;
    }

    private float GetControlScaleMultiplier()
    {
        // Both branches return 1; with the flag set, it also logs a warning naming the object.
        if (!applySceleMultiplier)
        {
            return 1f;
        }
        else
        {
            DebugUtils.LogWarning("Can't find scale multiplier for object: " + gameObject.name);
            return 1f;
        }        
    }
}
