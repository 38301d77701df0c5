// Stand-in of the NativeCamera plug-in (global class NativeCamera), written from the app's calls
// (FileBrowser); not a copy of the plug-in. A plain device stand-in: "taking a picture" answers with
// the newest image file of the folder named by the setting NATIVE_CAMERA_PICK (when missing, the
// NATIVE_GALLERY_PICK folder); null when there is none. Permission is always Granted.
using System;
using UnityEngine;

public static class NativeCamera
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public enum PreferredCamera { Default = -1, Rear = 0, Front = 1 }

    public delegate void CameraCallback(string path);

    public static Permission TakePicture(CameraCallback callback, int maxSize = -1, bool saveAsJPEG = true, PreferredCamera preferredCamera = PreferredCamera.Default)
    {
        var folder = Environment.GetEnvironmentVariable("NATIVE_CAMERA_PICK");
        if (string.IsNullOrEmpty(folder)) folder = Environment.GetEnvironmentVariable("NATIVE_GALLERY_PICK");
        callback?.Invoke(NativeGallery.NewestImage(folder));
        return Permission.Granted;
    }

    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
        => NativeGallery.LoadImageAtPath(imagePath, maxSize, markTextureNonReadable, generateMipmaps, linearColorSpace);
}
