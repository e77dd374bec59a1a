/*
 * Queues camp hints by id and shows them one at a time. The order is highest priority first, with
 * a delay after each post or display. Every hint that is shown has its id saved to PlayerPrefs
 * under "advices", joined with '|', so it is not posted again. Awake can remove the manager
 * through a player setting, and Init turns hints off outside the early campaign stages. Until Init
 * finishes, posting and updating do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdviceManagerCamp : MonoBehaviour
{
    public static AdviceManagerCamp instance;

    float actualTime;
    public bool showAdvice;
    public bool disableAdvicer = false;

    public float pauseBeforeAdvice = 3f;

    public List<Advice> availableAdvices;
    List<Advice> activeAdvices = new List<Advice>();
    List<string> ignore;

    public GameObject blocker;

    bool inited;
    float pauseTime;

    private void Init()
    {
        // Hints run only while a campaign is loaded and its stage index is 0 or 1. In every other
        // case inited stays false.
        if (CampaignController.instance == null || (CampaignController.instance != null && CampaignController.instance.CurrentStageIndex > 1))
        {
            showAdvice = false;
            return;
        }
        LevelManager.objectsTracker.AddTrackedObject(instance, string.Empty);

        // Loads the ids of hints that were already shown. The ids are split on the same '|'
        // separator that UpdateIgnore writes.
        ignore = PlayerPrefs.GetString("advices").Split('|').ToList();
        inited = true;
    }

    private void Awake()
    {
        bool enable = true;
        // If the "advicer" key is missing, the manager stays enabled. Any stored value other than
        // 1 destroys it.
        if (PlayerPrefs.HasKey("advicer"))
            enable = (PlayerPrefs.GetInt("advicer") == 1);
        if (!enable)
        {
            Destroy(gameObject);
            return;
        }
        if (disableAdvicer)
        {
            return;
        }
        instance = this;
    }

    private void Start()
    {
        if (disableAdvicer)
            return;
        Init();
    }

    public bool IsIgnored(string id)
    {
        if (ignore != null)
            if (ignore.Contains(id) || string.IsNullOrEmpty(id))
                return true;
        return false;
    }

    public void PostCampAdvice(string id, bool useDelay = true)
    {
        // Ignored or empty ids are dropped here, as are all posts made before Init. The delay is
        // then reset to the full pause, or to zero when useDelay is false.
        if (!inited || (ignore != null && (ignore.Contains(id) || string.IsNullOrEmpty(id))))
            return;

        pauseTime = pauseBeforeAdvice;

        if (!useDelay)
            pauseTime = 0;

        for (int i = 0, max = availableAdvices.Count; i < max; i++)
        {
            Advice advice = availableAdvices[i];
            if (advice.id == id)
            {
                if (activeAdvices.Contains(advice))
                    return; // already added
                activeAdvices.Add(advice);
                // OrderByDescending keeps equal priorities in the order they were added. Resetting
                // actualTime restarts the wait before the next hint appears.
                activeAdvices = activeAdvices.OrderByDescending(a => a.priority).ToList();
                actualTime = 0;
                break;
            }
        }
    }

    private void Update()
    {
        if (!showAdvice || !inited) return;

        actualTime += Time.deltaTime;
        if (actualTime > pauseTime && activeAdvices.Count > 0)
        {
            Advice advice = activeAdvices[0];
            // If the target element is still busy, the hint stays first in the queue. actualTime
            // keeps growing, so the hint is retried every frame until it can show.
            if (!ExecuteAdvice(advice)) return;
            if (!ignore.Contains(advice.id))
            {
                ignore.Add(advice.id);
                UpdateIgnore();
            }
            activeAdvices.Remove(advice);
            actualTime = 0;
        }
    }

    private void UpdateIgnore()
    {
        string ignoredAdvices = string.Empty;
        int length = ignore.Count;
        // Joins the ids with '|' between them and none at the end. Example: ["a","b"] is saved as
        // "a|b".
        if (length > 0)
            for (int i = 0; i < length - 1; i++)
                ignoredAdvices += ignore[i] + '|';
        ignoredAdvices += ignore[length - 1];
        PlayerPrefs.SetString("advices", ignoredAdvices);
    }

    private bool ExecuteAdvice(Advice advice)
    {
        // The hint's visualization value picks its element in the camp UI controller. That element
        // must be inactive and hold no hint before it can show this one.
        if (!MonoBehaviourSingleton<Camp2DUIController>.instance.adviceElements[advice.visualization].gameObject.activeSelf && !MonoBehaviourSingleton<Camp2DUIController>.instance.adviceElements[advice.visualization].Inited)
        {
            Debug.Log("Execute advice:" + advice.id);
            MonoBehaviourSingleton<Camp2DUIController>.instance.adviceElements[advice.visualization].Show(advice, blocker);
            MonoBehaviourSingleton<Camp2DUIController>.instance.adviceElements[advice.visualization].gameObject.SetActive(true);
            return true;
        }
        return false;
    }

    public void Destroy()
    {
        // Clears the static instance together with destroying the object.
        Destroy(gameObject);
        instance = null;
    }
}
