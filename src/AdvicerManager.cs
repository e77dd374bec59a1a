/*
 * Keeps a queue of gameplay advice popups and a persisted list of advice ids that have already
 * been shown. The PostAdvice overloads take an advice by id or as an object. They drop ids already
 * shown and anything posted within delayBetweenPopups seconds of the last accepted post, and they
 * keep the queue sorted by priority. Update tries to show the head of the queue once the delay has
 * passed and its world point is near the screen centre, then records its id as seen. Awake
 * destroys the object when the stored advicer preference is off. Init, called from Start, loads
 * the advice points and the seen list that the other methods rely on.
 */
using System.Collections.Generic;
using UnityEngine;
using GOAP;
using System.Linq;

public class AdvicerManager : MonoBehaviour
{
    public float delayBetweenPopups = 30.0f;

    public static AdvicerManager instance;

    /// <summary>
    /// Seconds since the last accepted post; it gates both new posts and showing.
    /// </summary>
    float actualTime;

    /// <summary>
    /// While true, Update leaves the queue untouched.
    /// </summary>
    public bool showAdvice;

    public bool disableAdvicer;

    public List<Advice> availableAdvices = new List<Advice>();
    /// <summary>
    /// Always sorted by descending priority, so index 0 is the advice Update tries next.
    /// </summary>
    List<Advice> activeAdvices = new List<Advice>();

    AdvicePoint[] advicePoints;

    /// <summary>
    /// Ids already shown, read from and written back to the "advices" PlayerPrefs key as one
    /// '|'-joined string.
    /// </summary>
    List<string> ignore;

    // Use this for initialization

    void Init()
    {
        LevelManager.objectsTracker.AddTrackedObject(instance);
        advicePoints = FindObjectsOfType<AdvicePoint>();
        ignore = PlayerPrefs.GetString("advices").Split('|').ToList();
    }

    void Awake()
    {
        bool adviceShow = true;
        // Starting at the full delay lets the very first post be accepted at once.
        actualTime = delayBetweenPopups;
        if (PlayerPrefs.HasKey("advicer"))
        {
            // Any stored value other than 1 turns the advicer off for good.
            adviceShow = ((PlayerPrefs.GetInt("advicer") != 1) ? false : true);
        }
        if (!adviceShow)
        {
            Destroy(gameObject);
            return;
        }
        // A disabled advicer stays alive but never sets instance, and Start then skips Init.
        if (disableAdvicer)
        {
            return;
        }
        instance = this;

    }

    void Start()
    {
        if (disableAdvicer)
        {
            return;
        }
        Init();
    }

    public bool IsVisible(UnitModel unit)
    {
        if (disableAdvicer)
        {
            return false;
        }
        // Stops at the first point that sees the unit, so only that point's advice is shown.
        for (int i = advicePoints.Length, j = 0; j < i; j++)
        {
            if (advicePoints[j].IsVisible(unit))
            {
                advicePoints[j].ShowAdvice();
                return true;
            }
        }
        return false;
    }

    public void PostAdvice(string id, Transform transform, ESide side)
    {
        // A post made within the delay of the last accepted one is dropped, not kept for later.
        if (ignore.Contains(id) || actualTime < delayBetweenPopups || string.IsNullOrEmpty(id))
        {
            return;
        }

        for (int i = availableAdvices.Count, j = 0; j < i; j++)
        {
            Advice advice = availableAdvices[j];
            if (advice.id == id)
            {
                // A matching id on the wrong side ends the search; later entries with the same id
                // are not tried.
                if (side != advice.side)
                {
                    return;
                }
                // Passes with a chance of about probability: with 0.3, any roll above 0.3 rejects
                // the post.
                if (advice.probability < Random.Range(0, 1f))
                {
                    return;
                }
                if (activeAdvices.Contains(advice))
                {
                    return;
                }
                advice.transform = transform;
                activeAdvices.Add(advice);
                // Equal priorities keep their insertion order because OrderByDescending is a
                // stable sort.
                activeAdvices = activeAdvices.OrderByDescending(a => a.priority).ToList();
                actualTime = 0;
                return;
            }
        }
    }


