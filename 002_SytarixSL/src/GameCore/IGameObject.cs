/*
 * Defines one update hook that objects implement, receiving an elapsed time value.
 */
namespace Sytarix.SL.GameCore
{
    public interface IGameObject
    {
        void Update(double elapsedTime);
    }
}
