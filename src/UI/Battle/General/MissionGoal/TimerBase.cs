namespace UI.Battle.General.MissionGoal
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Goal entry counting down the time left of a timer goal, shown as hours and minutes and
    /// rounded up to the minute.
    /// </summary>
    public abstract class TimerBase : Base
    {
        [SerializeField]
        private Text timeText;

        private ITopPanelTimer timer;
        private int printedMinutes = -1;

        protected static T Create<T>(string prefabName, global::MissionGoal.Base goal) where T : TimerBase
        {
            GameObject prefab = Instantiate(Load(prefabName));
            BattleUIController.instance.pages.general.topPanel.goalsPanel.AddGoalUi(prefab.transform as RectTransform);
            var ret = prefab.GetComponent<T>();
            ret.timer = (ITopPanelTimer)goal;
            ret.Init(goal);
            return ret;
        }

        protected void Update()
        {
            int minutes = Mathf.CeilToInt(timer.LeftSeconds / 60f);
            if (minutes != printedMinutes)
            {
                printedMinutes = minutes;
                timeText.text = string.Format("{0}:{1:D2}", minutes / 60, minutes % 60);
            }
        }
    }
}
