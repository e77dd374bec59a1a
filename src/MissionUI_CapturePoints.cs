/*
 * Rebuilds one flag icon per visible active objective point, cloning a template element under the
 * same parent, and stops all icons from updating when the panel is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionUI_CapturePoints : MissionUI_Base
{
    [SerializeField]
    private RectTransform elementPrefab;

    private List<MissionUI_CapturePoints_Element> elements = new List<MissionUI_CapturePoints_Element>();

    public void Refresh()
    {
        // Previous icons are destroyed before rebuilding, so calling Refresh again never leaves
        // duplicates.
        for (int i = elements.Count - 1; i >= 0; i--)
        {
            Destroy(elements[i].gameObject);
        }
        elements.Clear();

        List<MapPoint.ObjectivePoint> points = MapPoint.ObjectivesManager.instance.activePoints;
        for (int i = 0, c = points.Count; i < c; i++)
        {
            MapPoint.ObjectivePoint pp = points[i];
            if (pp.isHidden) continue; // if capture-point is hidden — do not draw icon

            // The template stays in place as the source of clones; each clone is parented beside
            // it with its local layout kept and is activated explicitly.
            var pRect = Instantiate(elementPrefab);
            pRect.SetParent(elementPrefab.parent, false);
            var element = pRect.GetComponent<MissionUI_CapturePoints_Element>();
            element.Init(pp);
            elements.Add(element);
            element.gameObject.SetActive(true);
        }
    }

    public override void Deactivate()
    {
        // Disabling the element components stops their per-frame side polling before the base
        // deactivation.
        var comps = GetComponentsInChildren<MissionUI_CapturePoints_Element>();
        for (int i = comps.Length - 1; i >= 0; i--) {
            comps[i].enabled = false;
        }
        base.Deactivate();
    }
}
