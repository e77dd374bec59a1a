/*
 * Shows one queued hint in the camp UI. It fills the text and picture, resizes the panel, turns on
 * a shared blocker object and moves the panel to the hint's UI anchor. Hide undoes all of this.
 * Inited reports whether a hint is showing, and the camp manager checks it before reusing the
 * element.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdviceCampElement : MonoBehaviour
{
    public Text header;
    public InteractiveText description;
    public Image picture;

    public RectTransform rectTransform;

    Vector3 basePos;
    float prevSpeed;
    Advice advice;
    public RectTransform hintPanel;
    public float minHeight;
    GameObject blocker;

    public bool Inited => advice != null;

    public void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void Show(Advice data, GameObject blocker)
    {
        advice = data;
        header.text = advice.header;
        description.text = advice.Message;
        // The text area gets the larger of its preferred and minimum heights, and the panel gets
        // 20 more. Example: preferred 35 and minHeight 50 give a text height of 50 and a panel
        // height of 70.
        hintPanel.sizeDelta = new Vector2(hintPanel.sizeDelta.x, Mathf.Max(description.preferredHeight, minHeight) + 20);
        description.rectTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x, Mathf.Max(description.preferredHeight, minHeight));
        if (advice.sprite != null)
        {
            picture.sprite = advice.sprite;
            picture.enabled = true;
        }
        else
            picture.enabled = false;
        this.blocker = blocker;
        this.blocker.SetActive(true);
        rectTransform.position = advice.uiPosition.position;
        // The panel closes itself after 20 seconds unless Hide runs sooner. Hide cancels this
        // pending call.
        Invoke("Hide", 20);
    }

    public void Hide()
    {
        // Clearing advice makes Inited false, which lets the manager show the next hint here.
        CancelInvoke();
        blocker.SetActive(false);
        advice = null;
        gameObject.SetActive(false);
    }

    public void Destroy()
    {
    }
}
