/*
 * Holds two camera presets, each a pitch curve and a bounds offset, and copies the chosen one into
 * CameraController. The choice is stored in PlayerPrefs under "cameraMode", where 1 means free and
 * any other value, including a missing key, means fixed. Awake restores it. Only the first
 * instance becomes instance.
 */
using System;
using UnityEngine;

public class CameraSwitcher : MonoBehaviour {

	public static CameraSwitcher instance;

	[Serializable]
	public struct CameraMode {
		public AnimationCurve viewChange;
		public float offsetY;
	}

	public CameraMode freeMode;
	public CameraMode fixedMode;

	public CameraController cameraController;

	public bool fixedState;

	void Awake() {
		if (instance == null) {
			instance = this;
		}

		int cameraState = PlayerPrefs.GetInt("cameraMode");
		
		if (cameraState == 1) {
			SetFree();
		}
		else {
			SetFixed();
		}
	}

	public void Switch() {
		if (fixedState) {
            //reset to free mode
            SetFree();
		} else {
			SetFixed();
		}
	}

	/// <summary>
	/// true selects the fixed preset, false the free one.
	/// </summary>
	public void SetMode(bool state) {
		if(state) {
			SetFixed();
		} else {
			SetFree();
		}
	}

	void SetFixed() {
		cameraController.viewChange = fixedMode.viewChange;
		cameraController.offsetY = fixedMode.offsetY;
		PlayerPrefs.SetInt("cameraMode", 0);
		fixedState = true;
	}

	void SetFree() {
		cameraController.viewChange = freeMode.viewChange;
		cameraController.offsetY = freeMode.offsetY;
		PlayerPrefs.SetInt("cameraMode", 1);
		fixedState = false;
	}
}
