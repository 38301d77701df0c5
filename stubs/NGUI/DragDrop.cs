// Stand-in of the NGUI plug-in's UIDragDropItem, written from the app's calls (ExampleDragDropItem):
// NGUI's drag messages move the item and call its virtual drag-drop steps.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
    bool _dragging;

    void OnDragStart()
    {
        if (!enabled) return;
        _dragging = true;
        OnDragDropStart();
    }

    void OnDrag(Vector2 delta)
    {
        if (_dragging && enabled) OnDragDropMove(delta);
    }

    void OnDragEnd()
    {
        if (!_dragging) return;
        _dragging = false;
        OnDragDropRelease(Physics.PointedObject);
    }

    protected virtual void OnDragDropStart() { }

    protected virtual void OnDragDropMove(Vector2 delta) => transform.localPosition += (Vector3)delta;

    protected virtual void OnDragDropRelease(GameObject surface) { }
}
