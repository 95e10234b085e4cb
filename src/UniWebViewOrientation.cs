/// <summary>
/// Lists two web view orientations: portrait and landscape.
/// </summary>
public enum UniWebViewOrientation
{
    Portrait,
    LandScape,
}
