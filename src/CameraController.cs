/*
 * Drives the battlefield camera: mouse wheel and zoom keys add impulses to a zoom velocity,
 * movement keys add impulses to a pan velocity, and ManualUpdate turns both into clipped positions
 * each frame. The height is kept between minZoomIn and maxZoomOut and the ground position within
 * terrain bounds. The pitch follows the viewChange curve against height. Position is mirrored in
 * RuntimeVars.cameraPos, and the camera transform is reached through RuntimeVars.sceneCamera, so
 * Init must run before any other member. Focus methods place the camera so it looks at a ground
 * point, either at once or through a timed linear animation that any manual move or zoom cancels.
 */
using System;
using UnityEngine;

public class CameraController : MonoBehaviour {
	public static CameraController instance;

	/// <summary>
	/// Initial pitch in degrees, applied in Init.
	/// </summary>
	[SerializeField, Range(0f, 360f)] private float angle;
	/// <summary>
	/// Degrees per second that TuneAngle may rotate the pitch.
	/// </summary>
	[SerializeField] private float maxAngularSpeed;

    public float zoomDeceleration = 30f;
	public float zoomAcceleration = 60f;
	public float zoomSpeed = 40f;
	public float keyboardZoomSpeed = 120f;

	public float minZoomIn = 200f;
	public float maxZoomOut = 1000f;
	
	/// <summary>
	/// Maps height normalized to 0..1 and multiplied by 10 onto a pitch; CameraSwitcher overwrites
	/// it.
	/// </summary>
	public AnimationCurve viewChange;

	/// <summary>
	/// Fraction of screen width or height used for edge scrolling; 0.01 on a 1920-wide screen is
	/// 19.2 pixels.
	/// </summary>
	public float startCameraMoveBorder = 0.01f;
	public float mouseMoveSpeed = 1200f;
	public float keyboardMoveSpeed = 1200f;
	public float moveDeceleration = 300f;
	public float moveAcceleration = 600f;

	public event Action OnCameraZoom;
	public event Action OnCameraChanged;

	public float xExtent = 100f;
	public float yExtent = 100f;

	/// <summary>
	/// Added to z before the terrain bounds clip and removed after, shifting the allowed z range.
	/// </summary>
	public float offsetY = 500f;

	/// <summary>
	/// Target speeds are impulses that decay each frame; current speeds accelerate toward them and
	/// never exceed them.
	/// </summary>
	private float currentZoomSpeed;
	private float targetZoomSpeed;

	private float currentMoveSpeed;
	private float targetMoveSpeed;

	/// <summary>
	/// Unit direction that, with the matching target speed, forms a velocity vector to which new
	/// impulses are added.
	/// </summary>
	private Vector3 zoomDirection = Vector3.zero;
	private Vector3 moveDirection = Vector3.zero;
	private bool moveAnimation;
	private float moveAnimationStartTime;
	private float moveAnimationDeltaTime = 0.7f;
	private Vector3 moveAnimationStartPosition;
	private Vector3 moveAnimationDeltaPosition;

	/// <summary>
	/// Writes shared materials, so every object using those materials gets the new queue; Destroy
	/// restores 3000.
	/// </summary>
	int PlaneRenderQueue {
		set {
			var renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (var r in renderers) {
				r.sharedMaterial.renderQueue = value;
			}
		}
	}

	public void Init() {
		instance = this;
		LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);

		transform.localRotation = Quaternion.Euler(angle, 0f, 0f);
		RuntimeVars.sceneCamera = Camera.main;

		RuntimeVars.cameraPos = transform.position;