    /// <summary>
    /// Same as the first overload, with a fixed world position and no side or probability check.
    /// </summary>
    public void PostAdvice(string id, Vector3 pos)
    {
        if (ignore.Contains(id) || actualTime < delayBetweenPopups || string.IsNullOrEmpty(id))
        {
            return;
        }
        for (int i = availableAdvices.Count, j = 0; j < i; j++)
        {
            Advice advice = availableAdvices[j];
            if (advice.id == id)
            {
                if (activeAdvices.Contains(advice))
                {
                    return;
                }
                advice.position = pos;
                activeAdvices.Add(advice);
                activeAdvices = activeAdvices.OrderByDescending(a => a.priority).ToList();
                actualTime = 0;
                return;
            }
        }
        return;
    }


    /// <summary>
    /// Queues a caller-supplied advice without the side, probability and duplicate checks of the id
    /// overload. An advice with an id of the available list is left to the id overloads.
    /// </summary>
    public void PostAdvice(Advice advice, Vector3 pos)
    {
        if (ignore.Contains(advice.id) || actualTime < delayBetweenPopups)
        {
            return;
        }
        for (int i = availableAdvices.Count, j = 0; j < i; j++)
        {
            Advice _advice = availableAdvices[j];
            if (advice.id == _advice.id)
            {
                return;
            }
        }
        advice.position = pos;
        activeAdvices.Add(advice);
        activeAdvices = activeAdvices.OrderByDescending(a => a.priority).ToList();
        actualTime = 0;
        return;
    }

    // Update is called once per frame
    void Update()
    {
        actualTime += Time.deltaTime;
        // Only the head of the queue is tried; if it is off-centre or no UI slot is free, it stays
        // queued and blocks lower-priority advice until a later frame succeeds.
        if (actualTime > delayBetweenPopups && activeAdvices.Count > 0 && !showAdvice)
        {
            Advice advice = activeAdvices[0];
            if (!CheckOnScreen(advice))
            {
                return;
            }
            if (!ExecuteAdvice(advice))
            {
                return;
            }
            // Marking the id as seen makes every later post of it rejected, in this session and in
            // later ones.
            ignore.Add(advice.id);
            UpdateIgnore();
            activeAdvices.Remove(advice);
            return;
        }
    }

    bool CheckOnScreen(Advice advice)
    {
        Vector3 pos = advice.position;
        if (advice.transform != null)
        {
            pos = advice.transform.position;
        }
        var screenPos = RuntimeVars.sceneCamera.WorldToScreenPoint(pos);
        // Accepts only the middle half of each axis: on 1920×1080, x must lie in (480, 1440) and y
        // in (270, 810).
        if (screenPos.x > Screen.width * 0.25f && screenPos.x < Screen.width * 0.75f && screenPos.y > Screen.height * 0.25f && screenPos.y < Screen.height * 0.75f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Writes the ids in the same '|'-joined form that Init splits. Its one caller adds an id just
    /// before, so the list holds at least one entry when the last one is appended.
    /// </summary>
    void UpdateIgnore()
    {
        string s = string.Empty;
        int i = ignore.Count;
        if (i > 0)
        {
            for (int j = 0; j < i - 1; j++)
            {
                s += ignore[j] + '|';
            }
        }
        s += ignore[i - 1];
        PlayerPrefs.SetString("advices", s);
    }

    bool ExecuteAdvice(Advice advice)
    {
        for (int i = 0; i < BattleUIController.instance.adviceElements.Length; i++)
        {
            // Takes the first advice element that is both inactive and not yet inited; if none is
            // free it returns false and Update retries on a later frame.
            if (!BattleUIController.instance.adviceElements[i].gameObject.activeSelf && !BattleUIController.instance.adviceElements[i].Inited)
            {
                Debug.Log("Execute advice:" + advice.id);
                BattleUIController.instance.adviceElements[i].Show(advice);
                BattleUIController.instance.adviceElements[i].gameObject.SetActive(true);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Also clears the static instance, so later checks of it find no manager.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
        instance = null;
    }
}
