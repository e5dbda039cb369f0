/*
 * Returns the first command-line argument containing "url", unchanged, or "" when no argument
 * does.
 */
using UnityEngine;

public class AppParameter_Standalone : AppParameterInterface
{
	public AppParameter_Standalone()
	{	
	}

	public override string GetParameter()
	{
		string[] args = System.Environment.GetCommandLineArgs ();

		foreach (string arg in args) {
			if(arg.Contains("url")){
				return arg;
			}
		}

		return string.Empty;
	}
}
