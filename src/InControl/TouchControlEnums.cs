// ReSharper disable InconsistentNaming
namespace InControl
{
	/// <summary>
	/// Nine anchor points, made of top, center and bottom for each of left, center and right.
	/// </summary>
	public enum TouchControlAnchor
	{
		TopLeft,
		CenterLeft,
		BottomLeft,
		TopCenter,
		Center,
		BottomCenter,
		TopRight,
		CenterRight,
		BottomRight
	}


	/// <summary>
	/// Units are either a percentage or pixels.
	/// </summary>
	public enum TouchUnitType
	{
		Percent,
		Pixels
	}


	public enum TouchSpriteShape
	{
		Oval,
		Rectangle
	}
}
