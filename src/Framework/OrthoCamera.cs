/*
 * Camera that maps screen pixels, with the origin bottom-left and y upward, straight onto the
 * viewport.
 */
using Microsoft.Xna.Framework;

namespace SteinkraftXNA.Framework
{
    public class OrthoCamera : Camera
    {
        public OrthoCamera() : base(
            Matrix.CreateOrthographicOffCenter(0f, Globals.ScrW, 0f, Globals.ScrH, -1f, 100f),
            Matrix.Identity, Matrix.Identity)
        {
        }
    }
}
