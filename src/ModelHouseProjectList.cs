/*
 * Builds the row of page buttons for a paged project list. Each numbered button is wired to
 * ModelHouseProjectPanel.InitModelHouseProject, which receives the button's label object. Init
 * clears the old buttons, computes the page count from _productData and _perNumber, and lays out
 * at most 18 buttons, 100 units apart, starting at x = 260. With 18 pages or fewer every page gets
 * a button. Beyond that the row keeps page 1 and the last page, fills the middle with a window
 * chosen from the requested page, and marks gaps with "..." buttons that have no click delegate.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelHouseProjectList : MonoBehaviour
{
    public ModelHouseProjectPanel _modelHouseProjectObj;
    public List<object> _productData;
    public int _currentPageIndex;
    public int _perNumber;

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
    /// page decides which window of numbers is built. The highlight instead follows the panel's
    /// _currentPage.
    /// </summary>
    public void Init(int page)
    {
        // Destroy is deferred to the end of the frame, so until then the old buttons stay in the
        // page panel ahead of the new ones.
        for (int i = 0; i < _pagePanelObj.transform.childCount; i++)
        {
            Destroy(_pagePanelObj.transform.GetChild(i).gameObject);
        }

		// Ceiling division: 45 items at 10 per page give 4 pages plus a remainder of 5, so 5
		// pages; 40 items give 4. A _perNumber of zero throws DivideByZeroException.
		int pageCount = _productData.Count % _perNumber == 0 ? _productData.Count / _perNumber : _productData.Count / _perNumber + 1;
        if (pageCount > 18)
		{
			// True when page is 8 or lower, so the window can start at page 1.
			if (18 - page > 9)
			{
				// More than 10 pages remain after page, so the end of the list needs no special
				// layout.
				if (pageCount - page > 10)
				{
					// Labels 1 to 16, then "..." and the last page; for 30 pages the row reads 1
					// to 16, ..., 30.
					for (int i = 0; i < 18; i++)
					{
						GameObject newItem = Instantiate(Resources.Load("BtnPage")) as GameObject;
						newItem.transform.parent = _pagePanelObj.transform;
						newItem.transform.localScale = Vector3.one;
						newItem.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
						if (i == 16)
						{
							newItem.GetComponentInChildren<UILabel>().text = "...";
						}
						else if (i == 17)
						{
							newItem.GetComponentInChildren<UILabel>().text = pageCount.ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);

							// Leaving here skips the highlight check for the last-page button.
							break;
						}
						else
						{
							newItem.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}

						// Labels are compared as text with _currentPage, so only the button
						// showing that number is toggled on, and "..." never matches.
						if (newItem.GetComponentInChildren<UILabel>().text == _modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>()._currentPage.ToString())
						{
							newItem.GetComponent<UIToggle>().value = true;
						}
					}
				}
				else
				{
					// End-of-list layout: start = pageCount - 17 gives exactly 18 iterations up to
					// pageCount. The first button shows 1, the second "...", and the rest show
					// their own i, which covers pages pageCount - 15 to pageCount.
					int start = pageCount - 15 - 2;
					for (int i = start; i <= pageCount; i++)
					{
						GameObject newItem = Instantiate(Resources.Load("BtnPage")) as GameObject;
						newItem.transform.parent = _pagePanelObj.transform;
						newItem.transform.localScale = Vector3.one;
						// The x offset counts from start, so the first button sits at 260, as in
						// the other layouts.
						newItem.transform.localPosition = new Vector3(260 + 100 * (i - start), 0, 0);
						if (i == start)
						{
							newItem.GetComponentInChildren<UILabel>().text = "1";
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}
						else if (i == start + 1)
						{
							// Gap marker. It gets no click delegate, so clicking it does not
							// change the page.
							newItem.GetComponentInChildren<UILabel>().text = "...";
						}
						else if (i == pageCount)
						{
							newItem.GetComponentInChildren<UILabel>().text = pageCount.ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
							break;
						}
						else
						{
							newItem.GetComponentInChildren<UILabel>().text = i.ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}

						if (newItem.GetComponentInChildren<UILabel>().text == _modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>()._currentPage.ToString())
						{
							newItem.GetComponent<UIToggle>().value = true;
						}
					}
				}
			}
			else
			{
				// page is 9 or more here. While more than 10 pages remain, the row shows 1, "...",
				// a window of 14 pages from page - 4 to page + 9, "...", and the last page.
				if (pageCount - page > 10)
				{
					for (int i = 0; i < 18; i++)
					{
						GameObject newItem = Instantiate(Resources.Load("BtnPage")) as GameObject;
						newItem.transform.parent = _pagePanelObj.transform;
						newItem.transform.localScale = Vector3.one;
						newItem.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
						if (i == 0)
						{
							newItem.GetComponentInChildren<UILabel>().text = "1";
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}
						else if (i == 1)
						{
							newItem.GetComponentInChildren<UILabel>().text = "...";
						}
						else if (i == 16)
						{
							newItem.GetComponentInChildren<UILabel>().text = "...";
						}
						else if (i == 17)
						{
							newItem.GetComponentInChildren<UILabel>().text = pageCount.ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
							break;
						}
						else
						{
							// For i from 2 to 15 the label is page + i - 6. With page 12 and 40
							// pages, the row is 1, ..., 8 to 21, ..., 40.
							newItem.GetComponentInChildren<UILabel>().text = (page + i - 6).ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}

						if (newItem.GetComponentInChildren<UILabel>().text == _modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>()._currentPage.ToString())
						{
							newItem.GetComponent<UIToggle>().value = true;
						}
					}
				}
				else
				{
					// Near the end of the list: with 30 pages and page 25, start is 13 and the row
					// is 1, ..., 15 to 29, 30, each placed by i - start.
					int start = pageCount - 15 - 2;
					for (int i = start; i <= pageCount; i++)
					{
						GameObject newItem = Instantiate(Resources.Load("BtnPage")) as GameObject;
						newItem.transform.parent = _pagePanelObj.transform;
						newItem.transform.localScale = Vector3.one;
						newItem.transform.localPosition = new Vector3(260 + 100 * (i - start), 0, 0);
						if (i == start)
						{
							newItem.GetComponentInChildren<UILabel>().text = "1";
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}
						else if (i == start + 1)
						{
							newItem.GetComponentInChildren<UILabel>().text = "...";
						}
						else if (i == pageCount)
						{
							// The loop ends here without a break, so the last-page button still
							// goes through the highlight check below.
							newItem.GetComponentInChildren<UILabel>().text = pageCount.ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}
						else
						{
							newItem.GetComponentInChildren<UILabel>().text = i.ToString();
							EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
							ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
							newItem.GetComponent<UIButton>().onClick.Add(ed);
						}

						if (newItem.GetComponentInChildren<UILabel>().text == _modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>()._currentPage.ToString())
						{
							newItem.GetComponent<UIToggle>().value = true;
						}
					}
				}
			}
        }
		else
		{
			// 18 pages or fewer: one button per page, labelled 1 to pageCount. An empty list gives
			// no buttons.
			for (int i = 0; i < pageCount; i++)
			{
                GameObject newItem = Instantiate(Resources.Load("BtnPage")) as GameObject;
                newItem.transform.parent = _pagePanelObj.transform;
                newItem.transform.localScale = Vector3.one;
                newItem.transform.localPosition = new Vector3(260 + 100 * i, 0, 0);
                newItem.GetComponentInChildren<UILabel>().text = (i + 1).ToString();
                EventDelegate ed = new EventDelegate(_modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>(), "InitModelHouseProject");
                ed.parameters[0].obj = newItem.GetComponentInChildren<UILabel>().gameObject;
                newItem.GetComponent<UIButton>().onClick.Add(ed);

				if (newItem.GetComponentInChildren<UILabel>().text == _modelHouseProjectObj.GetComponent<ModelHouseProjectPanel>()._currentPage.ToString())
				{
					newItem.GetComponent<UIToggle>().value = true;
				}
			}
		}
    }
}
