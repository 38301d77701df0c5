/*
 * GameMain is a lazily created singleton, not a component, that holds app-wide state. This covers
 * the selected wall, furniture and mesh, the touch and panel modes, the shared asset bundle cache
 * keyed by file hash and a static undo stack of material changes. It also has an online check that
 * can be forced off, a whitespace stripper and a texture resampler that smooths with a 3×3 kernel.
 * CombineMsLinker only groups three GameObject references.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GameMain
{
    public static string _brandID = "103";
    public static string _userType = "2";
    public static string _panoramicType = "2";
    public static bool _showSample = true;

    //单例模式
    private static GameMain instance;
    public static bool IsMultiChooseWall = false;
    /// <summary>
    /// Creates the instance on first call and returns that same instance afterwards.
    /// </summary>
    public static GameMain GetInstance()
    {
        if (instance == null)
        {
            instance = new GameMain();

        }
        return instance;
    }

    //记录当前的 材料属性信息
    public struct MaterialInfo
    {
        /// <summary>
        /// Position of the changed renderer in the model's _furnitureMeshRenderer list, or -1 if it
        /// was not found there.
        /// </summary>
        public int meshRenderIndex;
        public string id;
        public string title;
        /// <summary>
        /// A copy of the renderer's first material made before the change.
        /// </summary>
        public Material material;
    }
    /// <summary>
    /// Each material change pushes the state it replaces, so the newest previous state is always on
    /// top.
    /// </summary>
    public static Stack<MaterialInfo> stackMaterials = new Stack<MaterialInfo>();

    /// <summary>
    /// Resamples tex to width×height. Each output pixel is a weighted sum of nine bilinear samples
    /// one target pixel apart: 1/4 for the centre, 1/8 for each side and 1/16 for each corner,
    /// which add up to 1. The source must be readable for GetPixelBilinear.
    /// </summary>
    public Texture2D CompressTexture(Texture2D tex, int width, int height)
    {
        Texture2D target = new Texture2D(width, height);
        Color[] colors = new Color[target.width * target.height];
        // With a power of 1, Mathf.Pow leaves every coordinate as it is.
        float powerValue = 1f;
        for (int i = 0; i < target.height; i++)
        {
            for (int j = 0; j < target.width; j++)
            {
                // Maps column j onto 0..1 so the first and last columns sample the texture edges.
                // Example: with width 3, j = 1 gives 0.5, and its left and right neighbours give 0
                // and 1.
                float x_new = (j) * 1.0f / (target.width - 1);
                float y_new = (i) * 1.0f / (target.height - 1);
                float x_new2 = Mathf.Pow(x_new, powerValue);
                float y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_center = tex.GetPixelBilinear(x_new2, y_new2);

                // At the border, neighbour coordinates fall outside 0..1, and GetPixelBilinear
                // then follows the texture's wrap mode.
                x_new = (j - 1) * 1.0f / (target.width - 1);
                y_new = (i) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_left = tex.GetPixelBilinear(x_new2, y_new2);

                x_new = (j + 1) * 1.0f / (target.width - 1);
                y_new = (i) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_right = tex.GetPixelBilinear(x_new2, y_new2);

                x_new = (j + 1) * 1.0f / (target.width - 1);
                y_new = (i - 1) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_downright = tex.GetPixelBilinear(x_new2, y_new2);

                x_new = (j) * 1.0f / (target.width - 1);
                y_new = (i - 1) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_down = tex.GetPixelBilinear(x_new2, y_new2);

                x_new = (j - 1) * 1.0f / (target.width - 1);
                y_new = (i - 1) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_downleft = tex.GetPixelBilinear(x_new2, y_new2);

                x_new = (j + 1) * 1.0f / (target.width - 1);
                y_new = (i + 1) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_upright = tex.GetPixelBilinear(x_new2, y_new2);

                x_new = (j) * 1.0f / (target.width - 1);
                y_new = (i + 1) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_up = tex.GetPixelBilinear(x_new2, y_new2);

                x_new = (j - 1) * 1.0f / (target.width - 1);
                y_new = (i + 1) * 1.0f / (target.height - 1);
                x_new2 = Mathf.Pow(x_new, powerValue);
                y_new2 = Mathf.Pow(y_new, powerValue);
                Color c_upleft = tex.GetPixelBilinear(x_new2, y_new2);

                Color c = c_center * 0.25f + c_left * 0.125f + c_right * 0.125f + c_downright * 0.0625f + c_down * 0.125f + c_downleft * 0.0625f + c_upright * 0.0625f + c_up * 0.125f + c_upleft * 0.0625f;
                // Row-major order, which is the layout SetPixels expects.
                colors[i * target.width + j] = c;
            }
        }
        target.SetPixels(colors);
        // Apply uploads the pixels written by SetPixels to the GPU.
        target.Apply();
        return target;
    }

    public enum TouchState
    {
        RoamingWorld, //漫游 场景
        Idle, //什么都不选择都不移动
        Paint, //墙体（包括基本信息选择和柱子）
        MoveWall, //墙体移动
        MoveFurniture, //家具组件移动状态 fun
        MoveInputText, //墙体文字信息输入中
        FurnitureModelChecked, //家具模型被选中
        AreaEditor, //Area编辑中
        AreaEditorRoamingWorld, //Area编辑时的漫游
    }

    //全局单项选择设置
    public TouchState CurrentTouchState = TouchState.Paint;
    //当前家具面板状态
    public enum FurniturePanelState
    {
        None,
        Fruniture,
        Wall,
    }
    //全局单项选择设置
    public FurniturePanelState CurrentFurniturePanelState = FurniturePanelState.Fruniture;


    //当前在墙体编辑中选中的墙体集合 未用到
    public List<GameObject> SelectedWallCombination = new List<GameObject>();

    //选中的墙体
    public GameObject SelectedWall;
    //选中的家具
    public GameObject SelectedFurniture;
    //选中的家具模型
    public GameObject Model;

    //目前打开的工程ID
    public string OpenProjectId = "1";
    public string OpenProjectName = "模型1";
    //室外模型固定id
    public string OutDoorModelId = "40";
    //室内布光保存，arvr进入绘样进入前台
    public string EffectId = "";
    public string OutdoorDiyId = "";
    public string OutdoorSkyboxId = "";
    public List<GameObject> RPCList = new List<GameObject>();
    public Dictionary<string, int> OrderListProducts = new Dictionary<string, int>();

    //检查网络，仅用于本地测试用
    public bool ForceOffline = false;

    //检查是否有网络
    public static bool CheckInternet()
    {
        // Reports offline when the platform sees no network or when ForceOffline is set.
        // Reachability only shows that a network route exists, not that the server can be reached.
        if (Application.internetReachability == NetworkReachability.NotReachable
            || GetInstance().ForceOffline
        )
            return false;
        return true;
    }

    //使贴图变“成”全局变量
    //当前被切换的家具贴图的模型对象
    public GameObject SellectedChangeMesh;
    /// <summary>
    /// Keyed by the hash of a package file, so the same bytes under any name share one loaded
    /// bundle; swatches remove an entry before downloading its package again.
    /// </summary>
    public Dictionary<string, AssetBundle> LoadedAssetbundle = new Dictionary<string, AssetBundle>();
    //贴图缩放
    public float MaterialScale = 1;

    /// <summary>
    /// Removes every whitespace character, not only those at the ends. Example: "a b\n" gives "ab".
    /// </summary>
    public static string RemoveTrim(string str)
    { return System.Text.RegularExpressions.Regex.Replace(str, @"\s", ""); }

    //室外下载,参数的存取设置
    public bool _outdoorDownloading = false;
}

/// <summary>
/// Only stores the three references passed to its constructor.
/// </summary>
public class CombineMsLinker
{
    public GameObject mObj;
    public GameObject parentObj;
    public GameObject comibneM;
    public CombineMsLinker(GameObject mObj, GameObject parentObj, GameObject comibneM)
    {
        this.mObj = mObj;
        this.parentObj = parentObj;
        this.comibneM = comibneM;
    }
}
