/*
 * A popup that starts deactivated, fades in over 0.2 s with the given text, and fades out on the
 * next tap anywhere.
 */
using UnityEngine;
using Gestures;

public class ContextInfoControl : BaseControlContainer
{
	public TextFieldExtension infoLabel;
	public GameObject infoBackground;

	public ContextInfoControl()
	{
	}

	protected override void Start ()
	{
		base.Start ();
		Activate(false);
	}

	protected override void OnDestroy ()
	{
        // Unsubscribes only while the Singleton is still valid.
        if (Singleton.IsValid)
        {
            Singleton.InputHandler.TapGesture.OnTapGesture -= OnTap;
        }
		base.OnDestroy ();
	}
	
	public void ShowInfo(string infoText)
	{
        Show(0.2f);
		infoLabel.SetTextAndUpdateSlicedSize(infoText, false, 50f, infoBackground.GetComponent<tk2dSlicedSprite>());
		// The tap handler unsubscribes itself, so each ShowInfo call serves one tap.
		Singleton.InputHandler.TapGesture.OnTapGesture += OnTap;

    }
    
    private void OnTap(ref Gestures.Tap.TapDescription tapDescription)
	{
        Hide(0.2f);
        Singleton.InputHandler.TapGesture.OnTapGesture -= OnTap;
    }
}
