/*
 * Root of the display tree. It is its own stage, records the stage size, tracks a focus object
 * that falls back to the stage, and takes any hit that no child claims.
 */
using UnityEngine;

namespace UI
{
	public sealed class UIStage : UISprite
	{				
		UIObject _focusObject;		
		public UIObject focusObject {
			get {				
				// Focus reverts to the stage once the focused object leaves this tree or is
				// hidden. The stage itself fails the child test and resolves back to itself.
				if(!_focusObject.IsChildOf(this) || !_focusObject.visibleInHierarchy)
				{
					focusObject = this;
				}
				return _focusObject;
			}
			set {				
				UIObject tmp = value;
				if(tmp==null || !tmp.IsChildOf(this) || !tmp.visibleInHierarchy)
				{
					tmp = this;
				}
				if(_focusObject==tmp) return;								
				_focusObject = tmp;
				
			}
		}
		
		public override UIObject HitTestPoint (Vector2 point)
		{
			UIObject tmp = base.HitTestPoint (point);
			// Empty space hits the stage, so this never returns null.
			if(tmp==null) tmp = this;			
			return tmp;
		}

		internal int _stageWidth = 0;
		public int stageWidth {
			get {
				return _stageWidth;
			}
		}
		internal int _stageHeight = 0;
		public int stageHeight {
			get {
				return _stageHeight;
			}
		}
		
		internal UIStage(int width, int height)
		{
			_focusObject = this;
			_stage = this;
			_stageWidth = width;
			_stageHeight = height;
		}
		
		internal override void DestroyInternal()
		{
			// Resets focus to the stage before the base teardown clears references.
			focusObject = this;
			base.DestroyInternal();
		}
	}
}
