/*
 * Base class for UI windows managed by a WindowsController. Open and Close guard against repeats
 * by whether a controller is stored, and can save and restore the window's anchored position in
 * PlayerPrefs. Virtual hooks let subclasses react to open and close phases. Only the finish hooks
 * raise OnOpen and OnClose.
 */
using System;
using UnityEngine;

namespace UI
{
	[RequireComponent( typeof( RectTransform ) )]
	public abstract class Window : MonoBehaviour
	{
		public enum Priority
		{
			Lower,
			Low,
			Normal,
			Hight,
			Highest
		}

		/// <summary>
		/// Raised from OnOpenFinish and OnCloseFinish, so overrides must call base to keep them.
		/// </summary>
		public Action<Window> OnOpen;
		public Action<Window> OnClose;

		public bool rememberPosition;

		public Priority priority = Priority.Normal;

		protected WindowsController windowsController;

		public virtual void OnOpenStart() { }

		public virtual void OnOpenFinish()
		{
			if( OnOpen != null )
				OnOpen( this );
		}

		public virtual void OnOpenAbort() { }

		public virtual void OnCloseStart() { }

		public virtual void OnCloseFinish()
		{
			if( OnClose != null )
				OnClose( this );
		}

		public virtual void OnCloseAbort() { }

		public virtual void OnAdded() { }

		public virtual void OnRemoved() { }

		public virtual void OnOutsideAction() { }

		public virtual void Open( WindowsController windowsController )
		{
			// Already open: a stored controller means a second call is ignored.
			if( this.windowsController != null )
				return;

			if( rememberPosition )
			{
				RectTransform rectTransform = GetComponent<RectTransform>();
				Vector2 newPosition = rectTransform.anchoredPosition;
				// The position is keyed by the object's name, so windows with the same name share
				// one saved position.
				newPosition.x = PlayerPrefs.GetFloat( "WindowXPosition_" + name, newPosition.x );
				newPosition.y = PlayerPrefs.GetFloat( "WindowYPosition_" + name, newPosition.y );
				rectTransform.anchoredPosition = newPosition;
			}

			// Stored before OpenWindow, so a repeated Open made during that call is ignored.
			this.windowsController = windowsController;
			windowsController.OpenWindow( this );
		}

		public virtual void Close()
		{
			if( this.windowsController == null )
				return;

			// The controller is cleared only after CloseWindow, so a repeated Close made during
			// that call is ignored.
			windowsController.CloseWindow( this );
			windowsController = null;

			if( rememberPosition )
			{
				Vector2 currentPosition = GetComponent<RectTransform>().anchoredPosition;
				PlayerPrefs.SetFloat( "WindowXPosition_" + name, currentPosition.x );
				PlayerPrefs.SetFloat( "WindowYPosition_" + name, currentPosition.y );
			}
		}

		/// <summary>
		/// Removes the whole GameObject, not just this component.
		/// </summary>
		public virtual void Destroy()
		{
			Destroy( gameObject );
		}
	}
}
