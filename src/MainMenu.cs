using UnityEngine;

public class MainMenu : MonoBehaviour {
    /// <summary>
    /// Public so the value is serialised and shows in the inspector.
    /// </summary>
    public string onlyForProjBuild = " BUILDING PROJECT FILES";

    // Use this for initialization
    private void Start () {
    }
	
	// Update is called once per frame
	private void Update () {
	
	}
}
