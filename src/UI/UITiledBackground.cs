/*
 * Draws a nine-slice panel from nine atlas frames named after a base name plus a position suffix.
 * Corners keep their frame size, edges stretch along one axis and the center fills the rest of the
 * width by height box. The baseImageName setter loads the frames and writes four UVs per slice at
 * index slice times four. UpdateVisualTransform computes the four corner quads and builds every
 * other slice from corner vertices. Resizing changes only the vertices, so the UVs stay valid.
 */
using UnityEngine;

namespace UI
{
	public class UITiledBackground : UIDrawAbleObject
	{
		private string _baseImageName;
		private float _width;
		private float _height;		
		
		/// <summary>
		/// Frames in row order: upper, middle, lower, each as left, center, right.
		/// </summary>
		UIAtlasFrame[] _images = new UIAtlasFrame[9];
		
		public UITiledBackground (UIAtlas atlas, string baseImageName, float width = 200, float height = 100) : base(atlas)
		{
			_imageCount = 9;
			_width = width;
			_height = height;
			// Holds nine slices of four entries each. It must be allocated before baseImageName is
			// set below, because that setter fills UV.
			UV = new Vector2[36];
			vertices = new Vector3[36];
			this.baseImageName = baseImageName;
		} 		
		
		public virtual string baseImageName {
			get {
				return _baseImageName;
			}
			set {
				if(_baseImageName==value) return;
				
				_baseImageName = value;
				_images[0] = atlas.GetImageProperties(value+"UpperLeft.png");
				_images[1] = atlas.GetImageProperties(value+"UpperCenter.png");
				_images[2] = atlas.GetImageProperties(value+"UpperRight.png");
				_images[3] = atlas.GetImageProperties(value+"MiddleLeft.png");
				_images[4] = atlas.GetImageProperties(value+"MiddleCenter.png");
				_images[5] = atlas.GetImageProperties(value+"MiddleRight.png");
				_images[6] = atlas.GetImageProperties(value+"LowerLeft.png");
				_images[7] = atlas.GetImageProperties(value+"LowerCenter.png");
				_images[8] = atlas.GetImageProperties(value+"LowerRight.png");
				
											
				int index;
				UIAtlasFrame image;
				for(int i = 0; i < 9; i++)
				{
					// Slice i owns entries i*4 to i*4+3. For example, the center slice 4 uses 16
					// to 19.
					index = i*4;
					image = _images[i];
					UV[index] = image.UV[0];
					UV[index+1] = image.UV[1];
					UV[index+2] = image.UV[2];
					UV[index+3] = image.UV[3];					
				}	
				_visualTransformChanged = true;
			}
		}
		
		public override float width {
			get {
				return _width;
			}
		}
		/// <summary>
		/// Changes geometry only. Corners keep their size while the edges and center stretch.
		/// </summary>
		public void SetWidth(float width)
		{
			if(_width==width) return;
			_visualTransformChanged = true;
			_width = width;
		}
		
		public override float height {
			get {
				return _height;
			}
		}
		
		public void SetHeight(float height)
		{
			if(_height==height) return;
			_visualTransformChanged = true;
			_height = height;
		}
		
		public override void UpdateVisualTransform ()
		{
			if(_transformChanged) UpdateTransform();
						
			// внимание на пару разных ломанных систем координат (начала координат в различных углах), из - за чего приходится делать возни больше чем необходимо
			_p1 = globalMatrix.MultiplyPoint3x4(new Vector3(0, 0, 0));
			_p2 = globalMatrix.MultiplyPoint3x4(new Vector3(_width, 0, 0));
			_p3 = globalMatrix.MultiplyPoint3x4(new Vector3(_width, _height, 0));
			_p4 = globalMatrix.MultiplyPoint3x4(new Vector3(0, _height, 0));
			
			// Corners are computed first, because the edge and center slices copy their vertices.
			UIAtlasFrame image = _images[0];
			vertices[0] = _p1;
			vertices[1] = globalMatrix.MultiplyPoint3x4(new Vector3(image.w, 0, 0));
			vertices[2] = globalMatrix.MultiplyPoint3x4(new Vector3(image.w, image.h, 0));
			vertices[3] = globalMatrix.MultiplyPoint3x4(new Vector3(0, image.h, 0));
			
			image = _images[2];
			// The upper-right corner sits against the right edge. For example, width 200 and a
			// frame 12 wide start it at x 188.
			vertices[8] = globalMatrix.MultiplyPoint3x4(new Vector3(_width - image.w, 0, 0));
			vertices[9] = globalMatrix.MultiplyPoint3x4(new Vector3(_width, 0, 0));
			vertices[10] = globalMatrix.MultiplyPoint3x4(new Vector3(_width, image.h, 0));
			vertices[11] = globalMatrix.MultiplyPoint3x4(new Vector3(_width - image.w, image.h, 0));
			
			image = _images[6];			
			vertices[24] = globalMatrix.MultiplyPoint3x4(new Vector3(0, _height - image.h, 0));
			vertices[25] = globalMatrix.MultiplyPoint3x4(new Vector3(image.w, _height - image.h, 0));
			vertices[26] = globalMatrix.MultiplyPoint3x4(new Vector3(image.w, _height, 0));
			vertices[27] = globalMatrix.MultiplyPoint3x4(new Vector3(0, _height, 0));
			
			image = _images[8];
			vertices[32] = globalMatrix.MultiplyPoint3x4(new Vector3(_width - image.w, _height - image.h, 0));
			vertices[33] = globalMatrix.MultiplyPoint3x4(new Vector3(_width, _height - image.h, 0));
			vertices[34] = globalMatrix.MultiplyPoint3x4(new Vector3(_width, _height, 0));
			vertices[35] = globalMatrix.MultiplyPoint3x4(new Vector3(_width - image.w, _height, 0));
						
			// The upper edge runs from the upper-left corner's right side to the upper-right
			// corner's left side, and each end uses that corner's own height.
			vertices[4] = vertices[1];
			vertices[5] = vertices[8];
			vertices[6] = vertices[11];
			vertices[7] = vertices[2];
			
			// The left edge runs from the bottom of the upper-left corner to the top of the
			// lower-left corner.
			vertices[12] = vertices[3];
			vertices[13] = vertices[2];
			vertices[14] = vertices[25];
			vertices[15] = vertices[24];
			
			// The right edge runs from the bottom of the upper-right corner to the top of the
			// lower-right corner.
			vertices[20] = vertices[11];
			vertices[21] = vertices[10];
			vertices[22] = vertices[33];
			vertices[23] = vertices[32];
			
			// The lower edge runs between the inner sides of the two lower corners, down to the
			// box bottom.
			vertices[28] = vertices[25];
			vertices[29] = vertices[32];
			vertices[30] = vertices[35];
			vertices[31] = vertices[26];
			
			// The center uses the inner corner of each corner quad. For example, 200 by 100 with
			// 10 by 10 corners spans x 10 to 190 and y 10 to 90.
			vertices[16] = vertices[2];
			vertices[17] = vertices[11];
			vertices[18] = vertices[32];
			vertices[19] = vertices[25];			
			
			// The y negation is applied once, after all copies, so shared vertices are not flipped
			// twice.
			for(int i =0 ; i < 36; i++)
			{
				vertices[i].y *= -1;
			}
			base.UpdateVisualTransform();
		}
	}		
}
