/*
 * Contract that reports whether the implementer can be eaten and handles being eaten by a source
 * entity.
 */
namespace SydaVio.Interfaces
{
	public interface IEatable
	{
        bool IsEatable();
        void OnEat(GameEntity source);
	}
}
