/*
 * Lets the user select, drag, scale, rotate, copy and delete objects on the "RPC" layer through
 * EasyTouch events. A touch-up on such an object calls RPCPicked, which makes it _pickedRPCObj,
 * raises ChangeOutlineState(true) for subscribed RPC objects, marks the picked one red and loads
 * its scale and yaw into the panel sliders. A touch-up elsewhere clears the selection, raises
 * ChangeOutlineState(false) and hides the panel. A touch that starts on the already picked object
 * sets _moveRPCObj, and Update drags it across the horizontal plane at its own height until the
 * next touch-up.
 */
using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;

public class RPCControl : MonoBehaviour
{

	public Camera _cameraObj;

	/// <summary>
	/// The selected object, outlined in red and shown in the panel; null means nothing is selected.
	/// </summary>
	public GameObject _pickedRPCObj;
	/// <summary>
	/// Set only while a drag runs; Update moves it every frame.
	/// </summary>
	public GameObject _moveRPCObj;
	public Material _outlineMat;
	public GameObject _rpcPanelObj;
	public Slider _btnSliderRPCScaleObj;
	public Slider _btnSliderRPCRotationObj;

	/// <summary>
	/// Positions at the start of the drag; Update offsets from these rather than from the last
	/// frame, so the object keeps its place under the finger.
	/// </summary>
	Vector3 mScreenDownPosition;
	Vector3 mWorldDownPosition;
	Vector3 mCameraDownPosition;


	public delegate void EventHandler(bool state);
	/// <summary>
	/// Static so RPC objects can subscribe without a reference to this controller; true shows
	/// outlines, false hides them.
	/// </summary>
	public static event EventHandler ChangeOutlineState;


	void OnEnable ()
	{
		EasyTouch.On_TouchStart += EasyTouch_On_TouchStart;
		EasyTouch.On_TouchUp += EasyTouch_On_TouchUp;
	}

	void OnDisable()
	{
		// OnDisable and OnDestroy both unsubscribe; removing a handler that is not attached does
		// nothing.
		RemoveTouchEvent();
	}

	void OnDestroy()
	{
		RemoveTouchEvent();
	}

