/*
 * A UI Text that finds link markers in its rich text, works out where each linked run of
 * characters is drawn, highlights the link under the mouse and sends clicked link keys to the help
 * browser. Parse, run from the text setter, fills a fixed pool of link records with key, text and
 * character indexes. OnPopulateMesh then turns those indexes into local rectangles using the text
 * generator. Hovering in Update and clicking both hit-test against those rectangles through
 * CursorUnderLink. Highlighting edits base.text directly, inserting color tags and shifting the
 * stored indexes, so it never triggers a reparse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI {
	public class InteractiveText : Text, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {

        // Hyperlink info class
        [Serializable]
        private class HyperlinkInfo {
            public int beginIndex;
            public int endIndex;
            public Vector2 beginPos;
            public Vector2 endPos;
            public string link;
            public string text;
        }

        /// <summary>
        /// Scratch buffer shared by every instance because it is static. Each use clears it first,
        /// and Parse keeps the link text in it between loop iterations.
        /// </summary>
        static StringBuilder sb = new StringBuilder ();
        const string colorHighlightPrefix = "<color=#b27300>";				// Color prefix
        const string colorHighlightEndPrefix = "</color>";					// Color postfix

        [SerializeField]
        public string serializedText;

        /// <summary>
        /// Declared without override, so this setter and its reparse run only when text is assigned
        /// through an InteractiveText-typed reference; assigning through a Text reference skips
        /// Parse.
        /// </summary>
        public string text {
            get { return base.text; }
            set { 
                base.text = value;
                // Any current highlight would point into the old text, so it is dropped before
                // reparsing.
                highlightIndex = -1;
                Parse ();
            }
        }

        public void ResetElement () {
            // Clearing through base skips Parse, and resetting both flags keeps Update and hover
            // handling idle until the element is parsed or rebuilt again.
            base.text = string.Empty;
            ResetLinks ();
            highlightIndex = -1;
            checkForHighlight = false;
            parsed = false;
            inited = false;
        }
		
		RectTransform textTransform;						// RectTransform of this element 
		Canvas canvas;										// Canvas on which this element located

		HyperlinkInfo[] linksPool;							// Pool with all links in this element
		/// <summary>
		/// Used only when the pool is first created, so changing it later does not resize the pool.
		/// </summary>
		int maxLinksCount = 8;								// Max count of links in element
		int linkIndex = -1;									// Index of current link during parsing
		int highlightIndex = -1;							// Index of current highlited link

		bool inited, parsed;				
		bool checkForHighlight;

		protected override void Start () {
			canvas = GetComponentInParent<Canvas>();
			textTransform = gameObject.GetComponent<RectTransform>();
		}

		/// <summary>
		/// Tries to create a new link and add it to links pool
		/// </summary>
		bool AppendLink () {
			// Slots run from 0 to maxLinksCount-1; with the default of 8, a ninth link is refused.
			if (linkIndex + 1 >= maxLinksCount) {
				return false;
			}
			++linkIndex;
			return true;
		}

		// Reset all links in this element
		private void ResetLinks () {
			if (linksPool == null) {
				// Allocated once and then reused; later resets only rewind linkIndex.
				linksPool = new HyperlinkInfo[maxLinksCount];
				for (int i = 0; i < maxLinksCount; ++i) {
					linksPool[i] = new HyperlinkInfo();
				}
			}
			linkIndex = -1;
		}

		/// <summary>
		/// Fills link position after render recalculations
		/// Text cursor characters positions will be valid on this step for further caclulations
		/// </summary>
		void FillLinksPosition () {// Rare exception - rebuilding right after some canvas desctructions
			try {
				if (linkIndex == -1) {
					return;
				}

				TextGenerator generator = cachedTextGenerator == null ? cachedTextGeneratorForLayout : cachedTextGenerator;
                int count = generator.characterCount;

                for (int i = 0; i <= linkIndex; ++i) {
					HyperlinkInfo li = linksPool[i];
                    // Links whose indexes lie past the generated characters are skipped and keep
                    // their old rectangles.
                    if (li.beginIndex < count && li.endIndex < count) {
						UICharInfo beginChar = generator.characters[li.beginIndex];
						UICharInfo endChar = generator.characters[li.endIndex];
						li.beginPos = beginChar.cursorPos;
						// Adding the last character's width and subtracting the first line's
						// height makes begin the top-left and end the bottom-right corner, in
						// local space.
						li.endPos = endChar.cursorPos + new Vector2(endChar.charWidth, -generator.lines[0].height);
					}
				}
			} catch {}
		}

		void OnDrawGizmos () {
			// Editor aid: outlines each link's stored rectangle in blue, in world space.
			for (int i = 0; i <= linkIndex; i++) {
				var info = linksPool[i];
				var begin = textTransform.TransformPoint(info.beginPos);
				var end = textTransform.TransformPoint(info.endPos);

				Gizmos.color = Color.blue;
				Gizmos.DrawLine(begin, new Vector2(end.x, begin.y));
				Gizmos.DrawLine(new Vector2(end.x,  begin.y), end);
				Gizmos.DrawLine(end, new Vector2(begin.x, end.y));
				Gizmos.DrawLine(new Vector2(begin.x, end.y), begin);
			}
		}

		protected override void OnPopulateMesh (VertexHelper toFill) {
			base.OnPopulateMesh (toFill);
			// Character positions are valid only after the base mesh build, so link rectangles are
			// filled here and inited marks them ready.
			FillLinksPosition ();
			inited = true;
		}

		void Update () {
			try {
				// Returns only while neither a parse nor a mesh build has finished.
				if (!parsed && !inited) {
					return;
				}

				if (checkForHighlight) {
					int under = CursorUnderLink (Input.mousePosition);
					// The highlight changes only when the link under the cursor differs from the
					// highlighted one. The old highlight is removed first because both operations
					// rewrite base.text.
					if (under != highlightIndex) {
						if (under != -1) {
							DisableHighlight ();
							HighlightLink (under);
						} else {
							DisableHighlight ();
						}
					}
				}
			} catch {}
		}

		/// <summary>
		/// Example: for "&lt;x[help]&gt;Guide&lt;/x&gt;", the opening tag stores key "help" and
		/// raises the balance to 1. Then 'G' at 9 through 'e' at 13 are collected. The closing tag
		/// drops the balance to 0, giving beginIndex 9, endIndex 9+5-1=13 and text "Guide".
		/// </summary>
		public void Parse () {
			ResetLinks ();

			bool tagMode = false;
			bool afterTagSymbol = false;
			bool keyFinded = false;
			int tagBalance = 0;

            int beginKeyIndex = -1;
            
            try {
                for (int i = 0; i < text.Length; ++i) {

                    char current = text [i];

					if (current == '<') {
						// Here comes tag
						tagMode = true;
						afterTagSymbol = true;
						for (int j = i + 1; j < text.Length; ++j) {
							char tagCurrentChar = text [j];
							// Only the first character after '<' decides the tag type; '/' marks a
							// closing tag.
							if (afterTagSymbol) { // Check for a closing tag
								if (tagMode) {
									if (tagCurrentChar == '/') {
										tagMode = false;
									}
									afterTagSymbol = false;
								}
							}

							// Find needed link in tag
							if (tagMode) {
                                // A '[' inside an opening tag starts a link key that runs to the
                                // next ']'. If the pool is full, AppendLink refuses and the text
                                // that follows is not recorded.
                                if(tagCurrentChar == '[') {
									sb.Remove (0, sb.Length);
                                    for (int p = j + 1; p < text.Length; ++p) {
										char hrefCurrentChar = text [p];
                                        if (hrefCurrentChar == ']') {
											j = p;
											keyFinded = AppendLink ();
											if (keyFinded) {
												HyperlinkInfo hi = linksPool [linkIndex];
												hi.link = sb.ToString ();
											}
											sb.Length = 0;
											break;
                                        }
                                        sb.Append(hrefCurrentChar);
                                    }
                                }
                            }
                            // Closing of tag
                            if (tagCurrentChar == '>') {
                                // Opening tags raise the balance and closing tags lower it; a link
                                // is completed only when the balance returns to 0.
                                if (tagMode) {
                                    ++tagBalance;
                                } else {
                                    --tagBalance;
                                }
                                tagMode = false;
                                if (keyFinded && tagBalance == 0) {
                                    HyperlinkInfo hi = linksPool [linkIndex];
                                    hi.beginIndex = beginKeyIndex;
                                    hi.endIndex = beginKeyIndex + sb.Length - 1;
                                    hi.text = sb.ToString ();
                                    keyFinded = false;
                                    sb.Length = 0;
                                    beginKeyIndex = -1;
                                }
                                // The outer scan resumes after this tag's '>'.
                                i = j;
                                break;
                            }
                        }
					} else if (keyFinded) {
						if (beginKeyIndex == -1) {
                            beginKeyIndex = i;
                        }
                        sb.Append(current);
                    }
                    
                }
                parsed = true;
            } catch {}
        }


        /// <summary>
		/// Gets the index of the link under mouse position. If mouse is not on link - request returns -1
		/// </summary>
		/// <returns>The link index.</returns>
		/// <param name="position">Position.</param>
		int CursorUnderLink (Vector2 position) {
			for (int i = 0; i <= linkIndex; ++i) {
				HyperlinkInfo info = linksPool [i];

				Vector2 begin;
				Vector2 end;

				Vector3 beginTransformed = textTransform.TransformPoint (info.beginPos);
				Vector3 endTransformed = textTransform.TransformPoint (info.endPos);

				// In overlay canvases, and in camera canvases without a camera, world coordinates
				// are already screen pixels; otherwise they are projected through the canvas
				// camera.
				if (canvas.renderMode == RenderMode.ScreenSpaceOverlay ||
					canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null) {

					begin = beginTransformed;
					end = endTransformed;
				} else {
					begin = canvas.worldCamera.WorldToScreenPoint (beginTransformed);
					end = canvas.worldCamera.WorldToScreenPoint (endTransformed);
				}

				// Screen y grows upward and end lies below begin, so y must be below begin.y and
				// above end.y.
				if (position.x > begin.x && position.x < end.x && position.y < begin.y && position.y > end.y) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Highlights selected link
		/// </summary>
		/// <param name="index">Link index.</param>
		void HighlightLink (int index) {
			// Writing to base.text avoids the text setter, which would reparse and reset the
			// links.
			if (index != -1 && highlightIndex != index) {
				highlightIndex = index;
				HyperlinkInfo info = linksPool [index];
				sb.Length = 0;
				sb.Append (base.text);
				sb.Insert (info.beginIndex, colorHighlightPrefix);
				// With the 15-character prefix and the link at 9..13: the prefix goes in at 9, and
				// the suffix goes in at 13+15+1=29, right after the shifted 'e' at 28. The stored
				// indexes then become 24 and 28.
				sb.Insert (info.endIndex + colorHighlightPrefix.Length + 1, colorHighlightEndPrefix);
				base.text = sb.ToString ();

				info.beginIndex += colorHighlightPrefix.Length;
				info.endIndex += colorHighlightPrefix.Length;
			}
		}

		/// <summary>
		/// Disables highlight of selected link
		/// </summary>
		void DisableHighlight () {
			if (highlightIndex != -1) {
				HyperlinkInfo info = linksPool [highlightIndex];
				sb.Length = 0;
				sb.Append (base.text);
				try {
					// Reverses HighlightLink: with indexes 24 and 28, 15 characters are removed at
					// 24-15=9, then the suffix at 28-15+1=14, just after 'e' at 13. The indexes
					// then return to 9 and 13.
					sb.Remove (info.beginIndex - colorHighlightPrefix.Length, colorHighlightPrefix.Length);
					sb.Remove (info.endIndex - colorHighlightPrefix.Length + 1, colorHighlightEndPrefix.Length);
				} catch {}
				base.text = sb.ToString ();

				info.beginIndex -= colorHighlightPrefix.Length;
				info.endIndex -= colorHighlightPrefix.Length;

				highlightIndex = -1;
			}
		}

		public virtual void OnPointerClick (PointerEventData eventData) {
			var under = CursorUnderLink(eventData.position);
			if (under != -1) {
				var link = linksPool [under];
				// Only a left click on a link acts, and only when a BattleUIController exists; the
				// key goes to HelpManager.HandleLink, which prepends its root.
				if (eventData.button == PointerEventData.InputButton.Left 
					&& BattleUIController.instance != null) {
					BattleUIController.instance.helpManager.HandleLink (link.link);
				}
			}
		}

		public virtual void OnPointerUp (PointerEventData eventData) {}
		public virtual void OnPointerDown (PointerEventData eventData) {}

		public virtual void OnPointerEnter (PointerEventData eventData) {
			// Hover tracking starts only once the text is both parsed and laid out.
			if (parsed && inited) {
				checkForHighlight = true;
			}
		}

		public virtual void OnPointerExit (PointerEventData eventData) {
			checkForHighlight = false;
			// Leaving the element removes any highlight, so the text returns to its parsed form.
			DisableHighlight ();
		}
	}
}
