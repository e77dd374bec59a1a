/*
 * Turns a container into a four-state button that shows one of its normal, over, down or locked
 * visuals as a child at a time. Mouse handlers registered in the constructor drive the private
 * state setter, which removes the outgoing visual and inserts the incoming one at the same child
 * index. While locked, the handlers leave the state alone. Hit testing reports the button itself
 * whenever any child is hit.
 */
using UnityEngine;

namespace UI
{		
	public class UIButton : UIContainer
	{
		private UIObject _normalObject;
		private UIObject _overObject;
		private UIObject _downObject;
		private UIObject _lockedObject;

		/// <summary>
		/// Starts at the enum's default value. The constructor adds only the normal visual as a
		/// child.
		/// </summary>
		private EButtonState _state;
		
		public UIButton (UIObject normal, UIObject over, UIObject down, UIObject locked)
		{
			_normalObject = normal;			
			_overObject = over;
			_downObject = down;
			_lockedObject = locked;			
			AddChild(normal);
			
			// Four numeric event codes are bound to the four handlers, and the state changes
			// depend on these pairings.
			AddEventListener (104, OnMouseOver);
			AddEventListener (105, OnMouseOut);
			AddEventListener (100, OnMouseDown);
			AddEventListener (101, OnMouseUp);
			
		}
		
		public UIObject normalObject {
			get {
				return _normalObject;
			}
			set {
				// The new visual replaces the one on screen only while this state is showing, and
				// it keeps that child index. Otherwise it is only stored for later.
				if(_normalObject==value) return;
				if(_state==EButtonState.Normal)
				{
					AddChildAt(value, IndexOf(_normalObject));
					RemoveChild(_normalObject);
				}
				_normalObject = value;				
			}
		}
		
		public UIObject overObject {
			get {
				return _overObject;
			}
			set {
				if(_overObject==value) return;
				if(_state==EButtonState.Over)
				{
					AddChildAt(value, IndexOf(_overObject));
					RemoveChild(_overObject);
				}
				_overObject = value;
				
			}
		}
		
		public UIObject downObject {
			get {
				return _downObject;
			}
			set {
				if(_downObject==value) return;
				if(_state==EButtonState.Down)
				{
					AddChildAt(value, IndexOf(_downObject));
					RemoveChild(_downObject);
				}
				_downObject = value;				
			}
		}
		
		public UIObject lockedObject {
			get {
				return _lockedObject;
			}
			set {
				if(_lockedObject==value) return;
				if(_state==EButtonState.Locked)
				{
					AddChildAt(value, IndexOf(_lockedObject));
					RemoveChild(_lockedObject);
				}
				_lockedObject = value;				
			}
		}
				
		internal bool _locked = false; 
		public virtual bool locked {
			get {
				return _locked;
			}
			set {
				// State switches before _locked is stored. Unlocking always returns to Normal,
				// even if the pointer is over the button.
				if(_locked==value) return;
				if(value)
				{
					state = EButtonState.Locked;
				}
				else
				{
					state = EButtonState.Normal;
				}
				_locked = value;
			}
		}

		/// <summary>
		/// Collapses any hit on a child into the button itself, so callers get the button rather
		/// than the visual it currently shows.
		/// </summary>
		public override UIObject HitTestPoint (Vector2 point)
		{
			UIObject tmp = base.HitTestPoint (point);
			if(tmp!=null)
			{
				return this;
			}
			return null;
		}
		
		public EButtonState state {
			get {
				return _state;
			}
			private set {
				if(_state==value) return;
				// Remembers the outgoing visual's index so the incoming one keeps its stacking
				// position. For example, normal at index 2 is replaced by over at index 2.
				int pos = 0;
				switch(_state)
				{
				case EButtonState.Normal:
					pos = IndexOf(_normalObject);
					RemoveChild(_normalObject);
					break;
				case EButtonState.Over:
					pos = IndexOf(_overObject);
					RemoveChild(_overObject);
					break;
				case EButtonState.Down:
					pos = IndexOf(_downObject);
					RemoveChild(_downObject);
					break;
				case EButtonState.Locked:
					pos = IndexOf(_lockedObject);
					RemoveChild(_lockedObject);
					break;
				}
				_state = value;
				switch(_state)
				{
				case EButtonState.Normal:
					AddChildAt(_normalObject, pos);
					break;
				case EButtonState.Over:
					AddChildAt(_overObject, pos);
					break;
				case EButtonState.Down:
					AddChildAt(_downObject, pos);
					break;
				case EButtonState.Locked:
					AddChildAt(_lockedObject, pos);
					break;
				}
			}
		}
		
		void OnMouseDown (EventBase e)
		{
			if(_locked) return;
			state = EButtonState.Down;
		}

		void OnMouseUp (EventBase e)
		{
			if(_locked) return;
			// Release returns to Over rather than Normal. Normal comes only from the out handler
			// or from unlocking.
			state = EButtonState.Over;
		}
		
		void OnMouseOver (EventBase e)
		{
			if(_locked) return;
			state = EButtonState.Over;
		}
		
		void OnMouseOut (EventBase e)
		{
			if(_locked) return;
			state = EButtonState.Normal;
		}
	}
}
