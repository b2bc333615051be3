/// <summary>
/// класс результата наполнения T(R)Node 
/// данные классы реализуют общение между тайм нодами
/// </summary>
public class TimerResult
{
    /// <summary>
    /// текстовое значение вывода
    /// </summary>
    public string name;
    /// <summary>
    /// завершен ли таймер
    /// </summary>
    public bool complete;
    /// <summary>
    /// время таймера
    /// </summary>
    public float timeLeft;
    /// <summary>
    /// конструктор для класса
    /// </summary>
    public TimerResult(string name = "", float timeLeft = 0f)
    {
        // A timer always starts incomplete; only Complete sets the flag, and nothing here clears
        // it.
        complete = false;
        this.timeLeft = timeLeft;
        this.name = name;
    }
    /// <summary>
    /// метод для завершения таймера вниз по дереву
    /// </summary>
    public void Complete()
    {
        // timeLeft is left unchanged.
        complete = true;
    }


}
