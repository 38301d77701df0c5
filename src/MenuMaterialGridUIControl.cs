/*
 * Rebuilds a row of at most eighteen page buttons under _pagePanelObj each time Init runs. Init
 * clears the old buttons and works out the page count from _productData.Count and _perNumber. It
 * then either shows each page or, from the page argument, picks a windowed layout with "..." gaps.
 * Clicking a numbered button calls InitFurnitureMaterial on the MenuProduct component of
 * _furnitureClassesObj, passing the button's label object. Init sets no toggle state.
 */
using System.Collections.Generic;
using UnityEngine;
public class MenuMaterialGridUIControl : MonoBehaviour
{
    #region 变量
    /// <summary>
    /// Its MenuProduct component receives the InitFurnitureMaterial call from every numbered
    /// button.
    /// </summary>
    public MenuProduct _furnitureClassesObj;
    public List<System.Object> _sourceProductData;
    /// <summary>
    /// Only its Count is read here; together with _perNumber it gives the page count.
    /// </summary>
    public List<System.Object> _productData;
    public int _currentPageIndex;
    /// <summary>
    /// Items per page; it must be above zero, since Init divides by it.
    /// </summary>
    public int _perNumber;
    /// <summary>
    /// Parent of the page buttons; it is emptied at the start of each Init.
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
    /// page chooses the layout and the numbers shown in the middle slots.
    /// </summary>
    public void Init(int page)
    {
        // Destroy takes effect at the end of the frame, so indexing up to childCount reaches every
        // old child.
        for (int i = 0; i < _pagePanelObj.transform.childCount; i++)
        {
            Destroy(_pagePanelObj.transform.GetChild(i).gameObject);
        }
        int btnNum = 0;
        // Ceiling division: 37 items at 10 per page gives 37 / 10 = 3 plus one for the remainder,
        // so 4 pages; an empty list gives no buttons.
        if (_productData.Count % _perNumber == 0)
        {
            btnNum = _productData.Count / _perNumber;
        }
        else
        {
            btnNum = _productData.Count / _perNumber + 1;
        }
        // Above eighteen pages the row is cut to exactly eighteen slots; otherwise the last branch
        // shows each page.
        if (btnNum > 18)
        {
            // True when page is 8 or less.
            if (18 - page> 9)
            {
                if (btnNum - page > 10)
                {
                    // Slots 0 to 15 show pages 1 to 16, slot 16 shows "..." and slot 17 shows the
                    // last page.
                    for (int i = 0; i < 18; i++)
                    {
                        // Each button is a fresh clone of the BtnPage prefab from a Resources
                        // folder; the code below expects it to carry a UIButton and a child
                        // UILabel.
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        // Assigning transform.parent keeps the world transform, so the local scale
                        // is reset to one right after.
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        // Slots sit 100 units apart, from x = 260 for slot 0 to 1960 for slot 17.
                        temp.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
                        if (i == 16)
                        {
                            // Gap buttons get no click handler.
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if(i==17)
                        {
                            temp.GetComponentInChildren<UILabel>().text = btnNum.ToString();
                            // The label object is passed as the delegate's first parameter, so the
                            // handler reads the page from the clicked button's text.
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                            // This return falls on the loop's last pass, slot 17, so it ends Init
                            // without skipping any slot.
                            return;
                        }
                        else
                        {
                            temp.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                    }
                }
                else
                {
                    // Makes 18 passes, from btnNum - 17 to btnNum: "1", then "...", then the pages
                    // up to btnNum, with slot index i - btnNumTemp.
                    int btnNumTemp = btnNum - 15 - 2;
                    for (int i = btnNumTemp; i <= btnNum; i++)
                    {
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        temp.transform.localPosition = new Vector3(260 + 100 * (i - btnNumTemp), 0, 0);
                        if (i == btnNumTemp)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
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
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                            // Reached on the final pass, when i equals btnNum, so every slot is
                            // already built.
                            return;
                        }
                        else
                        {
                            temp.GetComponentInChildren<UILabel>().text = i.ToString();
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                    }
                }
            }
            else
            {
                // Page 9 or more with over ten pages after it: slot 0 shows "1", slots 1 and 16
                // show "...", slot 17 shows the last page, and slots 2 to 15 show page + i - 6,
                // which is 6 to 19 for page 10.
                if (btnNum - page > 10)
                {
                    for (int i = 0; i < 18; i++)
                    {
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        temp.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
                        if (i == 0)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                        else if (i == 1)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 16)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 17)
                        {
                            temp.GetComponentInChildren<UILabel>().text = btnNum.ToString();
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                            // Slot 17 is the loop's last pass, so this return skips nothing.
                            return;
                        }
                        else
                        {
                            // The label text is what InitFurnitureMaterial receives, by way of the
                            // label object, to decide which page to load.
                            temp.GetComponentInChildren<UILabel>().text = (page + i - 6).ToString();
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                    }
                }
                else
                {
                    // Page 9 or more with ten or fewer pages after it: with btnNum 20 and page 12,
                    // btnNumTemp is 3, so the slots show 1, "...", 5 to 19 and 20.
                    int btnNumTemp = btnNum - 15 - 2;
                    for (int i = btnNumTemp; i <= btnNum; i++)
                    {
                        GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        temp.transform.parent = _pagePanelObj.transform;
                        temp.transform.localScale = Vector3.one;
                        // i - btnNumTemp turns the page number back into slot 0 to 17 for the x
                        // position.
                        temp.transform.localPosition = new Vector3(260 + 100 * (i - btnNumTemp), 0, 0);
                        if (i == btnNumTemp)
                        {
                            temp.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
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
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                            // Reached when i equals btnNum, the loop's final pass.
                            return;
                        }
                        else
                        {
                            temp.GetComponentInChildren<UILabel>().text = i.ToString();
                            EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
                            temp.GetComponent<UIButton>().onClick.Add(ed);
                        }
                    }
                }
            }
        }
        else
        {
            // Eighteen pages or fewer: one button per page, labelled 1 to btnNum, with no gaps.
            for (int i = 0; i < btnNum; i++)
            {
                GameObject temp = Instantiate(Resources.Load("BtnPage")) as GameObject;
                temp.transform.parent = _pagePanelObj.transform;
                temp.transform.localScale = Vector3.one;
                temp.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
                temp.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
				EventDelegate ed = new EventDelegate(_furnitureClassesObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
				ed.parameters[0].obj = temp.GetComponentInChildren<UILabel>().gameObject;
				temp.GetComponent<UIButton>().onClick.Add(ed);
            }
        }
    }
    #endregion

}
