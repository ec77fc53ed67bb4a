// Stand-in for DPSpritePalette (third-party palette-swap sprite component): keeps palette texture, row index and tint.
using UnityEngine;

public class DPSpritePalette : MonoBehaviour
{
    public Texture2D palette;
    public bool paletteFlag;
    public int paletteIndex;
    public Color color = Color.white;

    public void SetPalette(Texture2D palette, bool flag) { this.palette = palette; paletteFlag = flag; }
    public void SetPaletteIndex(int index) { paletteIndex = index; }
}
