/*
 * Rebuilds a grid of copies of the parent's first child in one call. Earlier copies are queued for
 * destruction and the template is hidden. Each list entry then gets a clone, placed by its row and
 * column and passed to the caller's delegate. Finally the parent's height is resized to fit the
 * rows.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 通用列表：parent 下的第一个子物体是列表项模板（布局时隐藏），每条数据复制一个模板放到 parent 下，
/// 按行距 rowDistance、列距 columnDistance 从模板的位置开始排成网格（列数 = parent 宽度 / 列距，至少 1 列），
/// 再交给 SetElement 回调填入数据。再次调用时先删除上次生成的项。
/// </summary>
public class BaseList<T>
{
    //把一条数据填到列表项上，返回填好的列表项
    public delegate Transform SetElement(Transform item, T data);

    public void SetParam(List<T> list, SetElement setElement, Transform parent, float rowDistance, float columnDistance)
    {
        if (parent.childCount == 0)
        {
            Debug.LogError("BaseList: " + parent.name + " 下没有列表项模板");
            return;
        }
        Transform template = parent.GetChild(0);
        // Object.Destroy only takes effect at the end of the frame, so the old copies still sit
        // under parent while the new clones are added after them; index 0 is never visited, so the
        // template is kept.
        for (int i = parent.childCount - 1; i > 0; i--)
        {
            Object.Destroy(parent.GetChild(i).gameObject);
        }
        // Clones copy the inactive state of the template, which is why each one is set active
        // again after Instantiate.
        template.gameObject.SetActive(false);

        int columnCount = 1;
        RectTransform parentRect = parent as RectTransform;
        if (parentRect != null && columnDistance > 0)
        {
            // Width 500 and columnDistance 160 give 3.125, truncated to 3 columns; width 100 gives
            // 0, raised to 1. A parent that is not a RectTransform, or a columnDistance of 0 or
            // less, keeps 1 column.
            columnCount = Mathf.Max(1, (int)(parentRect.rect.width / columnDistance));
        }

        Vector3 startPos = template.localPosition;
        for (int i = 0; i < list.Count; i++)
        {
            // With 3 columns, item 7 lands in row 2, column 1, so it sits at startPos +
            // (columnDistance, -2 * rowDistance).
            int row = i / columnCount;
            int column = i % columnCount;
            GameObject item = Object.Instantiate(template.gameObject, parent);
            item.name = i.ToString();
            item.SetActive(true);
            item.transform.localPosition = startPos + new Vector3(column * columnDistance, -row * rowDistance, 0);
            setElement(item.transform, list[i]);
        }

        //内容高度随行数变化，便于滚动
        if (parentRect != null)
        {
            // Rounds up: 7 items in 3 columns give (7 + 2) / 3 = 3 rows; an empty list gives
            // height 0. The template's own offset is not added.
            int rowCount = (list.Count + columnCount - 1) / columnCount;
            parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x, rowCount * rowDistance);
        }
    }
}
