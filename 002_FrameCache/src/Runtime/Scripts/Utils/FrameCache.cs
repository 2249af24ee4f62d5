/*
 * Caches a value for one Unity frame. Reading Value, GetValue or the implicit conversion calls the
 * generator at most once per frame. The base class records the frame of the last generation, so
 * Stale turns true once Time.frameCount moves on.
 */
using UnityEngine;
using System;

namespace Dorredor.Utils
{
    public abstract class FrameCache
    {
        public bool Stale => _lastFrameValueGenerated != Time.frameCount;

        protected void OnValueGenerated() => _lastFrameValueGenerated = Time.frameCount;

        /// <summary>
        /// Starts at -1 so a cache built without an initial value is stale on its first read.
        /// </summary>
        private int _lastFrameValueGenerated = -1;
    }


    public sealed class FrameCache<T> : FrameCache // cannot be a subclass of MonoBehaviour, as Unity does not support generic MonoBehaviours
    {
        public T Value
        {
            get
            {
                if (!Stale) return _value;

                // Runs only when the value is read, so frames with no reads never call the
                // generator.
                _value = _generatorFunction();
                OnValueGenerated();
                return _value;
            }
        }

        public T GetValue() => Value;

        public FrameCache(Func<T> generatorFunction)
        {
            _generatorFunction = generatorFunction;
        }

        /// <summary>
        /// The initial value counts as generated this frame, so the generator first runs on a later
        /// frame.
        /// </summary>
        public FrameCache(Func<T> generatorFunction, T initialValue)
        {
            _generatorFunction = generatorFunction;
            _value = initialValue;
            OnValueGenerated();
        }

        public override bool Equals(object o)
        {
            FrameCache<T> other = o as FrameCache<T>;
            if (other == null) return false;

            return Stale.Equals(other.Stale) && _generatorFunction.Equals(other._generatorFunction) && object.Equals(_value, other._value);
        }

        public override int GetHashCode()
        {
            const int prime = 17;
            // Hashes only the generator, so caches that compare equal also share a hash.
            return prime * _generatorFunction.GetHashCode();
        }


        private readonly Func<T> _generatorFunction;


        private T _value;


        public static implicit operator T(FrameCache<T> fc) => fc.Value;
    }
}
