/*
 * Declares an abstract observer that receives each changed value through Update.
 */
namespace SteinkraftXNA.Framework
{
    public abstract class Observer<T>
    {
        public abstract void Update(T changed);
    }
}
