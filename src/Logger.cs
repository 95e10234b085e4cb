/*
 * Sends messages to Unity's console at log, warning or error level, but only in development
 * builds; release builds drop every message.
 */
using UnityEngine;

class Logger
{
    public Logger()
    {
    }

    public static bool IsPutLog()
    {
        return Debug.isDebugBuild;
    }

    public static void Log(object obj)
    {
        if (IsPutLog())
            Debug.Log(obj);
    }

    public static void LogWarning(object obj)
    {
        if (IsPutLog())
            Debug.LogWarning(obj);
    }

    public static void LogError(object obj)
    {
        if (IsPutLog())
            Debug.LogError(obj);
    }
}
