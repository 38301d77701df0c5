// Stand-in of the Redspots screenshot plug-in (namespace Redspots.Plugins), written from the app's calls
// (ScreenShootControl); not a copy of the plug-in. The app only fetches the PhotoBehavior component and
// subscribes to the ScreenshotFinished events; nothing here takes screenshots, so nothing raises them.
using System;
using UnityEngine;

namespace Redspots.Plugins
{
    public class PhotoBehavior : MonoBehaviour { }

    public static class PhotoEditor { public static event Action ScreenshotFinished; }

    public static class PhotoAndroid { public static event Action ScreenshotFinished; }

    public static class PhotoIOS { public static event Action ScreenshotFinished; }
}
