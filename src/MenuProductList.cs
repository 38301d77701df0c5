/*
 * Draws the row of numbered page buttons for the list that MenuProduct hands it in _productData.
 * The page count is the ceiling of the list size over _perNumber. Each click sends the button's
 * label object to MenuProduct.InitFurnitureMaterial, which fills that page and calls Init back
 * with it. Up to ten pages are shown in full; beyond that, ten slots mix the first page, the last
 * page, a window near the current page and "..." gaps, and the button whose label equals
 * MenuProduct's _currentPage is highlighted.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuProductList : MonoBehaviour
{
    /// <summary>
    /// Target of every page click; its _currentPage also picks the highlighted button, so it must
    /// be set before Init runs.
    /// </summary>
    public MenuProduct _menuProductObj;

    public List<object> _sourceProductData;
    public List<object> _productData;
    public int _currentPageIndex;
    /// <summary>
    /// Rows per page, shared with MenuProduct for slicing; it must be nonzero or the page count
    /// divides by zero.
    /// </summary>
    public int _perNumber;

    /// <summary>
    /// Parent of the page buttons; its children are destroyed and rebuilt on each Init.
    /// </summary>
    public GameObject _pagePanelObj;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Buttons sit 100 units apart from x = -460, so the ten slots span -460 to 440.
    /// </summary>
    public void Init(int page)
    {
        for (int i = 0; i < _pagePanelObj.transform.childCount; i++)
        {
            Destroy(_pagePanelObj.transform.GetChild(i).gameObject);
        }

        int pageCount;
        // Ceiling division: 23 rows at 10 per page give 2 remainder 3, so 3 pages; an empty list
        // gives 0 pages and no buttons.
        pageCount = _productData.Count % _perNumber == 0 ? _productData.Count / _perNumber : _productData.Count / _perNumber + 1;
        // More than ten pages switch to the ten-slot layouts with gaps.
        if (pageCount > 10)
        {
            // True for pages 1 to 4, near the start of the list.
            if(10 - page > 5)
            {
                // Slots 0 to 7 show pages 1 to 8, slot 8 a gap and slot 9 the last page, so 20
                // pages show 1 to 8, ..., 20.
                if (pageCount - page > 6)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        // Scale is set after parenting because changing the parent keeps world
                        // scale, which would otherwise change the local scale.
                        GameObject btnPage = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        btnPage.transform.parent = _pagePanelObj.transform;
                        btnPage.transform.localScale = Vector3.one;
                        btnPage.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                        // The gap slot gets no click handler, since its label cannot be parsed as
                        // a page number.
                        if (i == 8)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 9)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = pageCount.ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            // The label object, not the button, is passed; InitFurnitureMaterial
                            // reads it with GetComponentInChildren, which also finds the component
                            // on the object itself.
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }
                        else
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }

                        // Only numbered labels can equal _currentPage, so a gap button is never
                        // highlighted.
                        if (btnPage.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            btnPage.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
                else
                {
                    int startId = pageCount - 7 - 2;
                    for (int i = startId; i <= pageCount; i++)
                    {
                        GameObject btnPage = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        btnPage.transform.parent = _pagePanelObj.transform;
                        btnPage.transform.localScale = Vector3.one;
                        btnPage.transform.localPosition = new Vector3(-460 + 100 * (i - startId), 0, 0);
                        if (i == startId)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }
                        else if (i == startId + 1)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == pageCount)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = pageCount.ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }
                        else
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = i.ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }

                        if (btnPage.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            btnPage.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
            }
            else
            {
                // From page 5 on, with more than six pages after the current one: first page, gap,
                // a six-page window around the current page, gap, last page.
                if(pageCount - page > 6)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        GameObject btnPage = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        btnPage.transform.parent = _pagePanelObj.transform;
                        btnPage.transform.localScale = Vector3.one;
                        btnPage.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                        if (i == 0)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }
                        else if (i == 1)
                        {
                            // Left gap between page 1 and the window; like the other gaps it has
                            // no handler.
                            btnPage.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 8)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 9)
                        {
                            // The last page is always reachable from the final slot.
                            btnPage.GetComponentInChildren<UILabel>().text = pageCount.ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }
                        else
                        {
                            // Slots 2 to 7 show page-3 to page+2. Example: page 8 shows 5 to 10,
                            // between "1 ..." and "... last".
                            btnPage.GetComponentInChildren<UILabel>().text = (page + i - 5).ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }

                        if (btnPage.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            btnPage.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
                else
                {
                    // Near the end of the list startId is pageCount - 9, so i takes ten values;
                    // the first two slots become 1 and a gap, and the rest show pages pageCount -
                    // 7 to pageCount. With 20 pages and page 16, i runs 11 to 20 and the labels
                    // are 1, ..., 13 to 20.
                    int startId = pageCount - 7 - 2;
                    for (int i = startId; i <= pageCount; i++)
                    {
                        GameObject btnPage = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        btnPage.transform.parent = _pagePanelObj.transform;
                        btnPage.transform.localScale = Vector3.one;
                        // Slot position counts from startId, so this row also starts at x = -460.
                        btnPage.transform.localPosition = new Vector3(-460 + 100 * (i - startId), 0, 0);
                        if (i == startId)
                        {
                            // Slot 0 is labelled page 1 whatever i is, since i here is startId and
                            // not a page number.
                            btnPage.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }
                        else if (i == startId + 1)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == pageCount)
                        {
                            btnPage.GetComponentInChildren<UILabel>().text = pageCount.ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }
                        else
                        {
                            // Here i is the page number itself, from pageCount - 7 up to pageCount
                            // - 1.
                            btnPage.GetComponentInChildren<UILabel>().text = i.ToString();
                            EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                            onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                            btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                        }

                        if (btnPage.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            btnPage.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
            }
        }
        else
        {
            // Ten or fewer pages: one button per page, labelled 1 to pageCount, each with a
            // handler.
            for (int i = 0; i < pageCount; i++)
            {
                GameObject btnPage = Instantiate(Resources.Load("BtnPage")) as GameObject;
                btnPage.transform.parent = _pagePanelObj.transform;
                btnPage.transform.localScale = Vector3.one;
                btnPage.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                btnPage.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                EventDelegate onPageEvent = new EventDelegate(_menuProductObj.GetComponent<MenuProduct>(), "InitFurnitureMaterial");
                onPageEvent.parameters[0].obj = btnPage.GetComponentInChildren<UILabel>().gameObject;
                btnPage.GetComponent<UIButton>().onClick.Add(onPageEvent);
                if (btnPage.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                {
                    btnPage.GetComponent<UIToggle>().value = true;
                }
            }
        }
    }

}
