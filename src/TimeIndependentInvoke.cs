/*
 * Calls a public parameterless method on target by name after a System.Timers.Timer interval,
 * given in milliseconds and unaffected by Unity's time scale.
 */
using System.Timers;

public class TimeIndependentInvoke {

    object target;
    string methodName;
    float time;

    Timer timer;

    public TimeIndependentInvoke(object target, string methodName, float time)
    {
        this.target = target;
        this.methodName = methodName;
        this.time = time;

        timer = new Timer(time);
        timer.Elapsed += Timer_Elapsed;
        timer.Start();
    }

    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Stopping first makes the call happen only once; GetMethod finds only public methods.
        timer.Stop();
        target.GetType().GetMethod(methodName).Invoke(target, null);
    }
}
