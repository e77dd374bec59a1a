using UnityEngine;

namespace UI
{
	/// <summary>
	/// Base of everything UIMain draws: _imageCount quads of four vertices each, in vertices and
	/// UV, drawn with mat in the global colour. _p1 to _p4 are the stage-space corners of the
	/// object's box, used for hit tests, bounds and borders.
	/// </summary>
	public abstract class UIDrawAbleObject : UIObject
	{
		public UIAtlas atlas;
		public Material mat;
		public bool borders;
		public Color borderColor = Color.white;
		public Vector2 userMeshData;
		
		protected internal Vector3[] vertices;
		protected internal Vector2[] UV;
		protected internal int _imageCount;
		protected internal bool _visualTransformChanged = true;
		
		protected internal Vector2 _p1;
		protected internal Vector2 _p2;
		protected internal Vector2 _p3;
		protected internal Vector2 _p4;
		
		public UIDrawAbleObject (UIAtlas atlas)
		{
			this.atlas = atlas;
			if(atlas!=null) mat = atlas.material;
		}
		
		internal override bool transformChanged {
			set {
				base.transformChanged = value;
				if(value) _visualTransformChanged = true;
			}
		}
		
		/// <summary>
		/// Subclasses fill vertices and _p1 to _p4 from globalMatrix, then call this.
		/// </summary>
		public virtual void UpdateVisualTransform ()
		{
			_visualTransformChanged = false;
		}
		
		public override UIObject HitTestPoint (Vector2 point)
		{
			if(_transformChanged || _visualTransformChanged) UpdateVisualTransform();
			if(MathUtil.IsPointInsideTriangle(ref _p1, ref _p2, ref _p3, ref point) || MathUtil.IsPointInsideTriangle(ref _p1, ref _p3, ref _p4, ref point))
			{
				return this;
			}
			return null;
		}
		
		public override Rect GetBounds ()
		{
			if(_transformChanged || _visualTransformChanged) UpdateVisualTransform();
			return GUIUtil.CalcRect(ref _p1, ref _p2, ref _p3, ref _p4);
		}
	}
}
