/// <summary>
/// Plain data holder with settable Id, Nickname and Hash strings and no logic.
/// </summary>
public class WebViewUser
{
    public string Id { get; set; }
    public string Nickname { get; set; }
    public string Hash { get; set; }
}
