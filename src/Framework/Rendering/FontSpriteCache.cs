/*
 * Turns a string into one sprite per letter or digit, cut from a glyph grid in the sprite texture,
 * and adds them to the cache. Any other character only advances the cursor.
 */
namespace SteinkraftXNA.Framework.Rendering {
  public class FontSpriteCache : SpriteCache {
    private float GlyphSize = 5f;

    public void AddText(int x, int y, string str) {
      AddText(x, y, str, 1, false);
    }

    public void AddText(int x, int y, string str, float scale, bool centered) {
      int strLen = str.Length;
      // Centered text ignores x and y. With ScrW 800, scale 1 and 4 characters, curX = (800 -
      // 44)/2 = 378.
      int curX = (int) (centered ? (Globals.ScrW - scale*11*strLen)/2f : x);
      for (int i = 0; i < strLen; i++) {
        char c = str[i];
        int cIndex;
        int tex;
        // Letters are case-insensitive: a-m use row 0, n-z row 1 and digits row 2, with cIndex as
        // the position within the row.
        if (c >= 'a' && c <= 'm') {
          tex = 0;
          cIndex = c - 'a';
        } else if (c >= 'A' && c <= 'M') {
          tex = 0;
          cIndex = c - 'A';
        } else if (c >= 'n' && c <= 'z') {
          tex = 1;
          cIndex = c - 'n';
        } else if (c >= 'N' && c <= 'Z') {
          tex = 1;
          cIndex = c - 'N';
        } else if (c >= '0' && c <= '9') {
          tex = 2;
          cIndex = c - '0';
        } else {
          curX += 11*(int) scale;
          continue;
        }

        float u = (191f + cIndex*GlyphSize)/256f;
        float v = tex*GlyphSize/256f;
        
        var spr = new Sprite(curX, centered ? (int) ((Globals.ScrH - (scale*10)) / 2f) : y, 10*(int) scale, 10*(int) scale, u, u + GlyphSize/256f*0.9f, v, v + GlyphSize/256f*0.9f);
        AddSpr(spr);
        curX += 11*(int) scale;
      }
    }
  }
}
