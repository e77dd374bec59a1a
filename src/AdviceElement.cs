/*
 * Shows a hint at a point on the battlefield in screen space. The hint either follows its
 * Transform every LateUpdate or stays at a fixed world position set to terrain height. It is also
 * placed again whenever the camera changes. A hint with pauseGame set stops the game while it is
 * open, and Hide restores the earlier speed. The hint closes by itself after 120 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Element on battlefield when advice was triggered
/// </summary>
public class AdviceElement : MonoBehaviour
{
    public Text header;
    public InteractiveText description;
    public Image picture;

    public RectTransform rectTransform;

    Vector3 basePos;
    Transform localTransform;

    float prevSpeed;
    Advice advice;
    public RectTransform hintPanel;
    public float minHeight;

    float time;

    public bool Inited => advice != null;

    public void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Repositions on every camera change. Destroy removes this handler, so it must be called
        // before the element goes away.
        CameraController.instance.OnCameraChanged += UpdatePosition;
    }

    public void Show(Advice data)
    {
        advice = data;
        header.text = advice.header;
        description.text = advice.Message;
        hintPanel.sizeDelta = new Vector2(hintPanel.sizeDelta.x, Mathf.Max(description.preferredHeight, minHeight) + 20);
        description.rectTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x, Mathf.Max(description.preferredHeight, minHeight));
        if (advice.sprite != null)
        {
            picture.sprite = advice.sprite;
            picture.enabled = true;
        }
        else
            picture.enabled = false;
        localTransform = advice.transform;

        // With no Transform to follow, the position is fixed once here, lifted to the terrain
        // height. UpdatePosition then only projects it.
        if (localTransform == null)
        {
            basePos = advice.position;
            TerrainController.instance.AdjustHeight(ref basePos);
        }

        UpdatePosition();

        // The speed is only stored and set to zero when the game is running. A game that is
        // already paused keeps its state and leaves prevSpeed alone.
        if (advice.pauseGame && BattleLogic.instance.GameSpeed > 0)
        {
            prevSpeed = BattleLogic.instance.GameSpeed;
            BattleLogic.instance.GameSpeed = 0;
        }

        time = 0;
    }

    public void Hide()
    {
        if (advice.pauseGame && prevSpeed != 0)
            BattleLogic.instance.GameSpeed = prevSpeed;
        CancelInvoke();
        advice = null;
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        time += Time.deltaTime;
        // The time is summed from frame deltas, so after about 120 seconds of open time the hint
        // hides itself.
        if (time > 120)
            Hide();
        if (localTransform != null)
            UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (localTransform != null)
        {
            basePos = localTransform.position;
            TerrainController.instance.AdjustHeight(ref basePos);
        }
        // Projects the world point to screen pixels and uses the result directly as the anchored
        // position.
        rectTransform.anchoredPosition = RuntimeVars.sceneCamera.WorldToScreenPoint(basePos);
    }

    public void Destroy()
    {
        CameraController.instance.OnCameraChanged -= UpdatePosition;
    }
}
