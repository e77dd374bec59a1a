/*
 * An Image that draws an officer portrait as a stack of sprites, cloning itself as needed. Init
 * lets the officer fill the sprite list for a side, or uses one null sprite when there is no
 * officer. DrawSprites then gives each sprite its own Image, adding sibling clones after this one
 * and disabling any surplus. Hide disables them all.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GOAP;

public class OfficerPortret : Image {
	private List<Sprite> sprites;
	private List<Image> images;
	
	private bool inited;
	
	/// <summary>
	/// The image stays hidden until Init. Clones made by AddElement also pass through here with
	/// inited false, and DrawSprites enables them afterwards.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		if (!inited) {
			// primary
			base.enabled = false;
		}
	}
	
	public void Init(IUnitOfficerDataProvider officer, ESide side) {
		if (!inited) {
			// description not inited
			sprites = new List<Sprite>(9);
			images = new List<Image>(9);
			images.Add(this);
			inited = true;
		}
		// With one null sprite only this Image stays enabled, and a null overrideSprite leaves its
		// own sprite showing.
		if (officer == null) {
			sprites.Clear();
			sprites.Add(null);
		} else {
			officer.FillSprites(sprites, side);
		}
		DrawSprites();
	}
	
	private void DrawSprites() {
		var i = 0;
		for (; i < sprites.Count; i++) {
			Image img;
			if (i < images.Count) {
				img = images[i];
			} else {
				img = AddElement();
			}
			img.overrideSprite = sprites[i];
			img.enabled = true;
		}
		for (; i < images.Count; i++) {
			images[i].enabled = false;
		}
	}
	
	public void Hide() {
		if (!inited) {
			return;
		}
		for (int i = images.Count - 1; i >= 0; i--) {
			images[i].enabled = false;
		}
	}
	
	private Image AddElement() {
		GameObject imageGO = GameObject.Instantiate(this.gameObject);
		imageGO.transform.SetParent(this.transform.parent, false);
		// The clone goes images.Count places after the original. With the original at index 2, the
		// second layer lands at 3 and the third at 4.
		imageGO.transform.SetSiblingIndex(this.gameObject.transform.GetSiblingIndex() + images.Count);
		OfficerPortret inst = imageGO.GetComponent<OfficerPortret>();
		images.Add(inst);
		return inst;
	}
}
