/*
 * Rebuilds a row of at most ten page buttons under _pagePanelObj each time Init runs. Init
 * destroys the old buttons and works out the page count from _productData.Count and _perNumber. It
 * then picks one of five layouts: every page when there are ten or fewer, or otherwise a ten-slot
 * window with "..." gaps chosen from the page argument. Clicking a numbered button calls
 * InitBtnProjectObj on the Menu component of _menuObj, passing the button's label object. The
 * button whose label equals Menu._currentPage is switched on, and its slot is stored in
 * _currentPageIndex.
 */
using System.Collections.Generic;
using UnityEngine;
public class MenuMainProjectList : MonoBehaviour
{
    #region 变量
    /// <summary>
    /// Its Menu component receives the InitBtnProjectObj call from every numbered button.
    /// </summary>
    public Menu _menuObj;
    /// <summary>
    /// Only its Count is read here; together with _perNumber it sets how many pages exist.
    /// </summary>
    public List<System.Object> _productData ;
    /// <summary>
    /// Written by Init with the slot of the button matching Menu._currentPage, counted 0 to 9 from
    /// the left, not the page number; it keeps its old value when no button matches.
    /// </summary>
    public int _currentPageIndex;
    /// <summary>
    /// Items per page; it must be above zero, since Init divides by it.
    /// </summary>
    public int _perNumber ;
    /// <summary>
    /// Parent of the page buttons; all of its children are destroyed at the start of each Init.
    /// </summary>
    public GameObject _pagePanelObj;    
    #endregion
    #region MonoBehaviour回调

    // Use this for initialization
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
    }
    #endregion
    #region 自定义方法
    /// <summary>
    /// page only chooses the layout and the numbers in the window, while the highlighted button is
    /// picked by comparing labels with the static Menu._currentPage.
    /// </summary>
    public void Init(int page)
    {
        // Destroy takes effect at the end of the frame, so childCount stays the same during this
        // loop and every old child is reached by index.
        for (int i = 0; i < _pagePanelObj.transform.childCount; i++)
        {
            Destroy(_pagePanelObj.transform.GetChild(i).gameObject);
        }
        int btnNum = 0;
        // Ceiling division: 23 items at 5 per page gives 23 / 5 = 4 plus one for the remainder, so
        // 5 pages; an empty list gives 0 pages and no buttons.
        if (_productData.Count % _perNumber == 0)
        {
            btnNum = _productData.Count / _perNumber;
        }
        else
        {
            btnNum = _productData.Count / _perNumber + 1;
        }
        // Above ten pages the row is cut to exactly ten slots; with ten or fewer the last branch
        // shows each page.
        if (btnNum > 10)
        {
            // True when page is 5 or less.
            if (10 - page >= 5)
            {
                // Layout is pages 1 to 8, then "...", then the last page, in slots 0 to 9.
                if (btnNum - page > 6)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        // Each button is a fresh clone of the BtnPage prefab from a Resources
                        // folder; the code below expects it to carry a UIButton, a UIToggle and a
                        // child UILabel.
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        // Assigning transform.parent keeps the world transform, so the local scale
                        // is reset to one right after.
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        // Slots sit 100 units apart, from x = -460 for slot 0 to 440 for slot 9.
                        temp.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                        if (i == 8)
                        {
                            // Gap buttons get no click handler.
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 9)
                        {
                            temp.GetComponentInChildren<UILabel>().text = btnNum.ToString();
                            // The label object is passed as the delegate's first parameter, so the
                            // handler reads the page from the clicked button's text.
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else
                        {
                            temp.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        // Matching on text means "..." buttons are never highlighted, since they
                        // never equal a page number.
                        if (temp.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            temp.GetComponent<UIToggle>().value = true;
                            _currentPageIndex = i;
                        }
                    }
                }
                else
                {
                    // Makes 10 passes, from btnNum - 9 to btnNum, showing the last pages after "1"
                    // and "...". Here page is 5 or less and btnNum is 11, so btnNumTemp is 2: slot
                    // 0 shows "1", slot 1 "...", slots 2 to 8 show 4 to 10, and slot 9 shows 11.
                    int btnNumTemp = btnNum - 7 - 2;
                    for (int i = btnNumTemp; i <= btnNum; i++)
                    {
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        // i - btnNumTemp turns the page number back into slot 0 to 9 for the x
                        // position.
                        temp.transform.localPosition = new Vector3(-460 + 100 * (i - btnNumTemp), 0, 0);
                        if (i == btnNumTemp)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else if (i == btnNumTemp + 1)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == btnNum)
                        {
                            temp.GetComponentInChildren<UILabel>().text = btnNum.ToString();
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else
                        {
                            temp.GetComponentInChildren<UILabel>().text = i.ToString();
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        if (temp.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            temp.GetComponent<UIToggle>().value = true;
                            // The stored value is the slot, again i - btnNumTemp, not the page
                            // number i.
                            _currentPageIndex = i - btnNumTemp;
                        }
                    }
                }
            }
            else
            {
                // Here page is above 5 and more than 6 pages remain: slot 0 shows "1", slot 1 and
                // slot 8 show "...", the middle slots show page + i - 6 and slot 9 the last page.
                // With page 8, slots 2 to 7 show 4 to 9.
                if (btnNum - page > 6)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        temp.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                        if (i == 0)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else if (i == 1)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 8)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 9)
                        {
                            temp.GetComponentInChildren<UILabel>().text = btnNum.ToString();
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else
                        {
                            temp.GetComponentInChildren<UILabel>().text = (page + i - 6).ToString();
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        if (temp.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            temp.GetComponent<UIToggle>().value = true;
                            _currentPageIndex = i;
                        }
                    }
                }
                else
                {
                    // Page above 5 with six or fewer pages after it: with btnNum 20 and page 15,
                    // btnNumTemp is 11, so the slots show 1, "...", 13 to 19 and 20.
                    int btnNumTemp = btnNum - 7 - 2;
                    for (int i = btnNumTemp; i <= btnNum; i++)
                    {
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        temp.transform.localPosition = new Vector3(-460 + 100 * (i - btnNumTemp), 0, 0);
                        if (i == btnNumTemp)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else if (i == btnNumTemp + 1)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == btnNum)
                        {
                            temp.GetComponentInChildren<UILabel>().text = btnNum.ToString();
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else
                        {
                            temp.GetComponentInChildren<UILabel>().text = i.ToString();
                            EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        if (temp.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            temp.GetComponent<UIToggle>().value = true;
                            // The slot is stored as i - btnNumTemp, so it stays in 0 to 9.
                            _currentPageIndex = i - btnNumTemp;
                        }
                    }
                }
            }
        }
        else
        {
            // Ten pages or fewer: one button per page, labelled 1 to btnNum, with no gaps.
            for (int i = 0; i < btnNum; i++)
            {
                GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                temp.transform.parent = _pagePanelObj.transform;
                temp.transform.localScale = Vector3.one;
                temp.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                temp.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                EventDelegate ed = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitBtnProjectObj");
                ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                temp.GetComponent<UIButton>().onClick.Add(ed);
                if (temp.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                {
                    temp.GetComponent<UIToggle>().value = true;
                    _currentPageIndex = i;
                }
            }
        }
    }
    #endregion
}
