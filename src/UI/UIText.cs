/*
 * Lays out a string as one quad per glyph, using font data from an atlas. Changes to text, font,
 * size, alignment or wrapping only raise flags. SplitLines runs lazily from linesCount,
 * textHeight, textWidth and UpdateVisualTransform. It has ReadText cut the text into paragraphs of
 * words and spaces, then packs the words into lines and measures each line with advances plus
 * kerning. UpdateVisualTransform sizes the UV and vertex buffers at four entries per glyph and
 * positions each line inside the width by height box according to the alignment.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace UI
{	
	public class UIText : UIDrawAbleObject 
	{
		/// <summary>
		/// One laid-out line: its glyphs in order, spaces included, and its measured width in
		/// pixels.
		/// </summary>
		class LineInfo
		{
			public int lineWidth;			
			public List<UIFontChar> images = new List<UIFontChar>();
		}

		public UIText (UIAtlas atlas) : base(atlas)
		{
			_fontData = atlas.GetFontData(defaultFontName, defaultFontSize);			 
			_alignment = defaultAlignment;
			_multiLine = defaultMultiLine;
			_wordWrap = defaultWordWrap;
		}
		
		public static int defaultFontSize = 16;
		public static string defaultFontName = "Times New Roman";
		public static bool defaultMultiLine = true;
		public static bool defaultWordWrap = true;
		public static TextAnchor defaultAlignment;
		
		private bool _wordWrap;
		private bool _multiLine;	
		
		private TextAnchor _alignment;
		private UIFontData _fontData;
		
		private float _width = 200;
		private float _height = 100;
		/// <summary>
		/// Starts true so the first query lays out the text.
		/// </summary>
		private bool _textChanged = true;
		private string _text = string.Empty;
		private List<LineInfo> _lines = new List<LineInfo>();
		
		/// <summary>
		/// Raised after an actual change of text, with the new string.
		/// </summary>
		public event Action<string> OnTextChanged;
		public int linesCount {
			get {
				if(_textChanged) SplitLines();
				return _lines.Count;
			}
		}
		public virtual bool wordWrap {
			get { return _wordWrap; }
			set {
				if (_wordWrap == value)
					return;
				_wordWrap = value;
				_visualTransformChanged = true;
				_textChanged = true;
			}
		}

		public virtual bool multiLine {
			get { return _multiLine; }
			set {
				if (_multiLine == value)
					return;
				_multiLine = value;
				_visualTransformChanged = true;
				_textChanged = true;
			}
		}

		public virtual TextAnchor alignment {
			get { return _alignment; }
			set {
				if (_alignment == value)
					return;
				_alignment = value;
				_visualTransformChanged = true;
				_textChanged = true;
			}
		}

		public override float width {
			get { return _width; }
		}

		public void SetWidth (float width)
		{
			if (_width == width)
				return;
			_visualTransformChanged = true;
			_textChanged = true;
			_width = width;
		}

		public override float height {
			get { return _height; }
		}

		public void SetHeight (float height)
		{
			if (_height == height)
				return;
			_visualTransformChanged = true;
			_textChanged = true;
			_height = height;
		}

		public string text {
			get { return _text; }
			set {
				if (_text == value)
					return;
				_text = value;
				_visualTransformChanged = true;
				_textChanged = true;
				if(OnTextChanged!=null) OnTextChanged(_text);
			}
		}

		public int textHeight {
			get {
				if(_textChanged) SplitLines();
				// Line count times font size. For example, three lines at size 16 give 48.
				return _lines.Count * _fontData.size;
			}
		}

		/// <summary>
		/// Width of the widest line, which may differ from the box width.
		/// </summary>
		public int textWidth {
			get {
				if(_textChanged) SplitLines();
				int w = 0;				
				for(int i =0, iLen = _lines.Count; i<iLen ; i++)
				{
					LineInfo line = _lines[i];					
					if(line.lineWidth > w) 
					{
						w = line.lineWidth ;  
					}										
				}
				return w;
			}
		}
		
		public virtual int fontSize {
			get {
				return _fontData.size;				
			}			
		}

		public virtual UIFontData font {
			get {
				return _fontData;				
			}
			set {
				if(_fontData==value) return;
				_fontData = value;
				_visualTransformChanged = true;
				_textChanged = true;	
			}
		}

		public virtual void SetFont (string fontName, int fontSize)
		{
			// Asks the atlas for new font data only when the name or size differs.
			if (_fontData.size != fontSize || _fontData.name != fontName) {
				font = atlas.GetFontData (fontName, fontSize);
			}
		}

		public virtual string fontName {
			get {
				return _fontData.name;
			}			
		}
		
		private void SplitLines ()
		{
			// Rebuilds _lines from scratch, and each paragraph yields at least one line, even an
			// empty one. In single-line mode all words go on one line. Otherwise words are packed
			// greedily, and a line closes when the pending spaces or the next word reach _width.
			_lines.Clear ();
			
			UIFontChar spaceImage = _fontData.GetChar (' ');
			// Added between consecutive spaces in a run, so n spaces cost n advances plus n-1 of
			// this value.
			int kerningFix = _fontData.GetKerningPair (' ', ' ');
			
			List<List<List<UIFontChar>>> paragraphs = ReadText ();
			
			for(int j = 0, jLen =paragraphs.Count; j < jLen; j++)
			{
				List<List<UIFontChar>> par = paragraphs[j];
				LineInfo currentLine = new LineInfo();
				int spaces = 0;
				int currentLineWidth = 0;
				
				for(int i = 0, iLen = par.Count; i < iLen; i++)
				{
					List<UIFontChar> word = par[i];
					
					// ReadText marks each space with a null entry. Spaces are only counted here
					// and resolved when the next word arrives, so spaces at the end of a paragraph
					// are dropped.
					if(word==null) // - сколько то пробелов в строке
					{
						spaces+=1;
						continue;
					}
				
					//не переносить слова и не рассматривать переход на новую строку
					if(!_multiLine) 
					{
						
						//если есть пробелы
						if(spaces>0)
						{
							// For example, 3 spaces with advance 4 and a kerning fix of 0 add 12.
							currentLineWidth += spaceImage.advance*spaces + (spaces-1) * kerningFix;
						
															
							while(spaces>0)
							{
								currentLine.images.Add(spaceImage);
								spaces-=1;
							}
						}
						
						
						for(int c1 = 0 ,cLen1 =  word.Count; c1 < cLen1; c1++)
						{
							UIFontChar im1 = word[c1];
							currentLine.images.Add(im1);
							currentLineWidth+=im1.advance;
							if(currentLine.images.Count>1)
							{
								currentLineWidth += _fontData.GetKerningPair(currentLine.images[currentLine.images.Count-2].id, im1.id);
							}
						}													
						
					}
					else // переносить строки!!
					{
						if(spaces>0)
						{
							// If the spaces alone would reach the width, the line closes, the
							// spaces are discarded and the word starts a new line. For example,
							// width 200, current width 190 and two spaces of advance 5 give 200,
							// which breaks.
							if(currentLineWidth + spaceImage.advance*spaces + (spaces-1) * kerningFix >= _width)
							{									
								currentLine.lineWidth = currentLineWidth;
								_lines.Add(currentLine);
								currentLine = new LineInfo();
								currentLineWidth = 0;
								spaces = 0;					
									
								if(_wordWrap) 
								{
									for( int c2 = 0, cLen2 = word.Count; c2<cLen2; c2++)
									{
										UIFontChar im2 = word[c2];
										currentLine.images.Add(im2);
										currentLineWidth+=im2.advance;
										if(currentLine.images.Count>1)
										{
											currentLineWidth += _fontData.GetKerningPair(currentLine.images[currentLine.images.Count-2].id, im2.id);
										}
									}
									continue;										
								}										
								
							}
						}
						else if(_wordWrap && currentLine.images.Count==0) // если нет пробелов и ссылка пустая, не рассматриваем пустую строку
						{
							// Handles the first word on a line. It is placed whole even if it is
							// wider than _width, because words are never split.
							for( int c3 = 0, cLen3 = word.Count; c3<cLen3; c3++)
							{
								UIFontChar im3 = word[c3];
								currentLine.images.Add(im3);
								currentLineWidth+=im3.advance;
								if(currentLine.images.Count>1)
								{
									currentLineWidth += _fontData.GetKerningPair(currentLine.images[currentLine.images.Count-2].id, im3.id);
								}
							}
							continue; 
						}
							
						
						// Also reached with no spaces when a word follows a hyphen, since ReadText
						// ends a word at each hyphen. The next part may then wrap onto a new line.
						if(_wordWrap)
						{
							// Records the width before this word, so a line closed below excludes
							// the pending spaces and the word.
							currentLine.lineWidth = currentLineWidth;																						
							
							// добавление пробелов							
							if(spaces>0)
							{
								currentLineWidth += spaces * spaceImage.advance + (spaces-1) * kerningFix;								
							}
							
							UIFontChar prevImage ;
							if(currentLine.images.Count==0) prevImage = null;
							else prevImage = currentLine.images[currentLine.images.Count-1];
							
							int wordLen = word.Count;
							
							for(int c4 = 0; c4<wordLen; c4++)
							{
								UIFontChar im4 = word[c4];
								currentLineWidth+=im4.advance;
								if(prevImage!=null)
								{
									currentLineWidth+= _fontData.GetKerningPair(prevImage.id, im4.id);										
								}
								prevImage = im4;														
							}	
							
							// On overflow the current line closes, and the word starts the next
							// line without the spaces that preceded it.
							if(currentLineWidth>=_width)
							{
								_lines.Add(currentLine);
								currentLine = new LineInfo();
								currentLineWidth = 0;	
								spaces = 0;							
								
								for(int c5 = 0; c5 < wordLen; c5++)
								{
									UIFontChar im5 = word[c5];
									currentLine.images.Add(im5);
									currentLineWidth+=im5.advance;
									if(currentLine.images.Count>1)
									{
										currentLineWidth += _fontData.GetKerningPair(currentLine.images[currentLine.images.Count-2].id, im5.id);
									}
								}
							}
							else
							{
								// The word fits. The width already counts the spaces and the word,
								// so only the glyphs are appended here.
								while(spaces>0)
								{
									currentLine.images.Add(spaceImage);
									spaces-=1;
								}	
								spaces = 0;
								
								for(int z = 0; z < wordLen; z++)
								{
									currentLine.images.Add(word[z]);									
								}
								
							}
							
						}
						else
						{
							Debug.LogError("not implemented");
						}
						
						
						
					}
					
				}
				
				// Closes the paragraph's last line, so every newline yields a line even when the
				// paragraph is empty.
				currentLine.lineWidth = currentLineWidth;																						
				_lines.Add(currentLine);
			}			 

			_textChanged = false;
		}
		
		private List<List<List<UIFontChar>>> ReadText ()
		{
			// Returns paragraphs split at newlines, each holding a glyph list per word or null for
			// each space. A hyphen ends its word, so "well-known" becomes "well-" and "known". In
			// single-line mode newlines are skipped, joining the parts with no space.
			int i = 0;
			
			List<List<List<UIFontChar>>> result = new List<List<List<UIFontChar>>> ();
			List<List<UIFontChar>> paragraph = new List<List<UIFontChar>> ();
			List<UIFontChar> word = null;
			for (; i < _text.Length; i++) {
				char current = _text [i];
				switch (current) {
				case ' ':
					if (word != null) {
						paragraph.Add (word);	
					}						
					paragraph.Add (null);
					word = null;
					break;
				case '-':
					if (word == null) {
						word = new List<UIFontChar> ();	
					}
					word.Add (_fontData.GetChar (current));
					paragraph.Add (word);
					word = null;
					break;
				case '\n':
					if (!_multiLine) {
						continue;
					}
					if (word != null) {
						paragraph.Add (word);	
						word = null;
					}
					result.Add (paragraph);
					paragraph = new List<List<UIFontChar>> ();
					break;
				default:
					if (word == null) {
						word = new List<UIFontChar> ();	
					}
					word.Add (_fontData.GetChar (current));
					break;
				}
			}
			
			if (word != null) {
				paragraph.Add (word);	
			}
			
			// The final paragraph is always added, so empty text still gives one empty paragraph.
			result.Add (paragraph);	
			return result;
		}

		public override void UpdateVisualTransform ()
		{
			if(_transformChanged) UpdateTransform();
			if(_textChanged) SplitLines();
			
			#region calc _imageCount and check dimensions of quad buffers
			_imageCount = 0;			
			for(int i = 0, iLen = _lines.Count; i<iLen ; i++)
			{
				LineInfo line = _lines[i];					
				_imageCount += line.images.Count;									
			}
						
			// Buffers are reallocated only when the glyph count changes. Text with the same glyph
			// count reuses them.
			if( UV == null || UV.Length != _imageCount*4) 
			{
				UV = new Vector2[_imageCount*4];
				vertices = new Vector3[_imageCount*4];
			}
			#endregion
			
			int imageIndex = 0;
			
			float xPos = 0;
			float yPos = 0;
			
			// Sets the vertical start. Upper alignments keep 0, middle centers the block and lower
			// pushes it to the bottom. For example, height 100 with three lines of size 16 gives
			// round(52/2) = 26 for middle and 52 for lower.
			switch(_alignment)
			{
			case TextAnchor.MiddleLeft:
			case TextAnchor.MiddleRight:
			case TextAnchor.MiddleCenter:
				yPos = Mathf.Round((_height - _lines.Count*_fontData.size)/2f);
				break;
			case TextAnchor.LowerLeft:
			case TextAnchor.LowerRight:
			case TextAnchor.LowerCenter:
				yPos = Mathf.Round((_height - _lines.Count*_fontData.size));
				break;
			}
			
			for(int i = 0, iLen = _lines.Count; i<iLen ; i++)
			{
				
				// Sets each line's horizontal start from its measured width. For example, width
				// 200 and line width 120 give 80 for right and 40 for center.
				switch(_alignment)
				{
				case TextAnchor.LowerLeft:
				case TextAnchor.UpperLeft:
				case TextAnchor.MiddleLeft:
					xPos = 0;							
					break;
				case TextAnchor.LowerRight:
				case TextAnchor.UpperRight:
				case TextAnchor.MiddleRight:
					xPos = Mathf.Round(_width -  _lines[i].lineWidth);							
					break;
				case TextAnchor.LowerCenter:
				case TextAnchor.UpperCenter:
				case TextAnchor.MiddleCenter:
					xPos = Mathf.Round((_width -  _lines[i].lineWidth)/2f);							
					break;
				}
				
				Vector3 v ;
				
				for(int j=0; j < _lines[i].images.Count; j++)
				{
					UIFontChar img = _lines[i].images[j];
					
					UIFrame frame = img.frame;
					Vector2[] frameUV = frame.UV;
					int frameUVLen = frameUV.Length;
					// Copies the frame's UVs into this glyph's slot. Four vertices are written for
					// the glyph below.
					for(int k=0; k <  frameUVLen; k++)
					{
						UV[imageIndex+k] = frameUV[k];						
					}
					
														
					// The glyph quad is the frame box at the pen position, inset by its offsets,
					// transformed, and then y-negated.
					v = globalMatrix.MultiplyPoint3x4(new Vector3(xPos+frame.lOffset, yPos+frame.uOffset, 0));
					v.y *= -1;						
					vertices[imageIndex] = v;
					v = globalMatrix.MultiplyPoint3x4(new Vector3(xPos+frame.w - frame.rOffset, yPos+frame.uOffset, 0));
					v.y *= -1;
					vertices[imageIndex+1] = v;
					v = globalMatrix.MultiplyPoint3x4(new Vector3(xPos+frame.w - frame.rOffset, yPos+frame.h - frame.dOffset, 0));
					v.y *= -1;							
					vertices[imageIndex+2] = v;
					v = globalMatrix.MultiplyPoint3x4(new Vector3(xPos+frame.lOffset, yPos+frame.h - frame.dOffset, 0));
					v.y *= -1;												
					vertices[imageIndex+3] = v;
					
					imageIndex+=4;
					// The pen advances by the glyph advance plus the kerning with the next glyph
					// on the same line.
					xPos += img.advance;	
													
					if(j+1 <  _lines[i].images.Count)
					{
						//kerning fix
						xPos += _fontData.GetKerningPair(img.id, _lines[i].images[j+1].id);
					}
										
				}
				// Each line steps down by the font size, which serves as the line height.
				yPos += _fontData.size;
			
			}
			
			//// внимание на пару разных ломанных систем координат (начала координат в различных углах), из - за чего приходится делать возни больше чем необходимо
			_p1 = globalMatrix.MultiplyPoint3x4(new Vector3(0, 0, 0));
			// Together with _p1, these are the corners of the whole width by height box, without y
			// negation, unlike the glyph vertices.
			_p2 = globalMatrix.MultiplyPoint3x4(new Vector3(_width, 0, 0));
			_p3 = globalMatrix.MultiplyPoint3x4(new Vector3(_width, _height, 0));
			_p4 = globalMatrix.MultiplyPoint3x4(new Vector3(0, _height, 0));
			
			base.UpdateVisualTransform();
		}
	}
	
}
