using System;

namespace UI.Effect
{
    /// <summary>
    /// A show/hide animation. Initalize takes the effect's targets (what each effect expects is
    /// written on its Initalize); the actions run when the animation ends.
    /// </summary>
    public interface IUIEffect
    {
        void Initalize(params object[] list);
        void OnStart(Action action = null);
        void OnEnd(Action action = null);
    }
}
