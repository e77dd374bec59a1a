/*
 * Lays children out horizontally but never reports a preferred width wider than its parent rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.ArmyOrder {
	public class ListLayout : HorizontalLayoutGroup {
		public override float preferredWidth {
			get {
				return Mathf.Min(base.preferredWidth, ((RectTransform) transform.parent).rect.width);
			}
		}
	}
}
