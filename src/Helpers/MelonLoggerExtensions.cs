using System.Diagnostics;
using MelonLoader;

namespace CustomStack.Helpers; 

public static class MelonLoggerExtensions
{
    /// <summary>
    /// Output goes through MelonDebug.Msg, so it appears only when MelonLoader runs in debug mode.
    /// </summary>
    public static void Debug(this MelonLogger.Instance logger, string message, bool stacktrace = true)
    {
        MelonDebug.Msg(stacktrace ? $"[{GetCallerInfo()}] {message}" : message);
    }
    private static string GetCallerInfo()
{
    var stackTrace = new StackTrace();
    
    // Skip this method and the logging call itself
    for (var i = 2; i < stackTrace.FrameCount; i++)
    {
        var stackFrame = stackTrace.GetFrame(i);
        var method = stackFrame!.GetMethod();
        var declaringType = method?.DeclaringType;
            
        // Frames whose method has no declaring type are passed over; the first frame that has one
        // is reported.
        if (declaringType == null) continue;
        return $"{declaringType.FullName}.{method!.Name}";
    }
        
    return "unknown";
}
}
