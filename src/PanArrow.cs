using UnityEngine;

public class PanArrow : MonoBehaviour
{
    /// <summary>
    /// Declared but never assigned in this class.
    /// </summary>
    private GameObject activePuck;
    // Use this for initialization
    void OnEnable()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
