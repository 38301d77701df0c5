/*
 * Tells a long press from a click on a UI element. Pointer down records the time and clears the
 * long-press flag. Update fires onLongPress once the press lasts longer than durationThreshold,
 * then shows and fills the drag item and forwards the saved press event to it. Pointer up or exit
 * cancels a pending press, and a click is passed on only when that press did not become a long
 * press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class LongPressOrClickEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
{

	public UnityEvent onLongPress = new UnityEvent();

	public UnityEvent onClick = new UnityEvent();

	/// <summary>
	/// Measured in seconds with a strict comparison: a press starting at time 2.0 with the default
	/// of 1 fires only once Time.time passes 3.0.
	/// </summary>
	public float durationThreshold = 1f;
	
	public GameObject _dragDropItemObj;

	private bool isPointerDown = false;

	private bool longPressTriggered = false;

	private float timePressStarted;

	/// <summary>
	/// Saved so the drag item can start its drag from the original press event.
	/// </summary>
	private PointerEventData _eventData;

	void Update()
	{
		// longPressTriggered stops the long press from firing again while the pointer stays down.
		if (isPointerDown && !longPressTriggered)
		{
			if (Time.time - timePressStarted > this.durationThreshold)
			{
				
					print ("ggggggggg");
				// While the parent's toggle sprite is "btn-furniture-download" or
				// "btn-furniture-update", nothing fires. The flag stays false, so this check
				// repeats every frame for as long as the press is held.
				if (transform.parent.GetComponent<FurnitureSpecilications> ()._btnToggleObj.GetComponent<Image> ().sprite.name != "btn-furniture-download" && transform.parent.GetComponent<FurnitureSpecilications> ()._btnToggleObj.GetComponent<Image> ().sprite.name != "btn-furniture-update") {
					longPressTriggered = true;
					onLongPress.Invoke ();
					_dragDropItemObj.SetActive (true);
					_dragDropItemObj.transform.position = transform.gameObject.transform.position;
					_dragDropItemObj.GetComponent<Image> ().sprite = this.gameObject.GetComponent<Image> ().sprite;
					_dragDropItemObj.GetComponent<DragDropItem> ()._materialid = transform.parent.GetComponent<FurnitureSpecilications> ()._materialIndex;
					_dragDropItemObj.GetComponent<DragDropItem> ()._catid = transform.parent.GetComponent<FurnitureSpecilications> ()._catid;
					_dragDropItemObj.GetComponent<DragDropItem> ()._furnitureSpecilicationsObj = transform.parent.GetComponent<FurnitureSpecilications> ();
					// Hands the stored press to DragDropItem so dragging continues from the press
					// that began here.
					_dragDropItemObj.GetComponent<DragDropItem> ().OnPointerDown (_eventData);
				}

			}

		}


	}

	#region IPointerDownHandler implementation

	public void OnPointerDown(PointerEventData eventData)
	{
		this.timePressStarted = Time.time;
		this.isPointerDown = true;
		// Clearing the flag on each new press lets a click after an earlier long press reach
		// onClick.
		this.longPressTriggered = false;
		_eventData = eventData;
	}

	#endregion

	#region IPointerUpHandler implementation

	public void OnPointerUp(PointerEventData eventData)
	{
		this.isPointerDown = false;
	}

	#endregion

	#region IPointerExitHandler implementation

	public void OnPointerExit(PointerEventData eventData)
	{
		// Leaving the element stops the pending timer but leaves longPressTriggered unchanged.
		this.isPointerDown = false;
	}

	#endregion

	#region IPointerClickHandler implementation

	public void OnPointerClick(PointerEventData eventData)
	{
		// Suppresses the click that arrives on release after a long press has already fired.
		if (!longPressTriggered)
		{
			this.onClick.Invoke();
		}
	}

	#endregion
}
