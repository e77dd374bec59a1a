/*
 * Mission-goal entry that shows a message and sizes its own height to that text. Create loads and
 * instantiates the prefab and adds it to the goals panel. The ILayoutElement members report a
 * fixed width preference and a preferred height that CalculateLayoutInputVertical measures with
 * the shared text generator.
 */
namespace UI.Battle.General.MissionGoal
{
    using global::MissionGoal;

    using UnityEngine;
    using UnityEngine.UI;

    public class LossObjectivePoint : Base, ILayoutElement
    {
        [SerializeField]
        private Text message;
        private float _preferredHeight;

        public static LossObjectivePoint Create(global::MissionGoal.LossObjectivePoint goal)
        {
            GameObject prefab = Resources.Load<GameObject>("GUI/Prefabs/MissionGoal/LossObjectivePoint");
            prefab = Instantiate(prefab);
            BattleUIController.instance.pages.general.topPanel.goalsPanel.AddGoalUi(prefab.transform as RectTransform);
            var ret = prefab.GetComponent<LossObjectivePoint>();
            // goal is assigned directly rather than through Init, so no state-change subscription
            // is made and the state sprite is left as in the prefab.
            ret.goal = goal;
            return ret;
        }

        /// <summary>
        /// Nothing to compute horizontally, because all width values are constants.
        /// </summary>
        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
            // Text is measured at a fixed width of 166 with unbounded height, and 8 is added as
            // padding.
            TextGenerationSettings textSettings = message.GetGenerationSettings(new Vector2(166, 0));
            _preferredHeight = StringUtil.sharedTextGenerator.GetPreferredHeight(message.text, textSettings) + 8;
        }

        public string Message
        {
            set
            {
                message.text = value;
                // Marking the layout dirty makes the layout system call
                // CalculateLayoutInputVertical again for the new text.
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            }
        }

        public float minWidth
        {
            get { return 0; }
        }

        public float preferredWidth
        {
            get { return 100; }
        }

        public float flexibleWidth
        {
            // float.MaxValue lets this element take all spare width in its layout group.
            get { return float.MaxValue; }
        }

        public float minHeight
        {
            // Negative values tell the Unity layout system that this element supplies no value for
            // the property.
            get { return (float) -1; }
        }

        public float preferredHeight
        {
            get { return _preferredHeight; }
        }

        public float flexibleHeight
        {
            get { return (float) -1; }
        }

        public int layoutPriority
        {
            get { return 0; }
        }
    }
}
