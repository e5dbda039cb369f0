/*
 * Animates a resource reward flying to its HUD button. Init clones the button's "resourceIco"
 * child into three traces, starts them at this object's on-screen position and gives each a
 * randomly chosen progress curve. Update moves the traces for one second of real time. At the end
 * it stops the smoke, destroys the traces, pulses the button icon, asks the current scene layout
 * to refresh changed resources and destroys this object.
 */
using UnityEngine;


public class FlyingResourceControl : MonoBehaviour {

    public AnimationCurve traceProgressVariation1;
    public AnimationCurve traceProgressVariation2;
    public AnimationCurve traceProgressVariation3;

    public AnimationCurve trace1PositionXModify;
    public AnimationCurve trace2PositionXModify;
    public AnimationCurve trace3PositionXModify;
    private ParticleControl smokeParticle;

    /// <summary>
    /// Scales the sideways X offset curves; at the default of 2, a curve value of 0.5 shifts a
    /// trace by 1 unit.
    /// </summary>
    public float dispersionForce = 2f;

    private Vector3 endPosition;
    private Vector3 startPosition;
    private GameObject trace1;
    private GameObject trace2;
    private GameObject trace3;
    private bool _bStartFlying = false;
    private float time = 0f;
    private GameObject resourceButtonReference;

    private AnimationCurve trace1RandomProgress;
    private AnimationCurve trace2RandomProgress;
    private AnimationCurve trace3RandomProgress;



	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

        if (_bStartFlying)
        {
            
            time += Singleton.TimeMachine.deltaTimeReal;

            if (time < 1.0f)
            {
                // The three traces travel the same straight line, but each moves at its own pace
                // because each evaluates its own progress curve.
                Vector3 worldPositionOfTrace1 = Vector3.Lerp(startPosition, endPosition, trace1RandomProgress.Evaluate(time));
                Vector3 worldPositionOfTrace2 = Vector3.Lerp(startPosition, endPosition, trace2RandomProgress.Evaluate(time));
                Vector3 worldPositionOfTrace3 = Vector3.Lerp(startPosition, endPosition, trace3RandomProgress.Evaluate(time));

                // The X offset is added on top of the straight-line point, so it bends the path
                // without changing progress along it.
                worldPositionOfTrace1.x += trace1PositionXModify.Evaluate(time) * dispersionForce;
                worldPositionOfTrace2.x += trace2PositionXModify.Evaluate(time) * dispersionForce;
                worldPositionOfTrace3.x += trace3PositionXModify.Evaluate(time) * dispersionForce;

                trace1.transform.position = worldPositionOfTrace1;
                trace2.transform.position = worldPositionOfTrace2;
                trace3.transform.position = worldPositionOfTrace3;
            }
            else
            {
                _bStartFlying = false;
                time = 0f;

                // The smoke is stopped before trace1, the object it was attached to, is destroyed.
                if(smokeParticle!=null)
                    smokeParticle.Stop(true);

                GameObject.Destroy(trace1);
                GameObject.Destroy(trace2);
                GameObject.Destroy(trace3);

                if (resourceButtonReference.GetComponent<ResourceControl>() != null)
                    resourceButtonReference.GetComponent<ResourceControl>().ShakeIco(0.15f, 0.15f);

                // Only the main and map scene layouts are refreshed; other scene types skip the
                // refresh.
                if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN)
                    GameObject.Find("MainSceneLayout").GetComponent<MainSceneLayout>().DelayedUpdateOnlyChangedResourcesWithSpinner(0);
                else if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAP)
                    GameObject.Find("MapSceneLayout").GetComponent<MapSceneLayout>().DelayedUpdateOnlyChangedResourcesWithSpinner(0);
                
                GameObject.Destroy(this.gameObject);
            }
        }
        
	}

    public void Init(GameObject resourceButtonReference)
    {
        this.resourceButtonReference = resourceButtonReference;
        // resourceButtonReference must carry a BaseControlContainer with a "resourceIco" child.
        // That icon's world position becomes the flight target.
        GameObject resourceIco = (resourceButtonReference.GetComponent(typeof(BaseControlContainer)) as BaseControlContainer).GetChildByName("resourceIco");

        endPosition = resourceIco.transform.position;

        trace1 = Instantiate(resourceIco) as GameObject;
        // The first trace is tinted semi-transparent, with alpha 0.7.
        trace1.GetComponent<BaseGraphicControl>().SetColor(new Color(1, 1, 1, 0.7f), true, true, false);

        if (smokeParticle == null)
            smokeParticle = Singleton.ParticleManager.SpawnAndAttachParticleControl("particleManaSmoke", this.trace1.gameObject, 50, false);
        
        // This object lives in game-camera space, so its position goes to screen and then to GUI
        // world to start on the HUD layer. Its Z is matched to the button's.
        Vector3 pos = Singleton.CameraManager.GameCamera.GetComponent<Camera>().WorldToScreenPoint(this.transform.position);
        startPosition = Singleton.CameraManager.GUICamera.GetComponent<Camera>().ScreenToWorldPoint(pos);
        startPosition.z = resourceButtonReference.transform.position.z;

        trace1.transform.position = startPosition;

        if (resourceButtonReference.GetComponent<ResourceControl>() != null)
            trace1.transform.localScale = new Vector3(0.01f, 0.01f, 1f);

        // These clones are made after trace1 is positioned, tinted and scaled, so all three traces
        // start alike.
        trace2 = Instantiate(trace1) as GameObject;
        trace3 = Instantiate(trace1) as GameObject;

        trace1RandomProgress = RandomlySelectProgressCurve();
        trace2RandomProgress = RandomlySelectProgressCurve();
        trace3RandomProgress = RandomlySelectProgressCurve();

        _bStartFlying = true;
    }

    private AnimationCurve RandomlySelectProgressCurve()
    {
        // Values 1, 2 and 3 pick the matching variation; any other value yields null.
        switch (MathUtils.Random.Range(1, 3))
        {
            case 1:
                return traceProgressVariation1;
            case 2:
                return traceProgressVariation2;
            case 3:
                return traceProgressVariation3;
            default:
                return null;
        }
    }
}
