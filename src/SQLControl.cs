using UnityEngine;

/// <summary>
/// 本地数据库控制（MenuProduct、MenuSample 中的 _sqlMaterialControl 字段，没有被调用）。
/// </summary>
public class SQLControl : MonoBehaviour
{
}
