/// <summary>
/// Static getters that read UnityEngine.Screen on every call, in pixels, so resizes are reflected.
/// </summary>
public class UniWebViewHelper
{
    /// <summary>
    /// Window Screen height.
    /// </summary>
    /// <value>The height of the screen.</value>
    public static int screenHeight
    {
        get
        {
            return UnityEngine.Screen.height;
        }
    }

    /// <summary>
    /// Window Screen width.
    /// </summary>
    /// <value>The width of the screen.</value>
    public static int screenWidth
    {
        get
        {
            return UnityEngine.Screen.width;
        }
    }
}
