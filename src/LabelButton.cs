/*
 * A UIButton with a write-only label that puts the same text into its normal, over, locked and
 * down visuals.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class LabelButton : UIButton {
	public LabelButton( UIObject normal, UIObject over, UIObject down, UIObject locked ) : base( normal, over, down, locked ) {
	}
	
	public string label {
		set {
			ReplaceLabel(normalObject, value);
			ReplaceLabel(overObject, value);
			ReplaceLabel(lockedObject, value);
			ReplaceLabel(downObject, value);
		}
	}
	
	/// <summary>
	/// A container gets only its first UIText child set. A direct UIText is set itself, and any
	/// other object is left unchanged.
	/// </summary>
	private void ReplaceLabel(UIObject obj, string newLabel) {
		if (obj is UIContainer) {
			List<UIObject> children = (obj as UIContainer).children;
			int i = 0, mi = children.Count;
			while (i < mi) {
				if (children[i] is UIText) {
					(children[i] as UIText).text = newLabel;
					break;
				}
				i++;
			}
		} else if (obj is UIText) {
			(obj as UIText).text = newLabel;
		}
	}
}
