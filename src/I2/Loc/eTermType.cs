/*
 * Kinds of localized term, from plain text to Unity asset types; Text is 0.
 */
using System;

namespace I2.Loc
{
  public enum eTermType
  {
    Text = 0,
    Font,
    Texture,
    AudioClip,
    GameObject,
    Sprite,
    Material,
    Object
  }
}
