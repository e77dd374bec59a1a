/*
 * Draws one textured quad, using either a frame looked up by name in an atlas or the whole texture
 * of a material. Setting a frame copies its four UVs. UpdateVisualTransform then maps the full
 * frame box and the offset-trimmed quad through globalMatrix and negates y on the quad, before the
 * base class continues. UV entries follow the same corner order as vertices 0 to 3.
 */
using UnityEngine;

namespace UI
{
	public class UIBitmap : UIDrawAbleObject
	{
		/// <summary>
		/// Current frame. Its w and h supply width and height, and its four offsets trim the drawn
		/// quad.
		/// </summary>
		private UIAtlasFrame image;
		
		public UIBitmap (UIAtlas atlas, string imageName) : base(atlas)
		{
			// UV must exist before the imageName assignment below, because that setter writes into
			// it. image is still null, so the setter's equality check is skipped.
			UV = new Vector2[4];		
			this.imageName = imageName;
			_imageCount = 1;			
			vertices = new Vector3[4];
		}
		
		public UIBitmap (Material mat, bool upsideDown = true) : base(null)
		{
			_imageCount = 1;			
			vertices = new Vector3[4];
			UV = new Vector2[4];
			if(upsideDown)
			{
				UV[0] = new Vector2(0,1);
				UV[1] = new Vector2(1,1);
				UV[2] = new Vector2(1,0);
				UV[3] = new Vector2(0,0);
			}
			else
			{
				UV[0] = new Vector2(0,0);
				UV[1] = new Vector2(1,0);
				UV[2] = new Vector2(1,1);
				UV[3] = new Vector2(0,1);
			}
			// Synthetic frame covering the whole texture, sized in texture pixels. It holds the
			// same UV array, so a later flip changes both.
			image = new UIAtlasFrame();
			image.UV = UV;
			image.w = mat.mainTexture.width;
			image.h = mat.mainTexture.height;
			this.mat = mat;			
		}
		
		public virtual void FlipHorizontal()
		{
			// Swaps corner 0 with 1 and corner 2 with 3, which exchanges the left and right ends
			// of the top and bottom edges.
			Vector2 tmp = UV[0];
			UV[0] = UV[1];
			UV[1] = tmp;
			tmp = UV[2];
			UV[2] = UV[3];
			UV[3] = tmp;
		}
		
		public virtual string imageName {
			get {
				return image.name;
			}
			set {
				if(image!=null && image.name==value) return;
				image = atlas.GetImageProperties(value);
				UV[0] = image.UV[0];
				UV[1] = image.UV[1];
				UV[2] = image.UV[2];
				UV[3] = image.UV[3];							
				_visualTransformChanged = true;				
			}
		}
		
		public override float width {
			get {
				return image.w;
			}
		}
		public override float height {
			get {
				return image.h;
			}
		}
		
		public override void UpdateVisualTransform ()
		{
			if(_transformChanged) UpdateTransform();
			
			//// внимание на пару разных ломанных систем координат (начала координат в различных углах), из - за чего приходится делать возни больше чем необходимо
			_p1 = globalMatrix.MultiplyPoint3x4(new Vector3(0, 0, 0));
			// Together with _p1, these are the corners of the full frame box, without offsets and
			// without y negation.
			_p2 = globalMatrix.MultiplyPoint3x4(new Vector3(image.w, 0, 0));
			_p3 = globalMatrix.MultiplyPoint3x4(new Vector3(image.w, image.h, 0));
			_p4 = globalMatrix.MultiplyPoint3x4(new Vector3(0, image.h, 0));
					
			
			// The drawn quad is the frame box inset by its offsets. For example, w 32 with lOffset
			// 2 and rOffset 3 puts the x edges at 2 and 29, before the transform and the y
			// negation.
			Vector3 v = globalMatrix.MultiplyPoint3x4(new Vector3(image.lOffset, image.uOffset, 0));			
			vertices[0].Set(v.x, -v.y, 0);
			
			v = globalMatrix.MultiplyPoint3x4(new Vector3(image.w - image.rOffset, image.uOffset, 0));			
			vertices[1].Set(v.x, -v.y, 0);	
						
			v = globalMatrix.MultiplyPoint3x4(new Vector3(image.w - image.rOffset, image.h - image.dOffset, 0));			
			vertices[2].Set(v.x, -v.y, 0);	

			v = globalMatrix.MultiplyPoint3x4(new Vector3(image.lOffset, image.h - image.dOffset, 0));			
			vertices[3].Set(v.x, -v.y, 0);	
						
			base.UpdateVisualTransform();
		}
	}
}
