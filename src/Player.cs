using UnityEngine;

/// <summary>
/// A player taking part in the game.
/// </summary>
public class Player
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Player"/> class.
    /// </summary>
    /// <param name="number">The number.</param>
    public Player(int number)
    {
        // The player number is fixed at construction; the name defaults to "Player".
        this.playerNumber = number;
    }
    /// <summary>
    /// The name
    /// </summary>
    public string name = "Player";

    /// <summary>
    /// The player number
    /// </summary>
    public int playerNumber;

    /// <summary>
    /// The shot count
    /// </summary>
    public int shotCount;

    /// <summary>
    /// The score
    /// </summary>
    public int score;

    /// <summary>
    /// The total score
    /// </summary>
    public int totalScore;
}
