/// <summary>
/// One usage event as the logger posts it; the member names are the JSON keys.
/// </summary>
public class LogEvent
{
    public string Username { get; set; }
    public string UniqueId { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}
