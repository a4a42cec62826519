/*
 * Lets the object follow the mouse in world space.
 */
using UnityEngine;

public class Drag : MonoBehaviour {

	public Camera MainCamera;
	private CircleCollider2D _collider;

	private Vector3 _offset;
	private Vector3 _screenPoint;

	private Transform _cachedTransform;

	public virtual void Awake()
	{
		_collider = GetComponent<CircleCollider2D>();
		_cachedTransform = transform; 
	}

	/// <summary>
	/// OnMouse events need the collider, so disabling it stops the object from being picked and
	/// dragged.
	/// </summary>
	public void EditorEnable( bool enabled)
	{
		_collider.enabled = enabled;
	}

	/// <summary>
	/// Records the gap between the object and the cursor's world point on press. Drag adds that gap
	/// back each frame, so the object keeps its grab point instead of jumping onto the cursor.
	/// </summary>
	void OnMouseDown()
	{
		Vector3 objectPosition = _cachedTransform.position;

		// The object's screen depth z is kept so that ScreenToWorldPoint maps the cursor onto the
		// object's own plane.
		_screenPoint = MainCamera.WorldToScreenPoint(objectPosition);
		_offset = objectPosition - MainCamera.ScreenToWorldPoint(new Vector3(
			Input.mousePosition.x, Input.mousePosition.y, _screenPoint.z));
	}
		
	void OnMouseDrag()
	{
		Vector3 cursorPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPoint.z);
		Vector3 position = MainCamera.ScreenToWorldPoint(cursorPoint) + _offset;

		_cachedTransform.position = position;
	}
}
