/*
 * Passes each list item's drag to the two static events, with the item's GameObject as the
 * argument, while the NGUI base class still moves and drops the item.
 */
using UnityEngine;

/// <summary>
/// 方案分类排序编辑里的拖拽项（NGUI 拖拽）：开始拖拽时把自己的名字（排序序号）记在 realName，
/// 拖拽中发出 Draging，松手时发出 DragEnd，由 Menu_Class 根据名字重新排序。
/// </summary>
public class ExampleDragDropItem : UIDragDropItem
{
    public delegate void EventHandler(GameObject obj);
    public delegate void EventHandler1(GameObject obj);

    //拖拽中
    public static event EventHandler Draging;
    //拖拽结束
    public static event EventHandler1 DragEnd;

    //拖拽开始时的名字（原来的序号）
    public string realName;

    protected override void OnDragDropStart()
    {
        // The name is stored before the base start step runs, so realName holds the name the item
        // had when the drag began.
        realName = gameObject.name;
        base.OnDragDropStart();
    }

    protected override void OnDragDropMove(Vector2 delta)
    {
        base.OnDragDropMove(delta);
        // The events are static, so moves of every item reach every subscriber. The null check
        // skips raising when nobody subscribed.
        if (Draging != null)
        {
            Draging(gameObject);
        }
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        // The base release runs before DragEnd, so subscribers see the item after the drop step.
        base.OnDragDropRelease(surface);
        if (DragEnd != null)
        {
            DragEnd(gameObject);
        }
    }
}
