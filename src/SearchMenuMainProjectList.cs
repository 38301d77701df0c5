/*
 * Builds a row of page-number buttons under _pagePanelObj for a paged list. Init first clears the
 * old buttons. It then works out the page count from _productData and _perNumber and lays out the
 * buttons 100 units apart, starting at x = 260. Up to 18 pages get one button each. Above 18
 * pages, the row keeps the first and last page and puts "..." placeholders around a window of
 * numbers placed by the page argument. Each numbered button sends its label's GameObject to
 * Menu.InitSearchBtnProjectObj on click, and the button whose label equals Menu._currentPage
 * starts toggled on.
 */
using System.Collections.Generic;
using UnityEngine;

public class SearchMenuMainProjectList : MonoBehaviour {

    /// <summary>
    /// Its GameObject's Menu component receives every numbered button's click through
    /// InitSearchBtnProjectObj.
    /// </summary>
    public Menu _menuObj;

    /// <summary>
    /// Only the Count of this list is read here, and it sets how many pages exist.
    /// </summary>
    public List<object> _productData;
    public int _currentPageIndex;
    /// <summary>
    /// Items per page. It is used as a divisor, so a value of 0 makes Init throw
    /// DivideByZeroException.
    /// </summary>
    public int _perNumber;

    /// <summary>
    /// Parent of the page buttons. Init destroys all of its children before adding new ones.
    /// </summary>
    public GameObject _pagePanelObj;
	void Start () 
	{
		
	}
	
	void Update () 
	{
		
	}

