/*
 * Holds projection, view and world matrices and loads them into a BasicEffect before drawing.
 * Observable gives the camera a list of Vector3 observers, which NotifyObservers calls in the
 * order they were added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Framework
{
    public abstract class Observable<T>
    {
        private readonly System.Collections.Generic.List<Observer<T>> observers = new System.Collections.Generic.List
            <Observer<T>>();

        public void AddObserver(Observer<T> o)
        {
            observers.Add(o);
        }

        public void NotifyObservers(T changed)
        {
            // An observer added twice is called twice.
            foreach (Observer<T> observer in observers)
            {
                observer.Update(changed);
            }
        }
    }

    public class Camera : Observable<Vector3>
    {
        protected Matrix ProjMx;
        protected Matrix ViewMx;
        protected Matrix WorldMx;

        public Camera(Matrix projMx, Matrix viewMx, Matrix worldMx)
        {
            ProjMx = projMx;
            ViewMx = viewMx;
            WorldMx = worldMx;
        }

        public void Apply(BasicEffect be)
        {
            be.Projection = ProjMx;
            be.View = ViewMx;
            be.World = WorldMx;
            // Applies the first pass so the matrices take effect on the device before the next
            // draw call.
            be.CurrentTechnique.Passes[0].Apply();
        }
    }
}
