/*
 * Builds a BaseList from the given list and element callback, placed under this object's transform
 * with the inspector-set row and column spacing.
 */
using System.Collections.Generic;
using UnityEngine;

public class MList : MonoBehaviour {
    public float rowDistance;
    public float columnDistance;

    public void SetParam<T>(List<T> list, BaseList<T>.SetElement setElement)
    {
        BaseList<T> baseList = new BaseList<T>();
        baseList.SetParam(list, setElement, gameObject.transform, rowDistance, columnDistance);
    }
}
