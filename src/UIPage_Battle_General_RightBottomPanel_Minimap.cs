/*
 * Shows a minimap drawn by an instantiated renderer prefab and turns presses on it into world
 * positions. A left press focuses the camera there; a right press orders every selected unit to
 * move there while firing and draws its path arrow. The renderer is reinitialised and the image
 * resized to its texture whenever the game field changes. Destroy removes both the subscription
 * and the renderer.
 */
using System.Collections.Generic;
using GOAP;
using GOAP.Target;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPage_Battle_General_RightBottomPanel_Minimap : MonoBehaviour, IPointerDownHandler {
  public RawImage image;

  MinimapRender minimapRender;
  /// <summary>
  /// A reused buffer for path points, filled again for each unit on right click.
  /// </summary>
  List<Vector2> points = new List<Vector2>();
  
  [UsedImplicitly]
  protected void Awake() {
    minimapRender = ((GameObject) Instantiate(Resources.Load("GUI/Prefabs/MinimapRenderer"))).GetComponent<MinimapRender>();
    TerrainController.instance.OnGameFieldChanged += OnGameFieldChanged;
    OnGameFieldChanged();
  }

  void OnGameFieldChanged() {
    minimapRender.Init();
    var texture = minimapRender.orthoCamera.targetTexture;
    image.texture = texture;

    var rect = GetComponent<RectTransform>();
    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, texture.width);
    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, texture.height);
  }

  public void OnPointerDown (PointerEventData eventData) {
    Vector2 pos;
    RectTransformUtility.ScreenPointToLocalPointInRectangle(image.rectTransform,
                                                            eventData.pressPosition, eventData.pressEventCamera,
                                                            out pos);

    var rect = image.rectTransform.rect;
    // Shifting by half the size turns the pivot-relative point into one measured from the
    // bottom-left corner when the pivot is centered.
    pos.x += rect.width / 2f;
    pos.y += rect.height / 2f;

    var bounds = MonoBehaviourSingleton<TerrainModifiersManager>.instance.gameBounds;
    // Maps onto the game bounds, with image y going to world z: on a 200-pixel image, a point at
    // 100 lands on the middle of the bounds.
    pos.x = (pos.x / rect.width) * bounds.size.x + bounds.min.x;
    pos.y = (pos.y / rect.height) * bounds.size.z + bounds.min.z;

    switch (eventData.button) {
      case PointerEventData.InputButton.Left:
        CameraController.instance.Focus(pos);
        break;
      case PointerEventData.InputButton.Right: {
        var selectedUnits = MonoBehaviourSingleton<GameInputController>.instance.selectedUnits;
        for (var i = selectedUnits.Count - 1; i >= 0; --i) {
          var unit = selectedUnits[i];

          var navMeshPath = GOAP.Target.NavMeshPath.Create(unit, pos.ConvertPos());
          Planner.instance.MoveToTargetWithFire(unit, navMeshPath, unit.OnMoveCompleted);
          navMeshPath.GetPointsNonAlloc(points);

          unit.SetArrowData(points, Vector2.zero, true, false, true);
        }
        break;
      }
    }
  }

  public void Destroy() {
    TerrainController.instance.OnGameFieldChanged -= OnGameFieldChanged;
    if (minimapRender != null) {
      Destroy(minimapRender.gameObject);
      minimapRender = null;
    }
  }
}
