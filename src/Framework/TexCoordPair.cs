/*
 * Pairs a U and a V texture coordinate as two mutable floats.
 */
namespace SteinkraftXNA.Framework {
  public class TexCoordPair {
    public float U;
    public float V;

    public TexCoordPair(float u, float v) {
      U = u;
      V = v;
    }
  }
}
