/*
 * Sorts scores by descending position, then by ascending score when positions are equal.
 */
using System;

public class Score : IComparable<Score>
{
    public int score { get; set; }
    public float position { get; set; }
    public Score()
    {

    }

    public int CompareTo(Score other)
    {
        try
        {
            if (position == other.position)
                return score.CompareTo(other.score);
            return other.position.CompareTo(position);
        }
        catch (Exception)
        {
            return 0;
        }
    }
}
