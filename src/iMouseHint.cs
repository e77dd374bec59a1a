using UnityEngine;

/// <summary>
/// A mouse hint exposing the RectTransform of its hint object.
/// </summary>
public interface iMouseHint {
  RectTransform HintGO { get; }
}
