/*
 * Builds a Unity Color from 0–255 channels; alpha defaults to opaque.
 */
using UnityEngine;

public static class ColorUtil 
{
    public static Color CreateRGB(int r, int g, int b, int a = 255)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }
}
