/// <summary>
/// One error as the logger posts it, with the device it happened on; the member names are the
/// JSON keys.
/// </summary>
public class LogException
{
    public string username { get; set; }
    public string uniqueId { get; set; }
    public string deviceModel { get; set; }
    public string operationSystem { get; set; }
    public string processor { get; set; }
    public string memory { get; set; }
    public string exceptionError { get; set; }
    public string stackTrace { get; set; }
}
