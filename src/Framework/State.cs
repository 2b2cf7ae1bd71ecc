/*
 * Base for game screens. Each one keeps the MainGame it was built with and must handle keyboard,
 * mouse and touch input, the end of touch, per-frame drawing with the elapsed delta, the back
 * button, and disposal.
 */
using Microsoft.Xna.Framework.Input;

namespace SteinkraftXNA.Framework {
  public abstract class State : System.IDisposable {
    protected MainGame G;

    protected State(MainGame g) {
      G = g;
    }

    public abstract void Dispose();

    public abstract void ProcessKeyboardInput(KeyboardState keyState, long delta);

    public abstract void ProcessMouseInput(int dX, int dY, MouseBtns mb, long delta);

    public abstract void ProcessTouch(int tX, int tY, long delta);
    public abstract void ProcessNoTouch();

    public abstract void Draw(long delta);

    public abstract bool ProcessBackButton();
  }
}
