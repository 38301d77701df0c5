using UnityEngine.UI;

/// <summary>
/// 海报的竖向滚动区域（ScrollRect）；截长图时关闭它并逐段移动 content。
/// </summary>
public class InfiniteVerticalScroll : ScrollRect
{
}
