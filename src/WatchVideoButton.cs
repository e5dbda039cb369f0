/*
 * Sets the label of a video-ad button from its state each time the button is shown.
 */
using UnityEngine;

public class WatchVideoButton : BaseButton
{
	#region HELPERS

	public enum EVideoButtonState
	{
		FINISH_PRODUCTION_WITH_VIDEO_AD
	}
	#endregion

	#region Private Fields
	public EVideoButtonState ButtonState;
	public TextFieldExtension ButtonLabel;
	#endregion

	#region GameObject
	protected override void ShowInternal(float fadingTime)
	{
		base.ShowInternal(fadingTime);
		SetVideoButton();
	}

	public void SetVideoButton()
	{
		switch (ButtonState)
		{
			case EVideoButtonState.FINISH_PRODUCTION_WITH_VIDEO_AD:

				// The reduction fraction becomes a whole percentage rounded down: 0.25 gives 25
				// and 0.333 gives 33. It is shown after the localized MAINBTNREDUCE text.
				int ProductionTimeLeftReducePercentage = Mathf.FloorToInt(Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetVideoAdAmmoProductionTimeReduce()*100);

				ButtonLabel.SetTextOnLabel(Singleton<TextManager>.Instance.GetText("MAINBTNREDUCE")+" "+ProductionTimeLeftReducePercentage+"%");
				
				break;
		}
	}
	#endregion
}
