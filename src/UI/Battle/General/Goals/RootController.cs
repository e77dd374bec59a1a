/*
 * Stacks goal UI entries under this transform with a line instance before the first goal and after
 * every goal. Clear destroys all of these, goals and lines alike.
 */
using System.Collections.Generic;
using UI.Battle.General.Goals;
using UnityEngine;

namespace UI.Battle.General.Goals
{
    public class RootController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform linePrefab;

        /// <summary>
        /// Holds both the goal UIs and the lines, in order, so Clear can destroy them all.
        /// </summary>
        private List<RectTransform> childs = new List<RectTransform>(10);

        public void Clear()
        {
            for (int i = childs.Count - 1; i >= 0; i--)
            {
                Destroy(childs[i].gameObject);
            }
            childs.Clear();
        }
        public void AddGoalUi(RectTransform ui)
        {
            // With two goals the children end up as line, goal, line, goal, line.
            if (childs.Count <= 0)
            {
                AddLine();
            }

            childs.Add(ui);
            ui.SetParent(transform, false);

            AddLine();
        }

        private void AddLine()
        {
            var line = Instantiate(linePrefab);
            line.SetParent(transform, false);
            childs.Add(line);
            // The line is activated in case the prefab is stored inactive.
            line.gameObject.SetActive(true);
        }
    }
}
