/*
 * Sprite for the in-game main UI that starts out visible.
 */
using UnityEngine;
using UI;

public class UI_IngameMain : UISprite
{
    public UI_IngameMain(UIAtlas atlas)
    {
        visible = true;
    }

    public void Destroy()
    {

    }
}
