/*
 * Sets up the UIHorizontal on the "Horizontal" child and lists the 19 numbers in intlist. The
 * callback writes intlist[index] into each item's "Text" child. InitData must run before InitList.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIListTest : MonoBehaviour
{
    int[] intlist = {2001, 2002, 2003, 2004, 2005, 2006, 2007, 2008, 2009,
            20010, 20011, 20012, 20013, 20014, 20015, 20016, 20017, 20018, 20019};
   
    //水平列表 垂直列表
    private UIHorizontal horizontalList;

    void Start()
    {
        //水平部分
        horizontalList = transform.Find("Horizontal").GetComponent<UIHorizontal>();
        horizontalList.InitData();
        horizontalList.InitList(this.intlist.Length, (item, index) =>
        {
            item.name = index + "";
            item.Find("Text").GetComponent<Text>().text = "" + intlist[index];
        });
    }
}