	void RemoveTouchEvent()
	{
		EasyTouch.On_TouchStart -= EasyTouch_On_TouchStart;
		EasyTouch.On_TouchUp -= EasyTouch_On_TouchUp;
	}


	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (_moveRPCObj) {
			Vector3 downPlanePoint = GetPlaneInteractivePoint(mScreenDownPosition, _moveRPCObj.transform.position.y, null);
			// Both screen points are projected onto the plane at the object's height and their
			// difference moves it. Example: down point (2,0,3), current point (3,0,5) gives offset
			// (1,0,2) from the start position.
			Vector3 dragOffset = GetPlaneInteractivePoint(Input.mousePosition, _moveRPCObj.transform.position.y, null) - downPlanePoint;
			_moveRPCObj.transform.position = mWorldDownPosition + dragOffset;
		}
	}

	void EasyTouch_On_TouchStart(Gesture gesture)
	{
		print("111111111111");
		// A drag starts only on the object already selected: the first tap selects it on touch-up,
		// and a later touch on it moves it.
		if (_pickedRPCObj) {
			if (gesture.pickedObject == _pickedRPCObj) {
				if (gesture.pickedObject.layer == LayerMask.NameToLayer("RPC")) {
					_moveRPCObj = _pickedRPCObj;
					Touch _touch = Input.GetTouch(0);

					RaycastHit _hit;
                    Ray _ray = _cameraObj.ScreenPointToRay(Input.GetTouch(0).position);
					// Start positions are recorded only when the ray from the first touch hits a
					// collider.
					if ( Physics.Raycast(_ray, out _hit) ) {
						mScreenDownPosition = Input.GetTouch(0).position;
						mWorldDownPosition = _moveRPCObj.transform.position;
						mCameraDownPosition = _cameraObj.transform.position;
					}
				}
			}
		}
	}


	void EasyTouch_On_TouchUp(Gesture gesture)
	{
		// Any touch-up ends a drag.
		_moveRPCObj = null;

		if (gesture.pickedObject) {
			if (gesture.pickedObject.layer == LayerMask.NameToLayer("RPC")) {
				// Tapping an RPC object selects it and returns, so the panel stays open.
				RPCPicked(gesture.pickedObject);
				return;
			}
		}

		if(_pickedRPCObj){
			// The previous selection gets back the normal colour (64/255, 1, 1), the same one
			// RPCPicked and BtnCopyRPCOnClicked use.
			_pickedRPCObj.GetComponentInChildren<Outline>().OutlineColor = new Color(64f/255, 1, 1);
		}
		_pickedRPCObj = null;
		try
		{
			// With no RPC subscribed the event is null; the exception is caught and printed and
			// the panel is still hidden.
			ChangeOutlineState(false);
		}
		catch (System.Exception e)
		{
			print(e.Message);
		}

		_rpcPanelObj.SetActive(false);

	}



	public void RPCPicked(GameObject pickedObject)
	{
		// The old pick is restored to the normal colour before _pickedRPCObj is replaced; the red
		// colour is applied last, to the new one.
		if(_pickedRPCObj) {
			_pickedRPCObj.GetComponentInChildren<Outline>().OutlineColor = new Color(64f/255, 1, 1);
		}

		_pickedRPCObj = pickedObject;
		if (ChangeOutlineState != null) {
			ChangeOutlineState(true);
		}

		_rpcPanelObj.SetActive(true);
		// Assigning value raises the slider's onValueChanged, so any handler wired to it runs with
		// the object's current scale and yaw.
		_btnSliderRPCScaleObj.value = _pickedRPCObj.transform.localScale.x;
		// Example: scale 1.24 shows "x1.2"; yaw 90.4 shows "90".
		_btnSliderRPCScaleObj.GetComponentInChildren<Text>().text = string.Format("x{0:f1}",_btnSliderRPCScaleObj.value);
		_btnSliderRPCRotationObj.value = _pickedRPCObj.transform.localEulerAngles.y;
		_btnSliderRPCRotationObj.GetComponentInChildren<Text>().text = string.Format("{0:f0}",_btnSliderRPCRotationObj.value);
		_pickedRPCObj.GetComponentInChildren<Outline>().OutlineColor = Color.red;
	}


	public void BtnSliderRPCScaleOnValueChanged(Slider o)
	{
		if (_pickedRPCObj) {
			// Uniform scale: x, y and z all take the slider value.
			_pickedRPCObj.transform.localScale = Vector3.one * o.value;
			o.GetComponentInChildren<Text>().text = string.Format("x{0:f1}",o.value);
		}
	}

	public void BtnSliderRPCRotationOnValueChanged(Slider o)
	{
		if (_pickedRPCObj) {
			// Only yaw changes; the x and z angles are kept.
			_pickedRPCObj.transform.localEulerAngles = new Vector3(_pickedRPCObj.transform.localEulerAngles.x, o.value, _pickedRPCObj.transform.localEulerAngles.z);
			o.GetComponentInChildren<Text>().text = string.Format("{0:f0}",o.value);
		}
	}

	public void BtnCopyRPCOnClicked()
	{
		if (_pickedRPCObj) {
			GameObject rpcCopy = Instantiate(_pickedRPCObj);
			// The copy is offset along the original's local right by the larger of its
			// BoxCollider's x and z size. Example: size (2, 1, 3) moves it 3 units.
			rpcCopy.transform.position = _pickedRPCObj.transform.position + _pickedRPCObj.transform.right * Mathf.Max(_pickedRPCObj.GetComponent<BoxCollider>().size.x, _pickedRPCObj.GetComponent<BoxCollider>().size.z);
			rpcCopy.GetComponentInChildren<Outline>().OutlineColor = new Color(64f/255, 1, 1);
			GameMain.GetInstance().RPCList.Add(rpcCopy);
		}
	}

	public void BtnDeleteRPCOnClicked()
	{
		if (_pickedRPCObj) {
			// Removed from RPCList before Destroy so the list holds no destroyed entry.
			GameMain.GetInstance().RPCList.Remove(_pickedRPCObj);
			Destroy(_pickedRPCObj);
			_pickedRPCObj = null;
			_rpcPanelObj.SetActive(false);
		}
	}



	/// <summary>
	/// Intersects the screen ray with the horizontal plane y = plane. For example, with the origin
	/// at y 10 and d.y -0.5, plane 0 gives distance 20. A ray parallel to the plane returns
	/// Vector3.zero.
	/// </summary>
	public static Vector3 GetPlaneInteractivePoint(Vector3 screenPosition, float plane = 0f, Camera camera = null)
	{
		// Every call in these files passes null, so Camera.main is used.
		if (camera == null) camera = Camera.main;
		Ray ray = camera.ScreenPointToRay(screenPosition);
		Vector3 d = ray.direction;
		if (d.y.Equals(0))
			return Vector3.zero;
		float distance = (plane - ray.origin.y) / d.y;

		// A negative distance means the plane lies behind the camera; the point is returned
		// anyway.
		return ray.origin + ray.direction * distance;
	}




}