		PlaneRenderQueue = 3150;
	}

	public void Destroy() {
		PlaneRenderQueue = 3000;

		OnCameraZoom = null;
		OnCameraChanged = null;

		// With one argument this resolves to UnityEngine.Object.Destroy, not the parameterless
		// method it sits in.
		Destroy(gameObject);
		instance = null;
		RuntimeVars.sceneCamera = null;
	}

	private void CheckMouseZoom() {
		float delta = Input.GetAxis("Mouse ScrollWheel");
		
		if (Mathf.Abs(delta) > 0f) {
			// The wheel amount is used per frame as given, with no deltaRealTime scaling, unlike
			// keyboard zoom.
			Zoom(RuntimeVars.sceneCamera.transform.forward, delta * zoomSpeed);
		}
	}

	private void CheckKeyboardZoom() {
		float delta = 0f;
		if (UnityEngine.Input.GetKey(UserControlsController.currentConfig.zoomIn)) {
			delta += keyboardZoomSpeed;
		}
		
		if (UnityEngine.Input.GetKey(UserControlsController.currentConfig.zoomOut)) {
			delta -= keyboardZoomSpeed;
		}

		if (Mathf.Abs(delta) > 0f) {
			// Pressing both zoom keys cancels to zero and adds nothing.
			Zoom(delta * RuntimeVars.deltaRealTime);
		}
	}

	private void CheckKeyboardMove() {
		if (BugReporterUI.instance.isActive) {
			return;
		}

		if (!UnityEngine.Input.anyKey) {
			return;
		}

		Vector3 deltaPos = Vector3.zero;

		if (Input.GetKey(UserControlsController.currentConfig.up) || Input.GetKey(KeyCode.UpArrow)) {
			deltaPos.z += 1f;
		}
		if (Input.GetKey(UserControlsController.currentConfig.down) || Input.GetKey(KeyCode.DownArrow)) {
			deltaPos.z -= 1f;
		}

		if (Input.GetKey(UserControlsController.currentConfig.left) || Input.GetKey(KeyCode.LeftArrow)) {
			deltaPos.x -= 1f;
		}
		if (Input.GetKey(UserControlsController.currentConfig.right) || Input.GetKey(KeyCode.RightArrow)) {
			deltaPos.x += 1f;
		}

		if (deltaPos != Vector3.zero) {
			deltaPos.Normalize();
			deltaPos *= (RuntimeVars.deltaRealTime * keyboardMoveSpeed);
			// Example: target 0, right key, dt 0.02 and speed 1200 give an impulse (24,0,0), so
			// targetMoveSpeed becomes 24 along +x.
			Vector3 updatedDeltaPos = deltaPos + targetMoveSpeed * moveDirection;
			targetMoveSpeed = updatedDeltaPos.magnitude;
			moveDirection = updatedDeltaPos.normalized;
		}
	}

	void CheckScreenScroll() {
		// Edge scrolling is skipped while the MoveMap command is active.
		if (MonoBehaviourSingleton<GameInputController>.instance.CurrentCommand == GameInputController.ECommand.MoveMap) {
			return;
		}
        Vector3 deltaPos = Vector3.zero;
		Vector3 mousePosition = Input.mousePosition;
		int scrWidth = Screen.width;
		int scrHeight = Screen.height;
		// A cursor outside the window does not scroll.
		if (mousePosition.x < 0f || mousePosition.y < 0f || mousePosition.x > scrWidth || mousePosition.y > Screen.height) {
			return;
		}
		if (startCameraMoveBorder * scrWidth > mousePosition.x) {
			deltaPos.x -= 1f;
		}
		else if ((1f - startCameraMoveBorder) * scrWidth < mousePosition.x) {
			deltaPos.x += 1f;
		}
        if (startCameraMoveBorder * scrHeight > mousePosition.y) {
			deltaPos.z -= 1f;
		}
		else if ((1f - startCameraMoveBorder) * scrHeight < mousePosition.y) {
			deltaPos.z += 1f;
		}
		if (deltaPos != Vector3.zero) {
			deltaPos.Normalize();
			deltaPos *= (RuntimeVars.deltaRealTime * mouseMoveSpeed);
			// Edge scrolling sets Position directly instead of going through the move velocity.
			Position = RuntimeVars.cameraPos + deltaPos;
		}
	}

	/// <summary>
	/// Input adds impulses before UpdateZoom and UpdateMove consume them; screen scroll and
	/// keyboard move run after UpdateMove, so keyboard impulses take effect next frame. The focus
	/// animation advances even when input is locked.
	/// </summary>
	public void ManualUpdate(bool inputLocked) {
		if (!inputLocked) {
			CheckMouseZoom();
			CheckKeyboardZoom();

			TuneAngle();

			UpdateZoom();
			UpdateMove();

			CheckScreenScroll();
			CheckKeyboardMove();
		}

		if (moveAnimation) {
			// Example: 0.35 s into a 0.7 s animation gives 0.5, halfway along the straight line to
			// the target.
			var normMoveAnimation = (RuntimeVars.realtimeSinceStartup - moveAnimationStartTime) / moveAnimationDeltaTime;
			if (normMoveAnimation >= 1f) {
				normMoveAnimation = 1f;
				moveAnimation = false;
			}
			PositionInternal = moveAnimationStartPosition + moveAnimationDeltaPosition * normMoveAnimation;
		}
	}

	public Vector3 Position {
		get {
            return RuntimeVars.sceneCamera.transform.position;
		}
		set {
			// Cancels any focus animation, clips the value and returns without raising
			// OnCameraChanged when the clipped position equals the current one.
			moveAnimation = false;
			Vector3 tempPos = value;
			ClipCameraPos(ref tempPos);
			if (RuntimeVars.cameraPos == tempPos) {
				return;
			}

			PositionInternal = tempPos;
		}
	}
	
	public void ClipCameraPos(ref Vector3 pos) {
		ClipBounds(ref pos);
		if (pos.y < minZoomIn) {
			pos.y = minZoomIn;
		}
		else {
			if (pos.y > maxZoomOut) {
				pos.y = maxZoomOut;
			}
		}
	}

	/// <summary>
	/// Applies no clipping; callers must clip first. Updates both the transform and
	/// RuntimeVars.cameraPos, then raises OnCameraChanged.
	/// </summary>
	private Vector3 PositionInternal {
        set {
			Vector3 tempPos = value;
			RuntimeVars.sceneCamera.transform.position = tempPos;
			RuntimeVars.cameraPos = tempPos;
			if (OnCameraChanged != null) {
				OnCameraChanged();
			}
		}
	}

	public void Zoom(float dist) {
		moveAnimation = false;
		// The public overload cancels the focus animation; the private one called by the mouse
		// wheel does not.
		Zoom(RuntimeVars.sceneCamera.transform.forward, dist);
	}

	void Zoom(Vector3 dir, float dist) {
		// Vector sum, so opposite impulses cancel: zooming in by 40 and out by 40 leaves
		// targetZoomSpeed at 0.
		Vector3 updatedZoomDirection = dir * dist + targetZoomSpeed * zoomDirection;
		targetZoomSpeed = updatedZoomDirection.magnitude;
		zoomDirection = updatedZoomDirection.normalized;
	}

	private void ClipBounds(ref Vector3 pos) {
		pos.z += offsetY;
		MonoBehaviourSingleton<TerrainModifiersManager>.instance.ClipWithBounds(ref pos, xExtent, yExtent);
		pos.z -= offsetY;
	}

	void TuneAngle() {
		// Example: y 600 with limits 200 and 1000 gives 0.5 * 10 = 5 as the curve input.
		var updatedAngle = viewChange.Evaluate((RuntimeVars.cameraPos.y - minZoomIn) / (maxZoomOut - minZoomIn) * 10f);
		var eulerAngle = RuntimeVars.sceneCamera.transform.eulerAngles;
		var eulerDeltaAngle = updatedAngle - eulerAngle.x;
		// Ignores differences of 0.1 degree or less.
		if (eulerDeltaAngle * eulerDeltaAngle > 0.01f) {
			if (eulerDeltaAngle > 0f) {
				// Example: maxAngularSpeed 30 and dt 0.02 allow 0.6 degrees this frame.
				var maxChange = maxAngularSpeed * RuntimeVars.deltaRealTime;
				if (eulerDeltaAngle > maxChange) {
					eulerDeltaAngle = maxChange;
				}
			}
			else {
				var minChange = -maxAngularSpeed * RuntimeVars.deltaRealTime;
				if (eulerDeltaAngle < minChange) {
					eulerDeltaAngle = minChange;
				}
			}
			eulerAngle.x += eulerDeltaAngle;
			RuntimeVars.sceneCamera.transform.eulerAngles = eulerAngle;
			if (OnCameraChanged != null) {
				OnCameraChanged();
			}
		}
	}

	void UpdateZoom() {
		if (targetZoomSpeed > 0f || currentZoomSpeed > 0f) {
	        var pos = Position;
		
			//usual lerp formula "currentSpeed = currentSpeed * (1f - factor) + targetSpeed * factor" however acceleration can be different from deceleration
			if (currentZoomSpeed < targetZoomSpeed) {
				currentZoomSpeed += RuntimeVars.deltaRealTime * zoomAcceleration;
			}
			// The target decays every frame, and clamping current to target below means the
			// current speed decays with it.
			targetZoomSpeed -= RuntimeVars.deltaRealTime * zoomDeceleration;

			//don't allow zoom to oscillate around the target value
			if (targetZoomSpeed < 0f) {
				targetZoomSpeed = 0f;
			}

			if (currentZoomSpeed > targetZoomSpeed) {
				currentZoomSpeed = targetZoomSpeed;
			}

			var speedY = zoomDirection.y * currentZoomSpeed;
			var deltaHeight = speedY * RuntimeVars.deltaRealTime;
			var updatedHeight = Mathf.Clamp(pos.y + deltaHeight, minZoomIn, maxZoomOut);
			// A zoom direction with no vertical part moves nothing.
			if ((updatedHeight * updatedHeight) > Mathf.Epsilon && speedY * speedY > 0f) {
				// Scales speed so the vertical step matches the clamped height; y 220, step -40
				// and minZoomIn 200 give (200-220)/-40 = 0.5.
				currentZoomSpeed *= (updatedHeight - pos.y) / deltaHeight;
				var posNew = pos + zoomDirection * currentZoomSpeed * RuntimeVars.deltaRealTime;
				ClipBounds(ref posNew);

				if (RuntimeVars.cameraPos != posNew) {
					PositionInternal = posNew;

			        if (OnCameraZoom != null) {
						OnCameraZoom();
					}
				}
				else {
					// When clipping leaves the position unchanged, both speeds stop so no pending
					// velocity remains at a boundary.
					targetZoomSpeed = currentZoomSpeed = 0f;
				}
			}
		}
	}

	private void UpdateMove() {
		if (targetMoveSpeed > 0f || currentMoveSpeed > 0f) {
			var pos = Position;
		
			//usual lerp formula "currentSpeed = currentSpeed * (1f - factor) + targetSpeed * factor" however acceleration can be different from deceleration
			if (currentMoveSpeed < targetMoveSpeed) {
				currentMoveSpeed += RuntimeVars.deltaRealTime * moveAcceleration;
			}
			targetMoveSpeed -= RuntimeVars.deltaRealTime * moveDeceleration;

			//don't allow move to oscillate around the target value
			if (targetMoveSpeed < 0f) {
				targetMoveSpeed = 0f;
			}

			if (currentMoveSpeed > targetMoveSpeed) {
				currentMoveSpeed = targetMoveSpeed;
			}

			var posNew = pos + moveDirection * currentMoveSpeed * RuntimeVars.deltaRealTime;
			ClipBounds(ref posNew);

			if (RuntimeVars.cameraPos != posNew) {
				PositionInternal = posNew;
				// Manual movement cancels any focus animation.
				moveAnimation = false;
			}
			else {
				targetMoveSpeed = currentMoveSpeed = 0f;
			}
		}
	}

	/// <summary>
	/// Keeps the current height and steps back along the view direction, ignoring its x part, so
	/// the view ray meets the point at ground y 0. At 30 degrees from vertical and y 600 the
	/// distance is about 692.8. The result is clipped by the Position setter.
	/// </summary>
	public void Focus(Vector2 position) {
		float y = RuntimeVars.cameraPos.y;
		Vector3 dir = -RuntimeVars.sceneCamera.transform.forward;
		float angle = Vector2.Angle(new Vector2(0, 1), new Vector2(dir.z, dir.y));
		float dist = y / Mathf.Cos(angle * Mathf.Deg2Rad);
		dir.x = 0f;
		dir.Normalize();
		dir *= dist;
		Position = new Vector3(position.x, 0f, position.y) + dir;
	}
	
    public void FocusAnimate(Vector2 position, float time = 0.7f) {
        moveAnimationStartTime = RuntimeVars.realtimeSinceStartup;
        moveAnimationStartPosition = Position;
		// The target is clipped before the delta is taken, so the animation ends inside the
		// bounds.
		moveAnimationDeltaPosition = GetFocusPosition(position) - moveAnimationStartPosition;
        moveAnimationDeltaTime = time;
        moveAnimation = true;
	}

	public Vector3 GetFocusPosition(Vector2 focusPoint) {
		return GetFocusPosition(focusPoint, RuntimeVars.cameraPos.y);
	}

	public Vector3 GetFocusPosition(Vector2 focusPoint, float cameraY) {
        Vector3 dir = -RuntimeVars.sceneCamera.transform.forward;
        float angle = Vector2.Angle(new Vector2(0, 1), new Vector2(dir.z, dir.y));
        float dist = cameraY / Mathf.Cos(angle * Mathf.Deg2Rad);
        dir.x = 0f;
        dir.Normalize();
        dir *= dist;
		Vector3 pos = new Vector3(focusPoint.x, 0f, focusPoint.y) + dir;
		ClipCameraPos(ref pos);
		return pos;
	}

	/// <summary>
	/// Only the first unitsCount entries that are valid and on the player side are averaged; with
	/// none, the camera stays put.
	/// </summary>
	public void InitCameraPos() {
		//we need to find point which is close to all our units
		var units = MonoBehaviourSingleton<GOAP.UnitManager>.instance.units;
		var unitsCount = MonoBehaviourSingleton<GOAP.UnitManager>.instance.unitsCount;
		var averPos = Vector2.zero;
		var friendlyUnits = 0;
		for (int i = 0; i < unitsCount; ++i) {
			var unit = units[i];
			if (unit.side != RuntimeVars.playerSide || !unit.IsValid) {
				continue;
			}
			averPos += unit.PositionV2;
			friendlyUnits += 1;
		}
		if (friendlyUnits > 0) {
			averPos /= (float)friendlyUnits;
			Focus(averPos);
		}
	}
}
