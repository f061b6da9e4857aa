// Stand-in for the camera-path animation plug-in: it moves an object along a list of points.
using UnityEngine;

/// <summary>
/// Moves animationObject through points, in straight lines, over duration seconds while playing.
/// </summary>
public class CameraPathAnimator : MonoBehaviour
{
    public Transform animationObject;
    public Vector3[] points;
    public float duration = 1f;
    public bool isPlaying = true;
    private float mflt_percent;

    void Update()
    {
        if (isPlaying)
        {
            Seek(mflt_percent + Time.deltaTime / duration);
        }
    }

    /// <summary>
    /// Puts the object at that fraction of the path; at 1 the playing ends.
    /// </summary>
    public void Seek(float percent)
    {
        mflt_percent = Mathf.Clamp(percent, 0f, 1f);
        float along = mflt_percent * (points.Length - 1);
        int from = System.Math.Min((int)along, points.Length - 2);
        animationObject.position = Vector3.Lerp(points[from], points[from + 1], along - from);
        if (mflt_percent >= 1f)
        {
            isPlaying = false;
        }
    }
}
