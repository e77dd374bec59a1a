/// <summary>
/// Serializable data for one hint: its id, display content, where to show it, its queue priority,
/// whether it pauses the game, and which side sees it.
/// </summary>
[System.Serializable]
public class Advice
{
    public string id;
    public UnityEngine.Sprite sprite;
    public string header;

    public int visualization;

    [UnityEngine.HeaderAttribute("Help - <color=[link]><color=#ffa500ff>Text</color></color>")]

    [UnityEngine.SerializeField]
    private I2.Loc.LocalizedString message;

    [UnityEngine.RangeAttribute(0, 100)]
    public int priority;
    [UnityEngine.HideInInspector]
    public UnityEngine.Transform transform;
    [UnityEngine.HideInInspector]
    public UnityEngine.Vector3 position;

    public UnityEngine.RectTransform uiPosition;
    public bool pauseGame;
    public ESide side;
    [UnityEngine.RangeAttribute(0f, 1f)]
    public float probability = 1.0f;

    /// <summary>
    /// Goes through LocalizedString's implicit string conversion, so every read translates the term
    /// again and applies its parameters.
    /// </summary>
    public string Message => message;
}
