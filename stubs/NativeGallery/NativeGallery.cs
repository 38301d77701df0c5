// Stand-in of the NativeGallery plug-in (global class NativeGallery), written from the app's calls
// (FileBrowser, PosterControl, ScreenShootControl); not a copy of the plug-in. A plain device stand-in:
// the "gallery" is a folder. Picking answers with the newest image file of the folder named by the
// setting NATIVE_GALLERY_PICK (null when the setting is missing or the folder holds no image); saving
// writes the image into the folder named by NATIVE_GALLERY_SAVE (default <persistentDataPath>/Gallery).
// Permission is always Granted.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void MediaPickCallback(string path);
    public delegate void MediaSaveCallback(bool success, string path);

    static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

    /// <summary>Folder that saved images go to (setting NATIVE_GALLERY_SAVE).</summary>
    public static string SaveFolder
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable("NATIVE_GALLERY_SAVE");
            return string.IsNullOrEmpty(dir) ? Path.Combine(Application.persistentDataPath, "Gallery") : dir;
        }
    }

    /// <summary>The newest image file of a folder (by write time, then name), or null.</summary>
    internal static string NewestImage(string folder)
    {
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return null;
        return new DirectoryInfo(folder).GetFiles()
            .Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()))
            .OrderByDescending(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal)
            .Select(f => f.FullName).FirstOrDefault();
    }

    /// <summary>The user "picks" the newest image of the NATIVE_GALLERY_PICK folder; the callback gets its path (null when there is none).</summary>
    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        var path = NewestImage(Environment.GetEnvironmentVariable("NATIVE_GALLERY_PICK"));
        callback?.Invoke(path);
        return Permission.Granted;
    }

    /// <summary>Writes the image into the save folder: PNG when the file name ends with .png, else JPG. "{0}" in the name is the date and time.</summary>
    public static Permission SaveImageToGallery(Texture2D image, string album, string filenameFormatted, MediaSaveCallback callback = null)
    {
        string path = null;
        bool ok = false;
        try
        {
            var name = filenameFormatted.Contains("{0}") ? filenameFormatted.Replace("{0}", DateTime.Now.ToString("yyyy-MM-dd 'at' HH.mm.ss")) : filenameFormatted;
            bool png = name.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
            if (!png && !name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)) name += ".jpeg";
            var folder = SaveFolder;
            Directory.CreateDirectory(folder);
            path = Path.Combine(folder, name);
            var stem = Path.GetFileNameWithoutExtension(name);
            var ext = Path.GetExtension(name);
            for (int i = 1; File.Exists(path); i++) path = Path.Combine(folder, stem + " (" + i + ")" + ext);
            File.WriteAllBytes(path, png ? image.EncodeToPNG() : image.EncodeToJPG(100));
            ok = true;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            path = null;
        }
        callback?.Invoke(ok, path);
        return Permission.Granted;
    }

    /// <summary>Reads the file into a new Texture2D, scaled down so that its longer side is at most maxSize (when maxSize &gt; 0); null when it is no image.</summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return null;
        var texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(imagePath))) return null;
        texture.name = Path.GetFileNameWithoutExtension(imagePath);
        if (maxSize > 0 && Math.Max(texture.width, texture.height) > maxSize)
        {
            float scale = (float)maxSize / Math.Max(texture.width, texture.height);
            int w = Math.Max(1, (int)(texture.width * scale)), h = Math.Max(1, (int)(texture.height * scale));
            var small = new Texture2D(w, h);
            var pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = texture.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h);
            small.SetPixels(pixels);
            small.Apply();
            small.name = texture.name;
            texture = small;
        }
        return texture;
    }
}
