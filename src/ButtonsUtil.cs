/*
 * Builds multi-state UI buttons from atlas art. Each builder makes four UISprite containers for
 * the over, normal, down and disabled states, fills every one with its own background, optional
 * icon and text label, and hands the four to a LabelButton. CreateUnitActionButton and
 * CreateInWindowButton produce fixed-size layouts, while Create picks one of four layouts from
 * EButtonType and sizes it from the caller's width and height. In every builder the down-state
 * label is created first and is the only one whose font is set by name and size; the other three
 * labels copy its font. Create returns null after logging an error for a type it has no case for.
 */
using UI;
using UI.Battle;
using UnityEngine;

public static class ButtonsUtil
{
	/// <summary>
	/// Selects the layout Create builds; each of the four members has its own case, and any other
	/// value reaches the default branch.
	/// </summary>
	public enum EButtonType
	{
		MainMenu,
		Unit,
		Base,
		Menu
	}

	/// <summary>
	/// Builds a 78 by 78 square button that shows the atlas image named by imageName above a
	/// single-line label of buttonText.
	/// </summary>
	public static UIButton CreateUnitActionButton( UIAtlas atlas, string buttonText, string imageName )
	{
		UISprite overButton = new UISprite();
		UISprite normalButton = new UISprite();
		UISprite downButton = new UISprite();
		UISprite disabledButton = new UISprite();
		// Only the disabled state is dimmed to half alpha here; the layouts built by Create leave
		// every state at its default alpha.
		disabledButton.alpha = 0.5f;
		
		// The down state gets the "ButtonBaseDown_" tiles, and normal, over and disabled all share
		// "ButtonBaseNormal_", so the background changes only when the button is pressed.
		UITiledBackground downBtnBackground = new UITiledBackground( atlas, "ButtonBaseDown_", 78, 78 );
		downButton.AddChild( downBtnBackground );
		downBtnBackground = new UITiledBackground( atlas, "ButtonBaseNormal_", 78, 78 );
		normalButton.AddChild( downBtnBackground );
		downBtnBackground = new UITiledBackground( atlas, "ButtonBaseNormal_", 78, 78 );
		overButton.AddChild( downBtnBackground );
		downBtnBackground = new UITiledBackground( atlas, "ButtonBaseNormal_", 78, 78 );
		disabledButton.AddChild( downBtnBackground );

		// The icon is centred across the 78-wide square at a fixed y of 5; for an image 40 wide, x
		// is (78 - 40) / 2 = 19.
		UIBitmap downButtonImg = new UIBitmap( atlas, imageName );
		// The down-state icon gets alpha 0.5 and the other three get 0.2, so the icon shows more
		// strongly while the button is pressed.
		downButtonImg.alpha = 0.5f;
		downButtonImg.position = new Vector2( ( 78 - downButtonImg.width ) / 2, 5 );
		downButtonImg.enabled = false;
		downButton.AddChild( downButtonImg );
		downButtonImg = new UIBitmap( atlas, imageName );
		downButtonImg.alpha = 0.2f;
		downButtonImg.position = new Vector2( ( 78 - downButtonImg.width ) / 2, 5 );
		downButtonImg.enabled = false;
		normalButton.AddChild( downButtonImg );
		downButtonImg = new UIBitmap( atlas, imageName );
		downButtonImg.alpha = 0.2f;
		downButtonImg.position = new Vector2( ( 78 - downButtonImg.width ) / 2, 5 );
		downButtonImg.enabled = false;
		overButton.AddChild( downButtonImg );
		downButtonImg = new UIBitmap( atlas, imageName );
		downButtonImg.alpha = 0.2f;
		downButtonImg.position = new Vector2( ( 78 - downButtonImg.width ) / 2, 5 );
		downButtonImg.enabled = false;
		disabledButton.AddChild( downButtonImg );

		UIText labelText;
		
		// Each label spans the full 78 width and is 18 high, with its text centred in that strip.
		labelText = new UIText( atlas );
		labelText.SetWidth( 78 );
		labelText.SetHeight( 18 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
		// Only this first label sets the font by name and size; the next three copy
		// downLabelText.font, so this label must be built before them and a font change is made
		// here alone.
		labelText.SetFont( "Alice", 16 );
		labelText.enabled = false;
		// The label's y is 78 minus its height minus 12; with a height of 18 that is 48.
		labelText.position = new Vector2( 0, 78 - labelText.height - 12 );
		downButton.AddChild( labelText );
		UIText downLabelText = labelText;
		
		labelText = new UIText( atlas );
		labelText.SetWidth( 78 );
		labelText.SetHeight( 18 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
		labelText.font = downLabelText.font;
		labelText.enabled = false;
		labelText.position = new Vector2( 0, 78 - labelText.height - 12 );
		normalButton.AddChild( labelText );

		labelText = new UIText( atlas );
		labelText.SetWidth( 78 );
		labelText.SetHeight( 18 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
		labelText.font = downLabelText.font;
		labelText.enabled = false;
		labelText.position = new Vector2( 0, 78 - labelText.height - 12 );
		overButton.AddChild( labelText );
		
		labelText = new UIText( atlas );
		labelText.SetWidth( 78 );
		labelText.SetHeight( 18 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
		labelText.font = downLabelText.font;
		labelText.enabled = false;
		labelText.position = new Vector2( 0, 78 - labelText.height - 12 );
		disabledButton.AddChild( labelText );

		// LabelButton takes the sprites in the order over, normal, down, disabled; passing them in
		// another order would show the wrong art for a state.
		return new LabelButton( overButton, normalButton, downButton, disabledButton );
	}
	
	/// <summary>
	/// Builds a 200 by 60 button with a centred shadow image, a tiled background and brown label
	/// text, in the same four-state structure as the other builders.
	/// </summary>
	public static UIButton CreateInWindowButton( UIAtlas atlas, string buttonText )
	{
		UISprite overButton = new UISprite();
		UISprite normalButton = new UISprite();
		UISprite downButton = new UISprite();
		UISprite disabledButton = new UISprite();
		disabledButton.alpha = 0.5f;

		// The same shadow image is loaded separately for each of the four state sprites, because
		// each sprite needs its own child object.
		var buttonShadow = "ButtonInWindowNormal_Shadow.png";

		UIBitmap btitmap = new UIBitmap( atlas, buttonShadow );				
		// The shadow is centred across the 200 width at y 58; for a shadow 180 wide, x is (200 -
		// 180) / 2 = 10.
		btitmap.position = new Vector2( ( 200 - btitmap.width ) / 2, 58 );
		disabledButton.AddChild( btitmap );
		
		btitmap = new UIBitmap( atlas, buttonShadow );				
		btitmap.position = new Vector2( ( 200 - btitmap.width ) / 2, 58 );
		overButton.AddChild( btitmap );
		
		btitmap = new UIBitmap( atlas, buttonShadow );				
		btitmap.position = new Vector2( ( 200 - btitmap.width ) / 2, 58 );
		normalButton.AddChild( btitmap );

		btitmap = new UIBitmap( atlas, buttonShadow );				
		btitmap.position = new Vector2( ( 200 - btitmap.width ) / 2, 58 );
		downButton.AddChild( btitmap );
		
		UITiledBackground btn;
		// All four states use the same "ButtonInWindowNormal_" background, so this button's states
		// differ only in the disabled alpha and in whatever LabelButton does with each sprite.
		btn = new UITiledBackground( atlas, "ButtonInWindowNormal_", 200, 60 );
		downButton.AddChild( btn );				
		btn = new UITiledBackground( atlas, "ButtonInWindowNormal_", 200, 60 );
		normalButton.AddChild( btn );				
		btn = new UITiledBackground( atlas, "ButtonInWindowNormal_", 200, 60 );
		overButton.AddChild( btn );				
		btn = new UITiledBackground( atlas, "ButtonInWindowNormal_", 200, 60 );
		disabledButton.AddChild( btn );
		
		UIText labelText;
		
		// The label covers the whole 200 by 60 area, so MiddleCenter alignment centres the text on
		// the button.
		labelText = new UIText( atlas );
		labelText.SetWidth( 200 );
		labelText.SetHeight( 60 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 107, 80, 57 );
		// Font size 22 is set only on this down-state label; the other labels copy its font.
		labelText.SetFont( "Alice", 22 );
		labelText.enabled = false;
		downButton.AddChild( labelText );
		UIText downLabelText = labelText;
		
		labelText = new UIText( atlas );
		labelText.SetWidth( 200 );
		labelText.SetHeight( 60 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 107, 80, 57 );
		labelText.font = downLabelText.font;
		labelText.enabled = false;
		normalButton.AddChild( labelText );

		labelText = new UIText( atlas );
		labelText.SetWidth( 200 );
		labelText.SetHeight( 60 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 107, 80, 57 );
		labelText.font = downLabelText.font;
		labelText.enabled = false;
		overButton.AddChild( labelText );
		
		labelText = new UIText( atlas );
		labelText.SetWidth( 200 );
		labelText.SetHeight( 60 );
		labelText.alignment = TextAnchor.MiddleCenter;
		labelText.text = buttonText;
		labelText.color = ColorUtil.CreateRGB( 107, 80, 57 );
		labelText.font = downLabelText.font;
		labelText.enabled = false;
		disabledButton.AddChild( labelText );

		return new LabelButton( overButton, normalButton, downButton, disabledButton );
	}
	
	/// <summary>
	/// Builds a button of the given width and height in the layout named by type; every background
	/// and label is sized from these two values, and callers must handle the null returned for an
	/// unknown type.
	/// </summary>
	public static UIButton Create( EButtonType type, UIAtlas atlas, string buttonText, float width, float height )
	{
		switch( type )
		{
		// Base uses the same "ButtonBase" art as the unit action button but with no icon, a
		// caller-chosen size, font size 18 and no dimming of the disabled state.
		case EButtonType.Base:
		{
			UISprite overButton = new UISprite();
			UISprite normalButton = new UISprite();
			UISprite downButton = new UISprite();
			UISprite disabledButton = new UISprite();

			UITiledBackground downBtnBackground;
			downBtnBackground = new UITiledBackground( atlas, "ButtonBaseDown_", width, height );
			downButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "ButtonBaseNormal_", width, height );
			normalButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "ButtonBaseNormal_", width, height );
			overButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "ButtonBaseNormal_", width, height );
			disabledButton.AddChild( downBtnBackground );

			UIText labelText;
					
			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment = TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.SetFont( "Alice", 18 );
			labelText.enabled = false;
			downButton.AddChild( labelText );
			UIText downLabelText = labelText;
			
			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment= TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.font = downLabelText.font;
			labelText.enabled = false;
			normalButton.AddChild( labelText );

			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment= TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.font = downLabelText.font;
			labelText.enabled = false;
			overButton.AddChild( labelText );
			
			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment= TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.font = downLabelText.font;
			labelText.enabled = false;
			disabledButton.AddChild( labelText );

			return new LabelButton( overButton, normalButton, downButton, disabledButton );
		}

		// Menu gives all four states the same "ButtonMenu_" background and the same label colour,
		// with font size 16.
		case EButtonType.Menu:
		{
			UISprite overButton = new UISprite();
			UISprite normalButton = new UISprite();
			UISprite downButton = new UISprite();
			UISprite disabledButton = new UISprite();

			UITiledBackground downBtnBackground;
			downBtnBackground = new UITiledBackground( atlas, "ButtonMenu_", width, height );
			downButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "ButtonMenu_", width, height );
			normalButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "ButtonMenu_", width, height );
			overButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "ButtonMenu_", width, height );
			disabledButton.AddChild( downBtnBackground );

			UIText labelText;
					
			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment = TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.SetFont( "Alice", 16 );
			labelText.enabled = false;
			downButton.AddChild( labelText );
			UIText downLabelText = labelText;
			
			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment= TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.font = downLabelText.font;
			labelText.enabled = false;
			normalButton.AddChild( labelText );

			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment= TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.font = downLabelText.font;
			labelText.enabled = false;
			overButton.AddChild( labelText );
			
			labelText = new UIText( atlas );
			labelText.SetWidth( width );
			labelText.SetHeight( height );
			labelText.alignment= TextAnchor.MiddleCenter;
			labelText.text = buttonText;
			labelText.color = ColorUtil.CreateRGB( 230, 228, 225 );
			labelText.font = downLabelText.font;
			labelText.enabled = false;
			disabledButton.AddChild( labelText );

			return new LabelButton( overButton, normalButton, downButton, disabledButton );
		}
		
