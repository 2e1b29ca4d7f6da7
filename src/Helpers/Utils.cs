using Il2CppInterop.Runtime.InteropTypes;

namespace CustomStack.Helpers;

public static class Utils
{
    /// <summary>
    /// Type test for IL2CPP proxy objects, which `is` can't do: casts with TryCast. A null object
    /// gives false.
    /// </summary>
    public static bool Is<T>(this Il2CppObjectBase obj, out T result) where T : Il2CppObjectBase
    {
        result = obj?.TryCast<T>();
        return result != null;
    }
}
