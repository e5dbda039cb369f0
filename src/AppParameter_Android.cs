/*
 * Reads the "deepLinkData" extra from the Android launch intent and clears the intent data once a
 * non-empty extra is found. It returns the text after the first "deeplink%3D" or "deeplink="
 * marker, or "" when there is no extra or no marker.
 */
using UnityEngine;
using static Usefull.Native;

public class AppParameter_Android : AppParameterInterface
{
	public AppParameter_Android()
	{
	}

	public override string GetParameter()
	{
		string parameter = string.Empty;

        string urlEncodedKeyword = "deeplink%3D";
        string keyword ="deeplink=";

        if (!parameter.Contains(urlEncodedKeyword) && !parameter.Contains(keyword)) {
            string extraString = Android.GetIntentExtraString("deepLinkData");

            if (!string.IsNullOrEmpty(extraString)) {
                Android.ClearIntentData();
                parameter = extraString;
            }
        }

        if (string.IsNullOrEmpty(parameter))
        {
            return string.Empty;
        }

        // The URL-encoded marker is tried first. For example, "app?deeplink=lvl42" yields "lvl42".
        if (parameter.Contains (urlEncodedKeyword)) {
			int index = parameter.IndexOf (urlEncodedKeyword) + urlEncodedKeyword.Length;
			parameter = parameter.Substring (index);
		}
        else if(parameter.Contains (keyword)) {
			int index = parameter.IndexOf (keyword) + keyword.Length;
			parameter = parameter.Substring (index);
		}
        else {
			parameter = string.Empty;
		}

        return parameter;
	}
}
