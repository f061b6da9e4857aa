using UnityEngine;
/// <summary>
/// Class to keep track of times and positions
/// </summary>
public class PositionWithTime
{
	/// <summary>
	/// Our position at the time
	/// </summary>
    private Vector3 position;
	/// <summary>
	/// The time
	/// </summary>
    private float time;

	/// <summary>
	/// Initializes a new instance of the <see cref="PositionWithTime"/> class.
	/// </summary>
	/// <param name="pos">The position.</param>
	/// <param name="t">The time</param>
    public PositionWithTime(Vector3 pos, float t)
    {
        // Time is taken from Unity's Time.time, in seconds since start.
        position = pos;
        time = t;
    }
	/// <summary>
	/// Gets the Time.
	/// </summary>
	/// <value>
	/// The time.
	/// </value>
	public float Time
	{
		get{
			return this.time;
		}
	}

	/// <summary>
	/// Gets the position.
	/// </summary>
	/// <value>
	/// The position.
	/// </value>
	public Vector3 Position
	{
		get
		{
			return this.position;
		}
	}
}
