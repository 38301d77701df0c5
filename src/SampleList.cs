/*
 * Builds a row of at most ten page buttons under _pagePanelObj for _productData split into pages
 * of _perNumber items. With ten pages or fewer there is one button per page. With more, Init picks
 * one of three ten-slot layouts (start, middle or end) and uses "..." buttons for skipped ranges.
 * Every numbered button gets a click delegate to MenuSample.InitSample whose parameter is the
 * button's label GameObject, while "..." buttons get none. _currentPage is read during Init, so it
 * must already hold the new page when Init runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SampleList : MonoBehaviour
{
    /// <summary>
    /// Supplies both the click target and _currentPage for the highlight.
    /// </summary>
    public MenuSample _menuProductObj;
    public List<object> _sourceProductData;
    public List<object> _productData;
    public int _currentPageIndex;
    /// <summary>
    /// Items per page; zero makes the page count at the start of Init divide by zero.
    /// </summary>
    public int _perNumber;
    /// <summary>
    /// Parent of the generated page buttons; all its children are destroyed on each Init.
    /// </summary>
    public GameObject _pagePanelObj;
    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The page argument decides which window of page numbers is shown. The highlighted button is
    /// the one whose label equals MenuSample._currentPage.
    /// </summary>
    public void Init(int page)
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed through this loop
        // and every old button is removed.
        for (int i = 0; i < _pagePanelObj.transform.childCount; i++)
        {
            Destroy(_pagePanelObj.transform.GetChild(i).gameObject);
        }
        // Ceiling division: 95 items at 10 per page give 9 full pages plus a remainder, so 10
        // pages; 100 give exactly 10; an empty list gives 0 and no buttons.
        int totalPageNumber = _productData.Count % _perNumber == 0 ? _productData.Count / _perNumber : _productData.Count / _perNumber + 1;
        // Up to ten pages fit the row directly; beyond that a ten-slot window is built.
        if (totalPageNumber > 10)
        {
            // True only for page 4 or lower, choosing a layout anchored at the start.
            if (10 - page > 5)
            {
                // Asks whether more than six pages follow the given page; with over ten pages and
                // page at most 4 this always holds.
                if (totalPageNumber - page > 6)
                {
                    // Start layout: slots 0-7 show pages 1-8, slot 8 "..." and slot 9 the last
                    // page, so 30 pages give 1 to 8, "...", 30.
                    for (int i = 0; i < 10; i++)
                    {
                        GameObject prefab = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        prefab.transform.parent = _pagePanelObj.transform;
                        prefab.transform.localScale = Vector3.one;
                        // Slots sit 100 units apart from x = -460, so slot 9 lands at 440.
                        prefab.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                        if (i == 8)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 9)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = totalPageNumber.ToString();
                            // Each button gets its own EventDelegate so it passes its own label.
                            EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                            para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                            prefab.GetComponent<UIButton>().onClick.Add(para);
                        }
                        else
                        {
                            prefab.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                            EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                            para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                            prefab.GetComponent<UIButton>().onClick.Add(para);
                        }
                        // Labels are compared as strings, so a "..." button never lights up, and
                        // the current page lights only if it appears in the window.
                        if (prefab.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            prefab.GetComponent<UIToggle>().value = true;
                        }
                    }

                }
                else
                {
                    // End layout: startIndex is total minus 9, so the inclusive loop runs ten
                    // times and its first two steps are drawn as "1" and "...". For 15 pages it
                    // runs 6 to 15, and slots 2-9 read 8 to 15.
                    int startIndex = totalPageNumber - 7 - 2;
                    for (int i = startIndex; i <= totalPageNumber; i++)
                    {
                        GameObject prefab = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        prefab.transform.parent = _pagePanelObj.transform;
                        prefab.transform.localScale = Vector3.one;
                        // Position uses the offset from startIndex, so the ten buttons fill slots
                        // 0-9 just as in the start layout.
                        prefab.transform.localPosition = new Vector3(-460 + 100 * (i - startIndex), 0, 0);
                        if (i == startIndex)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                            para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                            prefab.GetComponent<UIButton>().onClick.Add(para);
                        }
                        else if (i == startIndex + 1)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else
                        {
                            if (i == totalPageNumber)
                            {
                                prefab.GetComponentInChildren<UILabel>().text = totalPageNumber.ToString();
                                EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                                para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                                prefab.GetComponent<UIButton>().onClick.Add(para);
                            }
                            else
                            {
                                // Any other step shows its own loop value as the page number.
                                prefab.GetComponentInChildren<UILabel>().text = i.ToString();
                                EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                                para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                                prefab.GetComponent<UIButton>().onClick.Add(para);
                            }

                        }
                        if (prefab.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            prefab.GetComponent<UIToggle>().value = true;
                        }
                    }
                }

            }
            else
            {
                // Middle pages: "1", "...", then slots 2-7 labeled page-3 to page+2, "..." at slot
                // 8 and the last page at slot 9. For page 12 that gives 9 to 14.
                if (totalPageNumber - page > 6)
                {
                    // Chosen when page is at least 5 and more than six pages follow it; with 20
                    // pages that is page 5 to 13.
                    for (int i = 0; i < 10; i++)
                    {
                        GameObject prefab = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        prefab.transform.parent = _pagePanelObj.transform;
                        prefab.transform.localScale = Vector3.one;
                        prefab.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                        if (i == 0)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                            para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                            prefab.GetComponent<UIButton>().onClick.Add(para);
                        }
                        else if (i == 1)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 8)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 9)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = totalPageNumber.ToString();
                            EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                            para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                            prefab.GetComponent<UIButton>().onClick.Add(para);
                        }
                        else
                        {
                            prefab.GetComponentInChildren<UILabel>().text = (page + i - 5).ToString();
                            EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                            para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                            prefab.GetComponent<UIButton>().onClick.Add(para);
                        }

                        if (prefab.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            prefab.GetComponent<UIToggle>().value = true;
                        }
                    }

                }
                else
                {
                    // Near the end from page 5 on: with 12 pages and page 8, 12 - 8 = 4 fails the
                    // test above, so startIndex 3 gives "1", "...", then 5 to 12.
                    int startIndex = totalPageNumber - 7 - 2;
                    for (int i = startIndex; i <= totalPageNumber; i++)
                    {
                        GameObject prefab = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        prefab.transform.parent = _pagePanelObj.transform;
                        prefab.transform.localScale = Vector3.one;
                        prefab.transform.localPosition = new Vector3(-460 + 100 * (i - startIndex), 0, 0);
                        if (i == startIndex)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "1";
                            EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                            para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                            prefab.GetComponent<UIButton>().onClick.Add(para);
                        }
                        else if (i == startIndex + 1)
                        {
                            prefab.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else
                        {
                            if (i == totalPageNumber)
                            {
                                prefab.GetComponentInChildren<UILabel>().text = totalPageNumber.ToString();
                                EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                                para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                                prefab.GetComponent<UIButton>().onClick.Add(para);
                            }
                            else
                            {
                                prefab.GetComponentInChildren<UILabel>().text = i.ToString();
                                EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                                para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                                prefab.GetComponent<UIButton>().onClick.Add(para);
                            }

                        }
                        if (prefab.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                        {
                            prefab.GetComponent<UIToggle>().value = true;
                        }
                    }
                }

            }

        }
        else
        {
            // Ten pages or fewer: one clickable button per page, labelled 1 to totalPageNumber.
            for (int i = 0; i < totalPageNumber; i++)
            {
                GameObject prefab = Instantiate(Resources.Load("BtnPage")) as GameObject;
                prefab.transform.parent = _pagePanelObj.transform;
                prefab.transform.localScale = Vector3.one;
                prefab.transform.localPosition = new Vector3(-460 + 100 * i, 0, 0);
                prefab.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                EventDelegate para = new EventDelegate(_menuProductObj.GetComponent<MenuSample>(), "InitSample");
                para.parameters[0].obj = prefab.GetComponentInChildren<UILabel>().gameObject;
                prefab.GetComponent<UIButton>().onClick.Add(para);
                // The same string match as in the windowed layouts marks the current page.
                if (prefab.GetComponentInChildren<UILabel>().text == _menuProductObj._currentPage.ToString())
                {
                    prefab.GetComponent<UIToggle>().value = true;
                }
            }
        }
    }
}
