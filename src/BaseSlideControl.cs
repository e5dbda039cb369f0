/*
 * A container whose ID property switches it on or off and passes non-negative IDs to the
 * SetButtonID hook, while clicks on the myButtons widgets are routed to OnInternalButtonClick.
 */
using UnityEngine;

public class BaseSlideControl : BaseControlContainer
{
	public GameObject[] myButtons;
    [HideInInspector]
    public bool Valid = true;

	public BaseSlideControl()
	{
	}

	protected int _iButtonID = -1;
    public int ID
	{
		get
		{
			return _iButtonID;
		}
		set
		{			
            // An invalid control is always deactivated and keeps its previous ID.
            if (!Valid)
            {
                Activate(false);
                return;
            }

			_iButtonID = value;

            // A negative ID is stored but deactivates the control; activation comes before
            // SetButtonID so the hook runs on an active control.
            if (value < 0)
            {
                Activate(false);
            }
            else
            {
                Activate(true);
                SetButtonID(_iButtonID);
            }
		}
	}

	protected override void Start()
	{
		base.Start();

		foreach (GameObject button in myButtons)
		{
			// Every button must carry a GUIWidgetInput; OnDestroy removes these handlers.
			button.GetComponent<GUIWidgetInput>().onClick += OnInternalButtonClick;
		}
	}

	protected override void OnDestroy()
	{
		foreach (GameObject button in myButtons)
		{
            if (button != null)
            {
                GUIWidgetInput vWidgInput = button.GetComponent<GUIWidgetInput>();
                if (vWidgInput != null)
                {
                    vWidgInput.onClick -= OnInternalButtonClick;
                }
            }
		}

		base.OnDestroy();
	}

	protected virtual void SetButtonID(int iButton)
	{
	}

	protected void RefreshParentVieprort()
	{
		// refresh textView
		Transform parent = transform.parent;
		// Walks up the transform parents and refreshes only the nearest GUIClippingViewport.
		while (parent != null)
		{
			if (parent.GetComponent<GUIClippingViewport>() != null)
			{
				parent.GetComponent<GUIClippingViewport>().Refresh(gameObject);
				break;
			}
			parent = parent.parent;
		}
	}

	protected virtual void OnInternalButtonClick(GameObject button)
	{
	}
}
