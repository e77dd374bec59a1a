/*
 * Base node of the display tree. It holds position, rotation, scale, color, visibility and a
 * parent link, and it recomputes world data lazily. Setters only raise dirty flags.
 * UpdateTransform and UpdateColor later rebuild globalMatrix and _globalColor, first refreshing a
 * dirty parent so changes cascade down on demand. Subclasses supply size, hit testing and bounds.
 */
using UnityEngine;

namespace UI
{
	public abstract class UIObject : EventDispatcher
	{		
		public string name;			
		public object userData;
		internal UIStage _stage;	
		internal bool _colorChanged;	
		internal float _rotation;	
		
		public UIObject ()
		{
			// The default name is whatever ToString returns for the concrete type.
			name = ToString();			
		}
		
		public abstract float width {get;}
		public abstract float height {get;}
		
		
		#region local matrix fields
		internal Matrix4x4 localMatrix = Matrix4x4.identity; 
		internal Matrix4x4 globalMatrix = Matrix4x4.identity;		
		#endregion
						
		#region properties		
		public bool visible = true;
		public bool enabled = true;	
		
		protected internal UIContainer _parent;
		public virtual UIStage stage {
			get {
				return _stage;
			}
			internal set {
				if(_stage==value) return;
				_stage = value;
				
			}
		}
		
		public virtual bool visibleInHierarchy {
			get {
				// True only if this node and every ancestor have visible set.
				if(!visible) return false;
				if(_parent==null) return true;
				return _parent.visibleInHierarchy;
			}
		}
		
		public virtual bool IsChildOf(UIContainer obj) {
			// Walks ancestors only, so an object never counts as a child of itself.
			UIContainer tmp = _parent;
			while (tmp!=null) {
				if(tmp==obj) return true;
				tmp = tmp._parent;
			}			
			return false;
		}
		
		protected internal Vector2 _position = Vector2.zero;
		public virtual Vector2 position { 
			get {
				return _position;
			}
			set {
				// Position skips unchanged values, while rotation and scale always mark the
				// transform dirty.
				if(_position==value) return;				
				transformChanged = true;
				_position = value;				
			}
		} 
						
		internal bool _transformChanged = true;		
		internal virtual bool transformChanged {
			set {
				_transformChanged = value;
			}
		}
		
		internal virtual bool colorChanged {
			set {				
				_colorChanged = value;
			}

		}
				
		internal virtual void UpdateTransform() {
			if (_parent==null)
			{
				localMatrix.SetTRS(_position, _rotationQuaternion, _scale);
				globalMatrix = localMatrix;
			}
			else
			{				
				// A dirty parent is rebuilt first, recursing toward the root, so the world matrix
				// is parent world times this local TRS.
				if(_parent._transformChanged) _parent.UpdateTransform();
				localMatrix.SetTRS(_position, _rotationQuaternion, _scale);
				globalMatrix = _parent.globalMatrix * localMatrix;				
			}
			_transformChanged = false;			
		}
		
		public virtual float rotation { 
			get { 
				return _rotation; 
			}
			set { 
				transformChanged = true;
				_rotation = value; 
				// Rotation is in degrees about the z axis. For example, 90 turns the local x axis
				// onto y.
				_rotationQuaternion = Quaternion.Euler(new Vector3(0, 0, _rotation));
			}
		}
		internal Quaternion _rotationQuaternion = Quaternion.identity;
				
		protected internal Vector2 _scale = new Vector2(1,1);
		public virtual Vector2 scale { 
			get {
				return _scale;
			}
			set {
				transformChanged = true;
				_scale = value; 				
			}
		} 
		
		public virtual UIContainer parent {
			get {
				return _parent;
			}
			protected internal set {
				// Reparenting dirties both transform and color and takes the parent's stage. A
				// null parent clears the stage.
				colorChanged = true;
				transformChanged = true;
				_parent = value;
				if(_parent==null)
				{
					stage = null;
				}
				else
				{
					stage = _parent._stage;					
				}			
			}
			
		}
		
		
		internal Color _color = Color.white;			
		internal Color _globalColor = Color.white;		
		public virtual Color color {
			get {
				return _color;
			}
			set {
				if(_color==value) return;			
				colorChanged = true;	
				_color = value;
			}
		}	
		public virtual float alpha {
			get {
				return _color.a;
			}
			set {
				if(_color.a==value) return;			
				colorChanged = true;	
				_color.a = value;
			}
		}	
		
	
		#endregion
		
		#region methods			
		internal virtual void UpdateColor() {
			if (_parent==null)
			{
				_globalColor = _color;
			}
			else
			{
				if(_parent._colorChanged) _parent.UpdateColor();
				// Colors multiply component by component down the tree. Alpha 0.5 under a parent
				// whose global alpha is 0.5 gives 0.25.
				_globalColor = _color * _parent._globalColor;
			}
			_colorChanged = false;
		}
		
		public abstract UIObject HitTestPoint(Vector2 point);
		public abstract Rect GetBounds();
		
		internal override void DestroyInternal()
		{
			// Drops the parent, stage and user data references before the base teardown.
			_parent = null;
			_stage = null;			
			userData = null;
			base.DestroyInternal();
		}
		#endregion
	}
}
