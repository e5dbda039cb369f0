/*
 * Shared base for scene GUI layouts. Start wires every BaseButton in myButtons to two virtual
 * click hooks, and pins each assigned anchor object to an edge, corner or side centre of the
 * scene. OnDestroy removes those handlers before base teardown. Subclasses override
 * OnPageButtonClick and switch on the clicked button's name; here both hooks are empty, so an
 * override that calls base gets no extra behaviour.
 */
using UnityEngine;

public class SceneGuiLayoutBase : BaseControlContainer
{
    /// <summary>
    /// Start subscribes each entry's BaseButton, skipping entries without one. Subclasses also
    /// iterate this array, for example to grey out every button.
    /// </summary>
    public GameObject[] myButtons;

    // anchors
    public GameObject topLeftAnchor;
    public GameObject topRightAnchor;
    public GameObject bottomLefAnchor;
    public GameObject bottomRightAnchor;
    public GameObject topAnchor;
    public GameObject bottomAnchor;
    public GameObject leftAnchor;
    public GameObject rightAnchor;


    #region UnityExtension
    /////////////////////////////////////////////////////////
	protected override void Awake()
	{
		base.Awake();
	}
	
	/////////////////////////////////////////////////////////
	// Use this for initialization
	protected override void Start ()
	{
        base.Start();
		
		//zarejestrowanie kazdego subcontrolsu (pod wzgledem eventow wcisniecia)
 		foreach (GameObject myButton in myButtons)
		{
			// Both the normal click and the greyed-out click route to the virtual hooks below,
			// which receive the button's GameObject.
			BaseButton graphControl = myButton.GetComponent<BaseButton>();
            if (graphControl != null)
			{
				graphControl.OnClickAction += OnPageButtonClick;
                graphControl.OnGreyedOutClickAction += OnPageGreyedOutButtonClick;
			}
		}

        // ustawianie anchorow rozmieszczenia w scenie
        Vector2 vSceneSize = Usefull.Sprite.GetSceneSize();

        // Anchors are placed from the scene centre at half the scene size, keeping their own z.
        // For example, a 1024 by 768 scene puts topLeft at (-512, 384), bottomAnchor at (0, -384)
        // and rightAnchor at (512, 0). Unassigned anchors are skipped.
        if (topLeftAnchor != null)
        {
            topLeftAnchor.transform.localPosition = new Vector3(-(vSceneSize.x / 2f), (vSceneSize.y / 2f), topLeftAnchor.transform.localPosition.z);
        }
        if (topRightAnchor != null)
        {
            topRightAnchor.transform.localPosition = new Vector3((vSceneSize.x / 2f), (vSceneSize.y / 2f), topRightAnchor.transform.localPosition.z);
        }
        if (bottomLefAnchor != null)
        {
            bottomLefAnchor.transform.localPosition = new Vector3(-(vSceneSize.x / 2f), -(vSceneSize.y / 2f), bottomLefAnchor.transform.localPosition.z);
        }
        if (bottomRightAnchor != null)
        {
            bottomRightAnchor.transform.localPosition = new Vector3((vSceneSize.x / 2f), -(vSceneSize.y / 2f), bottomRightAnchor.transform.localPosition.z);
        }
        if (topAnchor != null)
        {
            topAnchor.transform.localPosition = new Vector3(0, (vSceneSize.y / 2f), topAnchor.transform.localPosition.z);
        }
        if (bottomAnchor != null)
        {
            bottomAnchor.transform.localPosition = new Vector3(0, -(vSceneSize.y / 2f), bottomAnchor.transform.localPosition.z);
        }
        if (leftAnchor != null)
        {
            leftAnchor.transform.localPosition = new Vector3(-(vSceneSize.x / 2f), 0, leftAnchor.transform.localPosition.z);
        }
        if (rightAnchor != null)
        {
            rightAnchor.transform.localPosition = new Vector3((vSceneSize.x / 2f), 0, rightAnchor.transform.localPosition.z);
        }
	}
	
    /////////////////////////////////////////////////////////
    protected override void OnDestroy()
    {
        foreach (GameObject myButton in myButtons)
		{
            // Null entries are skipped here. Handlers are removed before base teardown so no
            // destroyed layout keeps receiving clicks.
            if (myButton != null)
            {
                BaseButton graphControl = myButton.GetComponent<BaseButton>();

                if (graphControl != null)
                {
                    graphControl.OnClickAction -= OnPageButtonClick;
                    graphControl.OnGreyedOutClickAction -= OnPageGreyedOutButtonClick;
                }
            }
		}

        base.OnDestroy();
    }

    /////////////////////////////////////////////////////////
    protected override void OnShowCompleted()
    {
        base.OnShowCompleted();
    }

    /////////////////////////////////////////////////////////
    protected override void ShowInternal(float fadingTime)
    {
        base.ShowInternal(fadingTime);
    }

    /////////////////////////////////////////////////////////
    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }
    #endregion

    #region SceneLayoutBase
    /////////////////////////////////////////////////////////
	// Update is called once per frame
	protected override void Update() 
	{
        base.Update();
	}
    #endregion

    #region Actions
    /////////////////////////////////////////////////////////
    // wywolywane gdy wcisnielismy jeden z buttonow na kontenerze
    protected virtual void OnPageButtonClick (GameObject button)
	{
	}

    /////////////////////////////////////////////////////////
    // wywolywane gdy wcisnelismy jeden z buttonow na kontenerze ale przycisk jest wyszarzony
    protected virtual void OnPageGreyedOutButtonClick(GameObject button)
    {
    }
    #endregion
}