		// MainMenu gives each state sprite its own background name and makes the disabled label a
		// different colour from the other three.
		case EButtonType.MainMenu:
		{
			UISprite overButton = new UISprite();
			UISprite normalButton = new UISprite();
			UISprite downButton = new UISprite();
			UISprite disabledButton = new UISprite();

			UITiledBackground downBtnBackground;
			// Which background a state shows depends only on which sprite each of these four lines
			// adds to.
			downBtnBackground = new UITiledBackground( atlas, "MenuButtonDown", width, height );
			downButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "MenuButtonOver", width, height );
			normalButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "MenuButtonNormal", width, height );
			overButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "MenuButtonLocked", width, height );
			disabledButton.AddChild( downBtnBackground );

			UIText downLabelText;
			{
				UIText labelText;
				labelText = new UIText( atlas );
				// The down label is 2 smaller in each direction and offset by (2, 2), so its
				// centred text moves down and right; for a 200 by 50 button the label is 198 by 48
				// at (2, 2), which shifts the text centre by 1 on each axis.
				labelText.SetWidth( width - 2 );
				labelText.SetHeight( height - 2 );
				labelText.alignment = TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				labelText.color = ColorUtil.CreateRGB( 255, 195, 160 );
				labelText.SetFont( "Alice", 22 );
				labelText.enabled = false;
				labelText.position = new Vector2( 2, 2 );
				downButton.AddChild( labelText );
				downLabelText = labelText;
			}
			{
				UIText labelText;
				labelText = new UIText( atlas );
				labelText.SetWidth( width );
				labelText.SetHeight( height );
				labelText.alignment= TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				labelText.color = ColorUtil.CreateRGB( 255, 195, 160 );
				labelText.font = downLabelText.font;
				labelText.enabled = false;
				normalButton.AddChild( labelText );
			}
			{
				UIText labelText;
				labelText = new UIText( atlas );
				labelText.SetWidth( width );
				labelText.SetHeight( height );
				labelText.alignment= TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				labelText.color = ColorUtil.CreateRGB( 255, 195, 160 );
				labelText.font = downLabelText.font;
				labelText.enabled = false;
				overButton.AddChild( labelText );
			}
			{
				UIText labelText;
				labelText = new UIText( atlas );
				labelText.SetWidth( width );
				labelText.SetHeight( height );
				labelText.alignment= TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				// The disabled label is the only one in this layout with its own colour.
				labelText.color = ColorUtil.CreateRGB( 121, 123, 107 );
				labelText.font = downLabelText.font;
				labelText.enabled = false;
				disabledButton.AddChild( labelText );
			}
			return new LabelButton( overButton, normalButton, downButton, disabledButton );
		}
		
		// Unit follows the MainMenu layout, including the smaller and offset down label, but uses
		// the "UnitButton" backgrounds, font size 16 and grey text.
		case EButtonType.Unit:
		{
			UISprite overButton = new UISprite();
			UISprite normalButton = new UISprite();
			UISprite downButton = new UISprite();
			UISprite disabledButton = new UISprite();

			UITiledBackground downBtnBackground;
			downBtnBackground = new UITiledBackground( atlas, "UnitButtonDown", width, height );
			downButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "UnitButtonOver", width, height );
			normalButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "UnitButtonNormal", width, height );
			overButton.AddChild( downBtnBackground );
			downBtnBackground = new UITiledBackground( atlas, "UnitButtonLocked", width, height );
			disabledButton.AddChild( downBtnBackground );

			UIText downLabelText;
			{
				UIText labelText;
				labelText = new UIText( atlas );
				labelText.SetWidth( width - 2 );
				labelText.SetHeight( height - 2 );
				labelText.alignment = TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				labelText.color = ColorUtil.CreateRGB( 190, 190, 190 );
				labelText.SetFont( "Alice", 16 );
				labelText.enabled = false;
				labelText.position = new Vector2( 2, 2 );
				downButton.AddChild( labelText );
				downLabelText = labelText;
			}
			{
				UIText labelText;
				labelText = new UIText( atlas );
				labelText.SetWidth( width );
				labelText.SetHeight( height );
				labelText.alignment= TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				labelText.color = ColorUtil.CreateRGB( 190, 190, 190 );
				labelText.font = downLabelText.font;
				labelText.enabled = false;
				normalButton.AddChild( labelText );
			}
			{
				UIText labelText;
				labelText = new UIText( atlas );
				labelText.SetWidth( width );
				labelText.SetHeight( height );
				labelText.alignment= TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				labelText.color = ColorUtil.CreateRGB( 190, 190, 190 );
				labelText.font = downLabelText.font;
				labelText.enabled = false;
				overButton.AddChild( labelText );
			}
			{
				UIText labelText;
				labelText = new UIText( atlas );
				labelText.SetWidth( width );
				labelText.SetHeight( height );
				labelText.alignment= TextAnchor.MiddleCenter;
				labelText.text = buttonText;
				// The disabled label is a darker grey than the other three states.
				labelText.color = ColorUtil.CreateRGB( 122, 122, 122 );
				labelText.font = downLabelText.font;
				labelText.enabled = false;
				disabledButton.AddChild( labelText );
			}
			return new LabelButton( overButton, normalButton, downButton, disabledButton );
		}
				
		// Any type without a case is logged as an error and yields null instead of a button.
		default:
			Debug.LogError( "Unknown button type " + type );
			return null;
		}
	}
}
