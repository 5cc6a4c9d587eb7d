namespace Authentication.BusinessObjects.Implementation
{
    /// <summary>
    /// The message of each response code, keyed by the code as a string; filled from the
    /// "ResponseCodes" section of appsettings.json.
    /// </summary>
    public class ResponseCodes : Dictionary<string, string>
    {
    }
}
