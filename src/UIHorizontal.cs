/*
 * Shows a long list in a horizontally scrolling grid while reusing a fixed pool of columnCount ×
 * rowCount item objects. Items fill each column top to bottom, rowCount per column, before moving
 * to the next column. InitData (or Init) must run first to find the ScrollRect, the content and
 * the hidden template. SetOffset is optional, and InitList or Refresh then sizes the content and
 * fills the pool through the callback. On each scroll, OnValueChange works out the first visible
 * index and moves items that left the window to indices that entered it. dic_itemIndex tracks
 * which data index each pooled transform shows.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIHorizontal : MonoBehaviour
{
    //单个节点的宽
    public int itemWidth;
    //单个节点的高
    public int itemHeight;
    //总列
    public int columnCount;
    //总行
    public int rowCount;
    //横向偏移
    public int offsetX = 0;
    //纵向偏移
    public int offsetY = 0;

    private ScrollRect scrollRect;
    private RectTransform itemParent;
    //静态
    private GameObject itemObj;

    //视野大小
    private Vector2 m_maskSize;
    //创建数量
    private int m_createCount;
    //总宽
    private int m_rectWidth;
    //总高
    private int m_rectHeigh;
    //总数量
    private int m_listCount;
    //总列数
    private int columnSum;
    //展示总量
    private int m_showCount;

    //上一次位置
    private int lastStartIndex;
    //当前创建位置
    private int m_startIndex;
    //当前创建结束
    private int m_endIndex;
    private Dictionary<int, Transform> dic_itemIndex = new Dictionary<int, Transform>();

    private Transform m_item;
    //当前容器坐标
    Vector3 curItemParentPos = Vector3.zero;

    private List<int> newIndexList = new List<int>();
    private List<int> changeIndexList = new List<int>();

    private UpdateListItemEvent m_updateItem;

    public delegate void UpdateListItemEvent(Transform item, int index);

    public void Init(int width, int heigh, int column, int row)
    {
        itemWidth = width;
        itemHeight = heigh;
        columnCount = column;
        rowCount = row;
        InitData();
    }

    /// <summary>
    /// 初始化展示物
    /// </summary>
    public void InitData()
    {
        // The early return leaves itemParent unset, so InitList and Refresh need a call here that
        // got past this check.
        m_createCount = columnCount * rowCount;
        if (m_createCount <= 0)
        {
            Debug.LogError("横纵不能为0！");
            return;
        }
        //获取滚轮组件
        scrollRect = transform.GetComponent<ScrollRect>();
        if (scrollRect != null)
        {
            // Removing before adding keeps a repeated InitData from registering OnValueChange
            // twice.
            scrollRect.onValueChanged.RemoveListener(OnValueChange);
            scrollRect.onValueChanged.AddListener(OnValueChange);
        }

        //给内容和头都赋值
        //总高由item决定
        m_rectHeigh =  rowCount * itemHeight;

        //内容范围
        itemParent = transform.Find("Viewport/Content").GetComponent<RectTransform>();
        // With a top-left pivot, content localPosition 0 shows the first column, and the negative
        // y from GetPos runs downward from the top edge.
        itemParent.pivot = new Vector2(0, 1);
        //列表静态物
        itemObj = transform.Find("Viewport/item").gameObject;
        itemObj.SetActive(false);

        RectTransform rectTransform = itemObj.GetComponent<RectTransform>();
        //锚点设置为左上 为规范最好设置一个UI样式
        rectTransform.anchorMin = new Vector2(0, 1);
        rectTransform.anchorMax = new Vector2(0, 1);
        rectTransform.pivot = new Vector2(0, 1);

        //设置容器坐标系
        m_maskSize = GetComponent<RectTransform>().sizeDelta;
    }

    /// <summary>
    /// 设置偏移量
    /// </summary>
    /// <param name="x">横向偏移量</param>
    /// <param name="y">纵向偏移量</param>
    public void SetOffset(int x, int y)
    {
        //横向偏移暂时不考虑
        offsetX = x;
        offsetY = y;
        // Call this after InitData, which overwrites m_rectHeigh, and before InitList, which
        // applies it. With rowCount 3, itemHeight 100 and offsetY 10, this gives (3 - 1) × 110 =
        // 220.
        m_rectHeigh = (rowCount - 1) * (itemHeight + offsetY);
    }
    /// <summary>
    /// count总数量，updateItem刷新回调
    /// </summary>
    public void InitList(int count, UpdateListItemEvent updateItem)
    {
        m_listCount = count;
        m_updateItem = updateItem;
       
        itemParent.transform.localPosition = Vector2.zero;
        // Rounds up to whole columns: 19 items in 2 rows need 9 + 1 = 10 columns.
        columnSum = count / rowCount + (count % rowCount > 0 ? 1 : 0);
        // Ten columns 100 wide with offsetX 0 give 1000. For count 0 the formula yields -offsetX,
        // and Max turns that into 0.
        m_rectWidth = Mathf.Max(0, columnSum * itemWidth + (columnSum - 1) * offsetX);
        itemParent.sizeDelta = new Vector2(m_rectWidth, m_rectHeigh);
        m_showCount = Mathf.Min(count, m_createCount);
        m_startIndex = 0;
        dic_itemIndex.Clear();

        for (int i = 0; i < m_showCount; i++)
        {
            Transform item = GetItem(i);
            SetItem(item, i);
        }
        ShowListCount(itemParent, m_showCount);
    }

    /// <summary>
    /// count总数量，updateItem刷新回调
    /// </summary>
    public void Refresh(int count, UpdateListItemEvent updateItem)
    {
        m_listCount = count;
        m_updateItem = updateItem;

        columnSum = count / rowCount + (count % rowCount > 0 ? 1 : 0);
        m_rectWidth = Mathf.Max(0, columnSum * itemWidth + (columnSum - 1) * offsetX);
        itemParent.sizeDelta = new Vector2(m_rectWidth, m_rectHeigh);
        m_showCount = Mathf.Min(count, m_createCount);
        dic_itemIndex.Clear();

        if (count == 0)
        {
            ShowListCount(itemParent, m_showCount);
            return;
        }

        if (count <= m_createCount)
        {
            m_startIndex = 0;
            m_endIndex = count - 1;
        }
        else
        {
            m_startIndex = GetStartIndex(itemParent.transform.localPosition.x);
            if (m_startIndex + m_createCount >= count)
            {
                // Pulls the window back so it ends on the last item: with 19 items and a pool of
                // 6, a start of 16 becomes 13 and the window covers 13 to 18.
                m_startIndex = count - m_createCount;
                m_endIndex = count - 1;
            }
            else
            {
                m_endIndex = m_startIndex + m_createCount - 1;
            }
        }
        lastStartIndex = m_startIndex;
        if (m_endIndex < m_startIndex)
        {
            Debug.LogError("列表有问题！");
            return;
        }

        for (int i = m_startIndex; i <= m_endIndex; i++)
        {
            Transform item = GetItem(i - m_startIndex);
            SetItem(item, i);
        }
        ShowListCount(itemParent, m_showCount);
    }

    private Transform GetItem(int index)
    {
        Transform item = null;
        // Reuses the child at this position, or clones the template when the pool is short. The
        // template lives under Viewport, not Content, so it is not counted. Called with 0, 1, 2…
        // in order, each clone becomes the next child.
        if (index < itemParent.childCount)
        {
            item = itemParent.GetChild(index);
        }
        else
        {
            //静态预设物克隆
            item = GameObject.Instantiate(itemObj.gameObject).transform;
        }

        item.name = index.ToString();
        item.SetParent(itemParent);
        // SetParent keeps the world transform by default, so the scale is put back to one.
        item.localScale = Vector3.one;
        return item;
    }

    private void SetItem(Transform item, int index)
    {
        dic_itemIndex[index] = item;
        item.localPosition = GetPos(index);
        item.name = index.ToString();
        if (m_updateItem != null)
        {
            m_updateItem(item, index);
        }
    }

    /// <summary>
    /// 计算坐标
    /// </summary>
    /// <returns></returns>
    private Vector2 GetPos(int index)
    {
        //左边少
        int lastMore = 0;
        //offsetX是横向偏移 0 ， offsetY是纵向偏移
        return new Vector2(
            index / rowCount * (itemWidth + offsetX), //横坐标  
            -(index % rowCount) * (itemHeight + offsetY) - lastMore ); //纵坐标
    }
    /// <summary>
    /// 计算开始位置
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    private int GetStartIndex(float x)
    {
        x = -x;
        int lastMore = 0;
        if (x <= itemWidth + lastMore)
        {
            return 0;
        }

        float viewWidth = gameObject.GetComponent<RectTransform>().sizeDelta.x;
        if (x >= itemParent.sizeDelta.x - viewWidth - lastMore)
        {
            if (m_listCount <= m_createCount)
            {
                return 0;
            }
            return m_listCount - m_createCount;
        }
        return ((int)((x - lastMore) / (itemWidth + offsetX)) + (((x - lastMore) % (itemWidth + offsetX)) > 0 ? 1 : 0) - 1) * rowCount;
    }

    /// <summary>
    /// 展示多少个数量
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="num"></param>
    private void ShowListCount(Transform trans, int num)
    {
        // Nothing changes when there are fewer children than num.
        if (trans.childCount < num)
        {
            return;
        }
        for (int i = 0; i < num; i++)
        {
            trans.GetChild(i).gameObject.SetActive(true);
        }
        for (int i = num; i < trans.childCount; i++)
        {
            trans.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 滑动数据
    /// </summary>
    /// <param name="pos"></param>
    private void OnValueChange(Vector2 pos)
    {
        curItemParentPos = itemParent.transform.localPosition;

        if (m_listCount <= m_createCount)
        {
            return;
        }
        m_startIndex = GetStartIndex(itemParent.transform.localPosition.x);
        if (m_startIndex + m_createCount >= m_listCount)
        {
            m_startIndex = m_listCount - m_createCount;
            m_endIndex = m_listCount - 1;
        }
        else
        {
            m_endIndex = m_startIndex + m_createCount - 1;
        }

        if (m_startIndex == lastStartIndex)
        {
            return;
        }
        lastStartIndex = m_startIndex;

        newIndexList.Clear();
        changeIndexList.Clear();

        for (int i = m_startIndex; i <= m_endIndex; i++)
        {
            newIndexList.Add(i);
        }

        foreach (var indexKV in dic_itemIndex)
        {
            int index = indexKV.Key;
            if (index >= m_startIndex && index <= m_endIndex)
            {
                if (newIndexList.Contains(index))
                {
                    newIndexList.Remove(index);
                }
                continue;
            }
            changeIndexList.Add(indexKV.Key);
        }
        for (int j = 0; j < newIndexList.Count && j < changeIndexList.Count; j++)
        {
            int changeIndex = changeIndexList[j];
            int newIndex = newIndexList[j];
            //判断边界
            if(newIndex >= 0 && newIndex < m_listCount)
            {
                m_item = dic_itemIndex[changeIndex];
                dic_itemIndex.Remove(changeIndex);
                SetItem(m_item, newIndex);
            }
           
        }
    }
}
