using System.Globalization;
using System.Linq;
using UnityEngine;

namespace TCGShopBetterPackOpener.Extensions;

public static class VectorExtensions
{
    // A machine's position as the save file's key, read back by StringToVector
    public static string FormattedString(this Vector3 vector) =>
        string.Join(";", new[] { vector.x, vector.y, vector.z }.Select(f => f.ToString(CultureInfo.InvariantCulture)));

    public static Vector3 StringToVector(this string text)
    {
        float[] parts = text.Split(';').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(parts[0], parts[1], parts[2]);
    }
}
