using UnityEngine;

internal class BitmapData
{
    public int height;
    public int width;
    Color[] pixels;

    public BitmapData(Texture2D texture)
    {
        height = texture.height;
        width = texture.width;
        // GetPixels is row-major starting from the bottom row, so y = 0 is the bottom.
        pixels = texture.GetPixels();
    }

    /// <summary>
    /// Out-of-range coordinates clamp to the nearest edge. For example, on a 10-wide image x = -3
    /// reads column 0 and x = 12 reads column 9.
    /// </summary>
    public Color getPixelColor(int x, int y)
    {
        if (x >= width)
        {
            x = width - 1;
        }

        if (y >= height)
        {
            y = height - 1;
        }

        if (x < 0)
        {
            x = 0;
        }

        if (y < 0)
        {
            y = 0;
        }

        return pixels[y * width + x];
    }
}
