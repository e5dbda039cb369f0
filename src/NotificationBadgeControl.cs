/*
 * Shows a short text on the badge label, "!" when no text is given.
 */
using UnityEngine;

public class NotificationBadgeControl : BaseControlContainer
{
	public GameObject BadgeLabel;

	public NotificationBadgeControl()
	{
	}

	public void SetBadgeText(string labelText = "!")
	{
		this.BadgeLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(labelText, true, false, false, false);
	}
}
