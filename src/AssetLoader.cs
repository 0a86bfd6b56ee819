/*
 * Turns an image embedded in the assembly's resources into a sprite, returning null when the
 * resource is missing or its bytes do not decode as an image.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Narrator;

internal static class AssetLoader
{
    private static string _assetFolder = "assets";
    public static Sprite LoadEmbeddedSprite(string resourceName)
    {
        // Manifest resource names are dotted paths, so "icon.png" is looked up as
        // "Narrator.assets.icon.png".
        resourceName = "Narrator." + _assetFolder + "." + resourceName;
        Logger.Log("Finding the asset at " + resourceName);
        var assembly = Assembly.GetExecutingAssembly();
        using (var stream = assembly.GetManifestResourceStream(resourceName))
        {
            if (stream == null)
                return null;

            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(2, 2);
            if (ImageConversion.LoadImage(texture, buffer))
            {
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f));
            }
        }

        Logger.Log("Asset could not be found");
        return null;
    }
}
