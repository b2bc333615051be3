using UnityEngine;

namespace SydaVio.Helpers
{
	/// <summary>
	/// Таймер
	/// </summary>
	public class Timer
	{
		private float timeout, timeoutMax;
		private int count;

		/// <summary>
		/// Конструктор таймера
		/// </summary>
		/// <param name="timeout">Задержка</param>
		/// <param name="count">Количество раз срабатывания таймера (меньше 0 - бесконечно)</param>
		public Timer(float timeout, int count = 1)
		{
			this.timeout = timeout;
			this.timeoutMax = timeout;
			this.count = count;
		}
		
		/// <summary>
		/// Обновление таймера
		/// </summary>
		/// <param name="time">Прошедшее время, по умолчанию используется Unity Time.deltaTime</param>
		/// <returns>Сработал ли конкретно сейчас таймер или нет</returns>
		public bool Tick(float time = -1)
		{
			var isEvent = false;
			// Because a negative time means "use Unity's deltaTime", a caller cannot pass a
			// negative step.
			if (time < 0) // Если явно не указано время - использовать время Unity
				time = Time.deltaTime;
			// count 0 never fires. A negative count keeps decrementing and never reaches 0, so the
			// timer repeats without end.
			if (count != 0)
			{
				timeout -= time;

				if (timeout <= 0)
				{
					count -= 1;
					// The overshoot is discarded, and a step longer than several periods still
					// fires only once.
					timeout = timeoutMax;
					isEvent = true;
				}
			}
			return isEvent;
		}
	}
}
