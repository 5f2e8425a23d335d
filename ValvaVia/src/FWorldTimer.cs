/*
 * Moves a float value up or down by the delta given to Update, stopping countdowns at zero, unless
 * Stopped is set. It reports the value as a whole number or as the fraction of the start value
 * left. The second constructor restores a timer partway through with its current value and stopped
 * state.
 */
using UnityEngine;

public class FWorldTimer
{
    public string Name { get; protected set; } = "";
    public float StartTime { get; protected set; }

    public float StartValue { get; protected set; }
    public float Timer { get; protected set; }
    public bool CountDown { get; protected set; }
    public bool Stopped { get; set; }
    public bool ShowPanel { get; protected set; }
    public string PanelTitle { get; protected set; }

    public FWorldTimer(string name, float startTime, float value, bool countDown, bool showPanel, string panelTitle)
    {
        Name = name;
        StartTime = startTime;
        StartValue = value;
        Timer = value;
        CountDown = countDown;
        ShowPanel = showPanel;
        PanelTitle = panelTitle;
    }

    public FWorldTimer(string name, float startTime, float startValue, bool countDown, bool showPanel, string panelTitle, float currentValue, bool stopped)
        : this(name, startTime, startValue, countDown, showPanel, panelTitle)
    {
        Timer = currentValue;
        Stopped = stopped;
    }

    public int GetTimerAsInt()
    {
        // Countdowns round up, so 0.2 seconds left shows 1; count-ups round down, so 2.9 shows 2.
        if (CountDown)
            return FMath.CeilingToInt(Timer);
        else
            return FMath.FloorToInt(Timer);
    }

    public void Update(float deltaTime)
    {
        if (Stopped)
            return;

        if (CountDown)
        {
            Timer -= deltaTime;
            if (Timer < 0)
                Timer = 0;
        }
        else
        {
            Timer += deltaTime;
        }
    }

    public float GetPercentage()
    {
        // Assume timer is not used for a percentage when counting up
        // so always return 0.
        if (!CountDown || StartValue < FUtil.Epsilon)
            return 0.0f;

        // Example: a countdown started at 10 with 2.5 left gives 0.25.
        return Timer / StartValue;
    }

    public void SetShowPanel(bool showPanel)
    {
        ShowPanel = showPanel;
    }
}