    /// <summary>
    /// Rebuilds the buttons around the given page. page only moves the window of numbers when there
    /// are more than 18 pages. The button that starts toggled on comes from the static
    /// Menu._currentPage, not from page.
    /// </summary>
    public void Init(int page)
    {
        // Destroy only takes effect at the end of the frame, so childCount does not shrink during
        // this loop and every old button is reached. The old buttons are still children while the
        // new ones are added in the same frame.
        for (int i = 0; i < _pagePanelObj.transform.childCount; i++)
        {
            Destroy(_pagePanelObj.transform.GetChild(i).gameObject);
        }

        // Ceiling division. 37 items at 10 per page leave a remainder of 7, so 37 / 10 + 1 = 4
        // pages, and 40 items give exactly 4. An empty list gives 0 pages and no buttons.
        int allPageNum = 0;
        if (_productData.Count % _perNumber == 0)
        {
            allPageNum = _productData.Count / _perNumber;
        }
        else
        {
            allPageNum = _productData.Count / _perNumber + 1;
        }

        // Each branch past this test draws exactly 18 buttons, with "..." placeholders standing in
        // for the pages left out.
        if (allPageNum > 18)
        {
            // 18 - page > 9 holds only for page 8 or less, so the position is near the start and
            // the numbers begin at page 1.
            if (18 - page > 9)
            {
                if (allPageNum - page > 10)
                {
                    // Slots 0 to 15 are labelled 1 to 16, slot 16 is "..." and slot 17 is the last
                    // page. With 30 pages the row reads 1 to 16, ..., 30.
                    for (int i = 0; i < 18; i++)
                    {
                        // Loads the BtnPage prefab from a Resources folder. Each copy is used as
                        // having a UIButton, a UIToggle and a child UILabel, each fetched without
                        // a null check.
                        GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        // Setting parent keeps the world position and scale, so localScale and
                        // localPosition are set right after to place the button in panel units.
                        go.transform.parent = _pagePanelObj.transform;
                        go.transform.localScale = Vector3.one;
                        // Slot i sits at x = 260 + 100 * i, so slot 17 lands at 1960.
                        go.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);

                        // The "..." slot gets no click delegate, so pressing it calls nothing.
                        if(i == 16)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                            
                        }
                        else if(i == 17)
                        {
                            go.GetComponentInChildren<UILabel>().text = allPageNum.ToString();

                            // The delegate targets the Menu method by name, and parameters[0]
                            // hands it the label's GameObject rather than a page number.
                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else
                        {
                            go.GetComponentInChildren<UILabel>().text = (i + 1).ToString();

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }

                        // Selection is matched on label text, so "..." never matches and only the
                        // button whose text equals Menu._currentPage is switched on.
                        if (go.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            go.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
                else
                {
                    // Tail layout: startPage = allPageNum - 17, so looping from startPage to
                    // allPageNum makes 18 buttons. The first is relabelled "1" and the second
                    // shows "...". With 25 pages, startPage is 8 and the row reads 1, ..., 10 to
                    // 25.
                    int startPage = allPageNum - 15 - 2;

                    for (int i = startPage; i <= allPageNum; i++)
                    {
                        GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        go.transform.parent = _pagePanelObj.transform;
                        go.transform.localScale = Vector3.one;
                        // The offset from startPage keeps the first button at x = 260, as in the
                        // other layouts.
                        go.transform.localPosition = new Vector3(260 + 100 * (i - startPage), 0, 0);

                        if (i == startPage)
                        {
                            go.GetComponentInChildren<UILabel>().text = "1";

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else if (i == startPage + 1)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == allPageNum)
                        {
                            go.GetComponentInChildren<UILabel>().text = allPageNum.ToString();

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else
                        {
                            go.GetComponentInChildren<UILabel>().text = i.ToString();

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }

                        if (go.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            go.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
            }
            else
            {
                // Middle layout for page 9 or more with over 10 pages after it. It shows the first
                // page, "...", fourteen numbers around page, "..." and the last page.
                if (allPageNum - page > 10)
                {
                    for (int i = 0; i < 18; i++)
                    {
                        // Same prefab and parenting steps as the first layout. Only the labels
                        // differ between branches.
                        GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        go.transform.parent = _pagePanelObj.transform;
                        go.transform.localScale = Vector3.one;
                        go.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
                        if (i == 0)
                        {
                            go.GetComponentInChildren<UILabel>().text = "1";

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else if (i == 1)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 16)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == 17)
                        {
                            go.GetComponentInChildren<UILabel>().text = allPageNum.ToString();

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else
                        {
                            // Slots 2 to 15 show page - 4 through page + 9. For page 12 of 40, the
                            // row reads 1, ..., 8 to 21, ..., 40.
                            go.GetComponentInChildren<UILabel>().text = (page + i - 6).ToString();

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }

                        if (go.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            go.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
                else
                {
                    // When 10 or fewer pages follow page, the tail layout is drawn, ending on the
                    // last page.
                    int startPage = allPageNum - 15 - 2;

                    for (int i = startPage; i <= allPageNum; i++)
                    {
                        GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                        go.transform.parent = _pagePanelObj.transform;
                        go.transform.localScale = Vector3.one;
                        go.transform.localPosition = new Vector3(260 + 100 * (i - startPage), 0, 0);

                        if (i == startPage)
                        {
                            go.GetComponentInChildren<UILabel>().text = "1";

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else if (i == startPage + 1)
                        {
                            go.GetComponentInChildren<UILabel>().text = "...";
                        }
                        else if (i == allPageNum)
                        {
                            go.GetComponentInChildren<UILabel>().text = allPageNum.ToString();

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else
                        {
                            go.GetComponentInChildren<UILabel>().text = i.ToString();

                            EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                            em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                            go.GetComponent<UIButton>().onClick.Add(em);
                        }

                        if (go.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                        {
                            go.GetComponent<UIToggle>().value = true;
                        }
                    }
                }
            }
        }
        else
        {
            // With 18 pages or fewer, each page gets a plain numbered button from 1 to allPageNum,
            // and each is wired to the Menu handler.
            for (int i = 0; i < allPageNum; i++)
            {
                GameObject go = Instantiate(Resources.Load("BtnPage")) as GameObject;
                go.transform.parent = _pagePanelObj.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
                go.GetComponentInChildren<UILabel>().text = (i + 1).ToString();

                EventDelegate em = new EventDelegate(_menuObj.GetComponent<Menu>(), "InitSearchBtnProjectObj");
                em.parameters[0].obj = go.GetComponentInChildren<UILabel>().gameObject;

                go.GetComponent<UIButton>().onClick.Add(em);

                if (go.GetComponentInChildren<UILabel>().text == Menu._currentPage.ToString())
                {
                    go.GetComponent<UIToggle>().value = true;
                }
            }
        }
    }
}
