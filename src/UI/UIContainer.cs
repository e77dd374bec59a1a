using UnityEngine;
using System.Collections.Generic;

namespace UI
{
	/// <summary>
	/// An object that holds children. Dirty transform and colour flags are passed down at once, so
	/// a dirty container always has dirty children and each child rebuilds from the parent's
	/// result. Hit tests and bounds cover the children only.
	/// </summary>
	public class UIContainer : UIObject
	{
		internal List<UIObject> _children = new List<UIObject>();
		
		public UIContainer ()
		{
		}
		
		public List<UIObject> children {
			get {
				return _children;
			}
		}
		
		public override float width {
			get {
				return GetBounds().width;
			}
		}
		
		public override float height {
			get {
				return GetBounds().height;
			}
		}
		
		public override UIStage stage {
			internal set {
				if(_stage==value) return;
				base.stage = value;
				for(int i = 0, iLen = _children.Count; i < iLen; i++)
				{
					_children[i].stage = value;
				}
			}
		}
		
		internal override bool transformChanged {
			set {
				base.transformChanged = value;
				if(!value) return;
				for(int i = 0, iLen = _children.Count; i < iLen; i++)
				{
					UIObject child = _children[i];
					if(!child._transformChanged) child.transformChanged = true;
				}
			}
		}
		
		internal override bool colorChanged {
			set {
				base.colorChanged = value;
				if(!value) return;
				for(int i = 0, iLen = _children.Count; i < iLen; i++)
				{
					UIObject child = _children[i];
					if(!child._colorChanged) child.colorChanged = true;
				}
			}
		}
		
		public virtual void AddChild(UIObject child)
		{
			if(child._parent!=null) child._parent.RemoveChild(child);
			_children.Add(child);
			child.parent = this;
		}
		
		/// <summary>
		/// The child is taken from its old parent first, so an index in this container counts
		/// without it.
		/// </summary>
		public virtual void AddChildAt(UIObject child, int index)
		{
			if(child._parent!=null) child._parent.RemoveChild(child);
			_children.Insert(index, child);
			child.parent = this;
		}
		
		public virtual void RemoveChild(UIObject child)
		{
			int index = _children.IndexOf(child);
			if(index < 0) return;
			_children.RemoveAt(index);
			child.parent = null;
		}
		
		public int IndexOf(UIObject child)
		{
			return _children.IndexOf(child);
		}
		
		/// <summary>
		/// Children are tried from the top of the draw order down. Hidden and disabled children,
		/// with their subtrees, are skipped.
		/// </summary>
		public override UIObject HitTestPoint (Vector2 point)
		{
			for(int i = _children.Count - 1; i >= 0; i--)
			{
				UIObject child = _children[i];
				if(!child.visible || !child.enabled) continue;
				UIObject tmp = child.HitTestPoint(point);
				if(tmp!=null) return tmp;
			}
			return null;
		}
		
		/// <summary>
		/// Stage-space bounds of the visible children together.
		/// </summary>
		public override Rect GetBounds ()
		{
			Rect rect = new Rect(0, 0, 0, 0);
			for(int i = 0, iLen = _children.Count; i < iLen; i++)
			{
				UIObject child = _children[i];
				if(child.visible) rect = GUIUtil.RectSum(rect, child.GetBounds());
			}
			return rect;
		}
		
		internal override void DestroyInternal()
		{
			for(int i = _children.Count - 1; i >= 0; i--)
			{
				_children[i].DestroyInternal();
			}
			_children.Clear();
			base.DestroyInternal();
		}
	}
}
