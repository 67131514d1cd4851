using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>Something with a single integer value which can be animated (e.g. the scroll offset of a number line, the opacity of a form)</summary>
    public interface ILinearAnimated
    {
        int VariableValue { get; set; }
    }

    /// <summary>Implemented by animated objects which must be told when their animation has finished</summary>
    public interface IAnimationNotifyComplete
    {
        void Complete();
    }

    /// <summary>One running animation of a target object; see AnimationController</summary>
    public abstract class Animation
    {
        public readonly object Target;

        protected Animation(object target)
        {
            Target = target;
        }

        /// <summary>Moves the animation on to the current time; returns true when it has finished</summary>
        internal abstract bool Step();
    }

    /// <summary>
    /// Runs the animations: at most one for each target, all advanced together by one timer on the user interface thread
    /// </summary>
    public static class AnimationController
    {
        private const int INTERVAL = 20;
        private static readonly Dictionary<object, Animation> g_Animations = new Dictionary<object, Animation>();
        private static Timer g_Timer;

        public static bool HasAnimation(object target) => g_Animations.ContainsKey(target);

        /// <summary>The animation running for the target (null if none)</summary>
        public static Animation Item(object target) => g_Animations.TryGetValue(target, out Animation animation) ? animation : null;

        /// <summary>Starts the animation, replacing any already running for its target</summary>
        internal static void Add(Animation animation)
        {
            g_Animations[animation.Target] = animation;
            if (g_Timer == null)
            {
                g_Timer = new Timer { Interval = INTERVAL };
                g_Timer.Tick += Timer_Tick;
            }
            g_Timer.Start();
        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            foreach (Animation animation in g_Animations.Values.ToList())
            {
                if (!animation.Step())
                    continue;
                g_Animations.Remove(animation.Target);
                (animation.Target as IAnimationNotifyComplete)?.Complete();
            }
            if (g_Animations.Count == 0)
                g_Timer.Stop();
        }
    }

    /// <summary>
    /// Changes the VariableValue of the target steadily from its current value to the final value over the time given (in ms)
    /// </summary>
    public class AnimationLinear : Animation
    {
        private readonly ILinearAnimated m_Target;
        private readonly Stopwatch m_Clock = new Stopwatch();
        private int m_Delay;
        private int m_Time;
        private int m_StartValue;
        private int m_FinalValue;

        private AnimationLinear(ILinearAnimated target)
            : base(target)
        {
            m_Target = target;
        }

        /// <summary>Starts animating the target to the final value over time ms, after a delay of delay ms</summary>
        public static AnimationLinear CreateStart(ILinearAnimated target, int finalValue, int time, int delay)
        {
            AnimationLinear animation = new AnimationLinear(target);
            animation.Restart(finalValue, time, delay);
            AnimationController.Add(animation);
            return animation;
        }

        /// <summary>Changes the value at which the animation ends; it continues from where it is now, taking time ms</summary>
        public void ChangeMaximumValue(int finalValue, int time)
        {
            Restart(finalValue, time, 0);
        }

        private void Restart(int finalValue, int time, int delay)
        {
            m_StartValue = m_Target.VariableValue;
            m_FinalValue = finalValue;
            m_Time = time;
            m_Delay = delay;
            m_Clock.Restart();
        }

        internal override bool Step()
        {
            long elapsed = m_Clock.ElapsedMilliseconds - m_Delay;
            if (elapsed < 0)
                return false;
            if (elapsed >= m_Time)
            {
                m_Target.VariableValue = m_FinalValue;
                return true;
            }
            m_Target.VariableValue = m_StartValue + (int)((m_FinalValue - m_StartValue) * elapsed / m_Time);
            return false;
        }
    }
}
