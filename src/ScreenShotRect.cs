using UnityEngine;
using System.Collections;
using System;
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Captures a scrolling panel page by page and stitches the pages into one PNG under
/// persistentDataPath, overwriting any earlier capture.
/// </summary>
public class ScreenShotRect : MonoBehaviour {

    public RectTransform rectT;

    private int width;
    private int height;

    private Transform rectTransformParent;
    private GameObject screenShotGO;

    private Vector2 offsetMinValues;
    private Vector2 offsetMaxValues;
    private Vector3 localScaleValues;
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Space starts a new capture each time it is pressed; two captures running together
            // would both move the same content and write the same file.
            StartCoroutine(CombineTex());
        }
    }

    IEnumerator CombineTex()
    {

        //第一张纹理大小 使用屏幕宽高
        int outWidth;

        outWidth = Screen.width;

        
        print(gameObject.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>().sizeDelta);
        print(gameObject.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>().rect.size);
        print("---------");
        print(gameObject.GetComponent<RectTransform>().sizeDelta);
        print( gameObject.GetComponent<RectTransform>().rect.size);
        print("--------");
        print(Screen.height);
        //关闭滚动
        gameObject.GetComponentInChildren<InfiniteVerticalScroll>().enabled = false;
        gameObject.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>().localPosition = Vector3.zero;

        //内容的总高度
        float totalHeight = gameObject.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>().rect.size.y;
        //输出一张贴图的高度
        float minHeight = gameObject.GetComponent<RectTransform>().sizeDelta.y;
        //经过计算，拍摄张数
        int texCount = ((int)totalHeight - 1) / (int)minHeight;

        List<Texture2D> combineTex = new List<Texture2D>();
        // Runs texCount + 1 times. The last pass grabs only the leftover strip. For example, a
        // total of 2500 and a page of 1000 give texCount 2 and three captures; a total of exactly
        // 2000 gives texCount 1, so the last capture is a full page.
        for (int i = 0; i <= texCount; i++)
        {
            int h = Screen.height;
            if (i == texCount)
            {
                // Converts panel units to screen pixels. Both operands are float, so the ratio is
                // not truncated.
                float scale = Screen.width / this.gameObject.GetComponent<RectTransform>().sizeDelta.x;
                // overrun is how far the last page would run past the content. With the numbers above
                // it is 1000 * 3 - 2500 = 500, so the last strip is 500 panel units high before
                // scaling.
                float overrun = minHeight * (i+1) - totalHeight;
                h = (int) ((minHeight - overrun) * (scale));

            }
            // The coroutine is awaited so that returnedTexture holds this page before it is read.
            yield return StartCoroutine(TakeMainTex(h));
            combineTex.Add(returnedTexture);

            //移动主体
            gameObject.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>().localPosition = new Vector3(0, gameObject.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>().localPosition.y + minHeight, 0);
        }

        //回归主体
        gameObject.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>().localPosition = Vector3.zero;
        //开启滚动
        gameObject.GetComponentInChildren<InfiniteVerticalScroll>().enabled = true;
        // The pages were captured top first, but MergeImage fills from y = 0, which is the bottom
        // row of a Texture2D. Reversing puts the first page at the top.
        combineTex.Reverse();
        Texture2D texR = MergeImage(combineTex);
        foreach (Texture2D page in combineTex) Destroy(page);
        byte[] pngTexR;
        pngTexR = texR.EncodeToPNG();
        Destroy(texR);
        File.WriteAllBytes(Application.persistentDataPath + "/ScreenShotRect.png", pngTexR);
    }

    private Texture2D returnedTexture;
    IEnumerator TakeMainTex(int height)
    {
        // ReadPixels reads the current render target, so it has to run after the frame finishes
        // rendering.
        yield return new WaitForEndOfFrame();
        Texture2D tex = new Texture2D(Screen.width , height, TextureFormat.RGB24, false);
        // The origin is bottom-left, so y = Screen.height - height takes the top `height` rows of
        // the screen.
        tex.ReadPixels(new Rect(0,Screen.height - height, Screen.width , height), 0, 0);
        tex.Apply();
        returnedTexture = tex;
    }

    /// <summary>
    /// Stacks the textures bottom-up in list order. The output width is Screen.width and the height
    /// is the sum of all heights. An empty list gives null.
    /// </summary>
    public Texture2D MergeImage(List<Texture2D> tex)
    {
        if (tex.Count == 0)  return null;
        //输出
        Texture2D outputTex;

        //第一张纹理大小 使用屏幕宽高
        int outWidth;
        //第一张纹理大小 使用屏幕宽高
        int outHeight = 0;

        outWidth = Screen.width;

        for (int i = 0; i < tex.Count; i++)
        {
            outHeight += tex[i].height;
        }

        outputTex = new Texture2D(outWidth, outHeight);

        int offsetX = 0;
        int offsetY = 0;

        for (int i = 0; i < tex.Count; i++)
        {
            Color32[] cols = tex[i].GetPixels32(0);
            // Each texture after the first starts directly above the one before it, so the offsets
            // add up the earlier heights.
            if (i > 0)
                outputTex.SetPixels32(offsetX, offsetY += tex[i - 1].height, tex[i].width, tex[i].height, cols);
            else
                outputTex.SetPixels32(offsetX, offsetY, tex[i].width, tex[i].height, cols);
        }
        outputTex.Apply();
        
        return outputTex;
    }

    /// <summary>
    /// Moves rectT under a temporary overlay canvas with a constant pixel size, so that its rect
    /// size equals its size in screen pixels for the capture.
    /// </summary>
    private void createCanvasWithRectTransform()
    {
        // take the original parent of the rectTransform
        rectTransformParent = rectT.parent;

        // take the original values of the rectTransform
        offsetMinValues = rectT.offsetMin;
        offsetMaxValues = rectT.offsetMax;
        localScaleValues = rectT.localScale;

        screenShotGO = new GameObject("ScreenShotGO");

        // never let the screenshot object be child of another or the orientation
        // will be wrong
        screenShotGO.transform.parent = null;

        Canvas screenshotCanvas = screenShotGO.AddComponent<Canvas>();
        screenshotCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

        CanvasScaler screenshotCanvasScaler =
        screenShotGO.AddComponent<CanvasScaler>();

        screenshotCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        screenShotGO.AddComponent<GraphicRaycaster>();


        // Reparenting can change the offsets and scale, so the saved values are applied again
        // afterwards.
        rectT.SetParent(screenShotGO.transform);

        // reset the original values in a new parent
        rectT.offsetMin = offsetMinValues;
        rectT.offsetMax = offsetMaxValues;
        rectT.localScale = localScaleValues;

        // update canvas
        Canvas.ForceUpdateCanvases();

        // now we can take a picture of this new canvas
        StartCoroutine(takeScreenShot());
    }    

    private IEnumerator takeScreenShot()
    {

        // wait for graphics to render
        yield return new WaitForEndOfFrame();

        // get size of rectT
        width = Convert.ToInt32(rectT.rect.width);
        height = Convert.ToInt32(rectT.rect.height);

        // get screen position

        Vector2 rectTPosition = rectT.transform.position;
        // Assumes a centred pivot: position minus half the size gives the lower-left corner on
        // screen.
        float rectTPositionX = rectTPosition.x - (width/2);
        float rectTPositionY = rectTPosition.y - (height/2);

        // create screenshot
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(rectTPositionX,rectTPositionY,width,height), 0, 0);
        tex.Apply();

        
        yield return 0;

        byte[] pngTex;
        pngTex = tex.EncodeToPNG();
        Destroy(tex);
        File.WriteAllBytes(Application.persistentDataPath+ "/ScreenShotRect.png", pngTex);

        // remove screenShotGO
        if (rectTransformParent != null)
        {
            rectT.SetParent(rectTransformParent);

            // reset the original values in a new parent
            rectT.offsetMin = offsetMinValues;
            rectT.offsetMax = offsetMaxValues;
            rectT.localScale = localScaleValues;
            Destroy(screenShotGO);

        }
        Debug.Log("Picture taken");
    }
}
