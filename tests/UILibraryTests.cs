using System.Reflection;
using UI;
using UnityEngine;
using Xunit;

public class UILibraryTests : EngineTest
{
	static Color GlobalColor(UIObject obj)
	{
		return (Color)typeof(UIObject).GetField("_globalColor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
	}

	[Fact]
	public void MouseOverAButtonInAContainerReachesItsListenerAndTheContainersAlphaReachesItsChildren()
	{
		UIMain.instance = null;
		GameObject cameraObject = new GameObject("UICamera", typeof(Camera));
		GameObject root = new GameObject("UI");
		root.SetActive(false);
		UIMain main = root.AddComponent<UIMain>();
		main.normalCameraObject = cameraObject.transform;
		UIAtlas atlas = root.AddComponent<UIAtlas>();
		atlas.atlasID = GUIElement.eType.COMMON;
		atlas.material = new Material((Shader)null);
		UIAtlasFrame frame = new UIAtlasFrame { name = "button.png", w = 40, h = 20 };
		atlas.atlasData = new UIAtlasData { frames = new[] { frame }, fonts = new UIFontData[0] };
		root.SetActive(true);

		UIStage stage = UIMain.instance.stage;
		UISprite panel = new UISprite();
		panel.alpha = 0.5f;
		UIBitmap icon = new UIBitmap(atlas, "button.png");
		icon.alpha = 0.5f;
		icon.enabled = false;
		panel.AddChild(icon);
		UIButton button = new UIButton(new UIBitmap(atlas, "button.png"), new UIBitmap(atlas, "button.png"), new UIBitmap(atlas, "button.png"), new UIBitmap(atlas, "button.png"));
		button.position = new Vector2(20, 10);
		panel.AddChild(button);
		stage.AddChild(panel);

		int buttonMoves = 0, stageMoves = 0;
		UIObject target = null;
		button.AddEventListener((int)MouseEventType.MOUSE_MOVE, e => { buttonMoves++; target = e.target; });
		stage.AddEventListener((int)MouseEventType.MOUSE_MOVE, e => stageMoves++);

		// Screen y counts up from the bottom. Moving the panel afterwards puts the button at
		// stage x 120..160, y 60..80.
		Input.SetMousePosition(new Vector3(10, stage.stageHeight - 10, 0));
		Frames(1);
		Assert.Equal(0, buttonMoves);
		panel.position = new Vector2(100, 50);
		Input.SetMousePosition(new Vector3(130, stage.stageHeight - 70, 0));
		Frames(1);
		Assert.Equal(1, buttonMoves);
		Assert.Same(button, target);
		Assert.Equal(2, stageMoves);
		Assert.Equal(EButtonState.Over, button.state);

		cameraObject.SendMessage("OnPostRender");
		Assert.Equal(0.25f, GlobalColor(icon).a, 4);
		panel.alpha = 1f;
		cameraObject.SendMessage("OnPostRender");
		Assert.Equal(0.5f, GlobalColor(icon).a, 4);

		main.Destroy();
	}
}
