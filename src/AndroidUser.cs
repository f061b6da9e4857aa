/// <summary>
/// The player and the device the game runs on, as the logger reports them. GameManager fills it
/// in at start and GUIScript when a username is chosen.
/// </summary>
public static class AndroidUser
{
    public static string username;
    public static string uniqueID;
    public static string model;
    public static string os;
    public static string memory;
    public static string processor;
}
