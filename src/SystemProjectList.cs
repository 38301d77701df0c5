/*
 * Rebuilds the row of page buttons for a paged product list. Init destroys the existing buttons,
 * works out the page count from _productData and _perNumber, and instantiates BtnPage prefabs
 * under _pagePanelObj, at most ten of them, laid out 100 units apart. Each numbered button gets an
 * NGUI click delegate that calls InitSystemProject on _systemProjectObj with the button's label
 * object; ellipsis buttons get none. The button whose text equals SystemProjectPanel._currentPage
 * is toggled on, and its slot is stored in _currentPageIndex.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 项目列表
/// SystemProjectList.cs
/// </summary>
public class SystemProjectList : MonoBehaviour {

	public SystemProjectPanel _systemProjectObj;
	public List<object> _productData;	//产品数据
	/// <summary>
	/// Slot of the highlighted button within the row (0 to 9), not a page number; it is set only
	/// when a button's label matches the current page.
	/// </summary>
	public int _currentPageIndex = 0;	//当前页Index
	/// <summary>
	/// Products per page. It is the divisor in the page count, so it must be above zero.
	/// </summary>
	public int _perNumber;				//每页数量
	public GameObject _pagePanelObj;	//页数Panel

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}

    //打开分页界面
    //产生分页按钮
    public void Init(int page)
    {
        //清除页码
        for (int i = 0; i < _pagePanelObj.transform.childCount; i++)
        {
            // Destroy only takes effect after the current frame's update, so childCount stays
            // fixed while this loop runs and each old button is reached by index.
            Destroy(_pagePanelObj.transform.GetChild(i).gameObject);
        }

        // Ceiling division: 23 products at 10 per page give 2 full pages plus a remainder, so 3
        // pages. An empty list gives 0 pages, and no buttons are made.
        int maxNumber = (_productData.Count % _perNumber == 0 ? _productData.Count / _perNumber : _productData.Count / _perNumber + 1);

        //最大页数大于10页才启动多余方式
        if (maxNumber > 10)
        {
            //当前页靠前的情况
            if (10 - page >= 5 && maxNumber - page > 6)
            {
                // Near-start layout, taken when page is 5 or less and more than six pages lie
                // beyond it. With 20 pages and page 3, the row reads 1 2 3 4 5 6 7 8 ... 20.
                for (int i = 0; i < 10; i++)
                {
                    GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                    go.transform.parent = _pagePanelObj.transform;
                    go.transform.localScale = Vector3.one;
                    // Slots run from x = -460 to x = 440 in steps of 100.
                    go.transform.localPosition = new Vector3(-460 + (100) * i, 0, 0);

                    if (i == 8)
                    {
                        // The ellipsis slot gets no click delegate, so pressing it calls nothing.
                        go.GetComponentInChildren<UILabel>().text = "...";
                    }
                    else if (i == 9)
                    {
                        go.GetComponentInChildren<UILabel>().text = maxNumber.ToString();
                        // The delegate's first parameter is bound to the label's GameObject, so
                        // InitSystemProject receives the clicked button's label object.
                        EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                        onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                        go.GetComponent<UIButton>().onClick.Add(onClick);

                    }
                    else
                    {
                        go.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                        EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                        onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                        go.GetComponent<UIButton>().onClick.Add(onClick);

                    }
                    // Selection follows SystemProjectPanel._currentPage rather than the page
                    // argument, and an ellipsis label never matches it.
                    if (go.GetComponentInChildren<UILabel>().text == SystemProjectPanel._currentPage.ToString())
                    {
                        go.GetComponent<UIToggle>().value = true;
                        _currentPageIndex = i;
                    }
                }
            }
            else
            {
                //当后面页数大于6页时
                if (maxNumber - page > 6)
                {
                    // Middle layout: first page, ellipsis, the six pages from page - 4 to page +
                    // 1, ellipsis, last page. With 20 pages and page 10, the row reads 1 ... 6 7 8
                    // 9 10 11 ... 20.
                    for (int i = 0; i < 10; i++)
                    {
                        GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        go.transform.parent = _pagePanelObj.transform;
                        go.transform.localScale = Vector3.one;
                        go.transform.localPosition = new Vector3(-460 + (100) * i, 0, 0);

                        if (i == 0)
                        {
                            go.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                            onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                            go.GetComponent<UIButton>().onClick.Add(onClick);

                        }
                        else if (i == 1)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 8)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 9)
                        {
                            go.GetComponentInChildren<UILabel>().text = maxNumber.ToString();
                            EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                            onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                            go.GetComponent<UIButton>().onClick.Add(onClick);

                        }
                        else
                        {
                            // Slots 2 to 7 map to page - 4 through page + 1.
                            go.GetComponentInChildren<UILabel>().text = (page + i - 6).ToString();
                            EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                            onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                            go.GetComponent<UIButton>().onClick.Add(onClick);

                        }

                        if (go.GetComponentInChildren<UILabel>().text == SystemProjectPanel._currentPage.ToString())
                        {
                            go.GetComponent<UIToggle>().value = true;
                            _currentPageIndex = i;
                        }
                    }

                }

                else   //接近最后一页
                {
                    // Tail layout: firstRight = maxNumber - 9 makes the loop run exactly ten
                    // times. With 20 pages, firstRight is 11, the first two slots show 1 and ...,
                    // and slots 2 to 9 show 13 through 20.
                    int firstRight = maxNumber - 7 - 2;
                    for (int i = firstRight; i <= maxNumber; i++)
                    {
                        GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        go.transform.parent = _pagePanelObj.transform;
                        go.transform.localScale = Vector3.one;
                        // Position uses the offset from firstRight, so the row starts at the same
                        // left slot as in the other layouts.
                        go.transform.localPosition = new Vector3(-460 + (100) * (i - firstRight), 0, 0);

                        if (i == firstRight)
                        {
                            go.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                            onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                            go.GetComponent<UIButton>().onClick.Add(onClick);

                        }
                        else if (i == firstRight + 1)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == maxNumber)
                        {
                            go.GetComponentInChildren<UILabel>().text = maxNumber.ToString();
                            EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                            onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                            go.GetComponent<UIButton>().onClick.Add(onClick);

                        }
                        else
                        {
                            go.GetComponentInChildren<UILabel>().text = (i).ToString();
                            EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                            onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                            go.GetComponent<UIButton>().onClick.Add(onClick);

                        }
                        //当前状态为page
                        if (go.GetComponentInChildren<UILabel>().text == SystemProjectPanel._currentPage.ToString())
                        {
                            go.GetComponent<UIToggle>().value = true;
                            // Stored as the slot offset, matching the 0-9 slot index used by the
                            // other layouts.
                            _currentPageIndex = i - firstRight;
                        }
                    }
                }
            }
        }
        //不超过10页，即为自然页
        else
        {
            // Ten pages or fewer: one button per page, labelled 1 to maxNumber, with no ellipsis.
            for (int i = 0; i < maxNumber; i++)
            {
                GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                go.transform.parent = _pagePanelObj.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = new Vector3(-460 + (100) * i, 0, 0);

                go.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                EventDelegate onClick = new EventDelegate(_systemProjectObj.GetComponent<SystemProjectPanel>(), "InitSystemProject");
                onClick.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;
                go.GetComponent<UIButton>().onClick.Add(onClick);
                //控制按钮为被选中为显示状态
                if (go.GetComponentInChildren<UILabel>().text == SystemProjectPanel._currentPage.ToString())
                {
                    go.GetComponent<UIToggle>().value = true;
                    _currentPageIndex = i;
                }
            }
        }
    }
}
