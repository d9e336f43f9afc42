using Newtonsoft.Json;

namespace TELTATRO.Common.OtherExtensions;

/// <summary>
/// JSON text of any object.
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// The object's JSON text.
    /// </summary>
    public static string ToJson(this object obj)
    {
        return JsonConvert.SerializeObject(obj);
    }

    /// <summary>
    /// The object's JSON text; the same as <see cref="ToJson"/>.
    /// </summary>
    public static string ObjectToJson(this object obj)
    {
        return obj.ToJson();
    }
}
