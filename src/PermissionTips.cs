using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 权限提示框：_tipsObj 显示去系统设置里允许访问相册/相机的说明。
/// </summary>
public class PermissionTips : MonoBehaviour
{
    public Text _tipsObj;
}
