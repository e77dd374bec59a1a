/*
 * A terrain tile that reads its grid X and Y from its object name, switches the mouse cursor to
 * match the terrain type under the pointer, and supplies a terrain description hint. Pointer moves
 * and presses are passed on to GameInputController. Init must run before Index, X, Y or
 * DataFileName hold meaningful values.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

public class TerrainPatch : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, iPointerMoveHandler, iMouseHint
{
    public int Index {
        get;
        protected set;
    }

    public int X
    {
        get;
        protected set;
    }

    public int Y
    {
        get;
        protected set;
    }

    public Texture2D terrainMap;
    public TextAsset dataAsset;
    [HideInInspector]
    public Texture backupTexture;

    /// <summary>
    /// ETerrain.MaxSize marks no terrain under the pointer, so the next real lookup always counts
    /// as a change.
    /// </summary>
    private ETerrain currentMouseTerrain = ETerrain.MaxSize;

    public void Init()
    {
        var nameLen = name.Length;
        // The name must end with two digits, any one character, then two digits; a name ending
        // "04x11" gives X=4, Y=11 and Index 1104, so Index orders tiles by row, then column, while
        // X stays below 100.
        X = int.Parse(name.Substring(nameLen - 5, 2));
        Y = int.Parse(name.Substring(nameLen - 2, 2));
        Index = Y * 100 + X;

        var mainTex = GetComponent<Renderer>().sharedMaterial.mainTexture;
        // This changes the shared material's texture, so every renderer using it is affected.
        mainTex.mipMapBias = -1;
    }

    public string DataFileName
    {
        // No zero padding: X=4, Y=11 gives "4x11.bytes".
        get { return X + "x" + Y + ".bytes"; }
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        currentMouseTerrain = ETerrain.MaxSize;
    }

    public void OnPointerMove(UnityEngine.EventSystems.PointerEventData eventData)
    {
        var terr = MonoBehaviourSingleton<TerrainModifiersManager>.instance.GetTerrain(eventData.pointerCurrentRaycast.worldPosition);
        // The cursor only changes when the terrain type changes, not on every move.
        if (terr != currentMouseTerrain)
        {
            currentMouseTerrain = terr;
            if (currentMouseTerrain != ETerrain.MaxSize)
            {
                // Cursors are indexed by the terrain's byte value.
                TerrainController.instance.terrainCursors[(byte) currentMouseTerrain].Apply();
            }
            else
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }

        // Forwarded on every move, whether or not the cursor changed.
        GameInputController.instance.OnPointerMove(null);
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        GameInputController.instance.OnPointerDown(eventData, null);
    }

    public RectTransform HintGO
    {
        get
        {
            RaycastHit hit;
            if (!RaycastUtil.MouseToTerrain(out hit)) return null;

            string desc;
            var terr = MonoBehaviourSingleton<TerrainModifiersManager>.instance.GetTerrain(hit.point);
            // A single selected unit gets a unit-specific hint; otherwise the localization key
            // uses the terrain enum's name.
            if (GameInputController.instance.selectedUnits.Count == 1)
            {
                desc = GameInputController.instance.selectedUnits[0].GetTerrainHint(terr);
            }
            else
            {
                desc = I2.Loc.ScriptLocalization.Get("Battle/TerrainDescription/" + terr);
            }

            // Returning null shows no hint; the same happens when the raycast misses.
            if (string.IsNullOrEmpty(desc)) return null;

            var hint = MonoBehaviourSingleton<BattleUIController>.instance.mouseHint.textHint;
            hint.UpdateHint(desc, ESide.Any);
            return hint.rectTransform;
        }
    }
}
