/*
 * Builds 100 Person records and hands them to the MList on the same object together with
 * SetEnement. SetEnement writes a record's name and level into an item's "Name" and "Level" Text
 * children and returns that item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Person
{
    public string name;
    public int level;

    public Person(string name, int level)
    {
        this.name = name;
        this.level = level;
    }
}

public class UIController : MonoBehaviour
{
    public MList mList;

    private void Start()
    {
        List<Person> items = new List<Person>();
        for (int i = 0; i < 100; i++)
        {
            items.Add(new Person("张三" + i, i));
        }

        mList = GetComponent<MList>();
        mList.SetParam(items, SetEnement);
    }

    public Transform SetEnement(Transform item, Person itemData)
    {  //把数据绑定到item所有的子物体上
        item.Find("Name").GetComponent<Text>().text = itemData.name;
        item.Find("Level").GetComponent<Text>().text = "" + itemData.level;
        return item.transform;
    }
}
