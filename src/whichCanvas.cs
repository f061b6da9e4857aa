/// <summary>
/// Nine values naming canvases, from main and title through debug.
/// </summary>
public enum whichCanvas
{
    main,
    title,
    ingame,
    username,
    settings,
    winner,
    stats,
    about,
    debug
}
