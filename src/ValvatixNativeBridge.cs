/*
 * Keeps its object across scene loads; OnMemoryWarning has an empty body.
 */
using UnityEngine;

public class ValvatixNativeBridge:MonoBehaviour {
	
	void Start() {
		DontDestroyOnLoad(gameObject);
	}
	
	public void OnMemoryWarning() {
	}
}
