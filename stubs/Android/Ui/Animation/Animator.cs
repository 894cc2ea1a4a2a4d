// Stand-in for Android.Animation (Mono.Android): property animators that jump straight to their end value.
using System;
using System.Reflection;
using Android.Runtime;

namespace Android.Animation
{
    /// <summary>
    /// Maps the elapsed fraction of an animation to its progress.
    /// </summary>
    public interface ITimeInterpolator : IJavaObject
    {
    }

    /// <summary>
    /// Computes a value between a start and an end value.
    /// </summary>
    public interface ITypeEvaluator : IJavaObject
    {
    }

    /// <summary>
    /// Something that animates over time. The stand-in does not wait: starting finishes at once.
    /// </summary>
    public abstract class Animator : Java.Lang.Object
    {
        /// <summary>Sets the length in milliseconds and returns this animator.</summary>
        public virtual Animator SetDuration(long duration)
        {
            return this;
        }

        /// <summary>Sets the interpolator.</summary>
        public virtual void SetInterpolator(ITimeInterpolator value)
        {
        }

        /// <summary>Starts the animation.</summary>
        public virtual void Start()
        {
        }
    }

    /// <summary>
    /// Animates between int values and reports each value through Update.
    /// </summary>
    public class ValueAnimator : Animator
    {
        private int[] _values = new int[0];

        /// <summary>Raised with each new animated value.</summary>
        public event EventHandler<AnimatorUpdateEventArgs> Update;

        /// <summary>The current animated value, or null before the animation runs.</summary>
        public Java.Lang.Object AnimatedValue { get; private set; }

        /// <summary>Sets the values to animate between.</summary>
        public virtual void SetIntValues(params int[] values)
        {
            _values = values ?? new int[0];
        }

        /// <summary>Sets the evaluator that computes values in between.</summary>
        public void SetEvaluator(ITypeEvaluator value)
        {
        }

        /// <summary>Runs to the last value.</summary>
        public override void Start()
        {
            if (_values.Length > 0)
            {
                MoveTo(_values[_values.Length - 1]);
            }
        }

        /// <summary>Runs back to the first value.</summary>
        public void Reverse()
        {
            if (_values.Length > 0)
            {
                MoveTo(_values[0]);
            }
        }

        /// <summary>Makes the value current and reports it.</summary>
        protected virtual void MoveTo(int value)
        {
            AnimatedValue = value;
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        /// <summary>Data of the Update event.</summary>
        public class AnimatorUpdateEventArgs : EventArgs
        {
            /// <summary>Creates the event data.</summary>
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            /// <summary>The animator whose value changed.</summary>
            public ValueAnimator Animation { get; }
        }
    }

    /// <summary>
    /// Animates a named int property of a target, through its Java-style setter ("set" + name).
    /// </summary>
    public sealed class ObjectAnimator : ValueAnimator
    {
        private Java.Lang.Object _target;
        private string _propertyName;

        /// <summary>Creates an animator of the target's int property between the values.</summary>
        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            var animator = new ObjectAnimator
            {
                _target = target,
                _propertyName = propertyName
            };
            animator.SetIntValues(values);
            return animator;
        }

        /// <summary>Reports the value, then sets it on the target; a target without the setter is left alone, as on Android.</summary>
        protected override void MoveTo(int value)
        {
            base.MoveTo(value);

            if (_target == null || string.IsNullOrEmpty(_propertyName))
            {
                return;
            }

            var setterName = "set" + char.ToUpperInvariant(_propertyName[0]) + _propertyName.Substring(1);
            var setter = _target.GetType().GetMethod(setterName, BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(int) }, null);
            setter?.Invoke(_target, new object[] { value });
        }
    }

    /// <summary>
    /// Evaluates between two ARGB colours.
    /// </summary>
    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
    }
}
