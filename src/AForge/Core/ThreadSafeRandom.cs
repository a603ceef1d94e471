using System;
using System.Threading;

namespace AForge.Core
{
    /// <summary>
    /// A thread-safe subclass of <see cref="System.Random"/>.
    /// </summary>
    /// <remarks>
    /// The base class doesn't guarantee thread safety, so this class takes care of
    /// the necessary locking.
    /// </remarks>
    public sealed class ThreadSafeRandom : Random
    {
        #region private state
        /// <summary>
        /// The lock on this sync object is responsible for guarding against
        /// concurrent use of the base class methods.
        /// </summary>
        object sync = new object();
        #endregion
        /// <summary>
        /// <see cref="Random()"/>
        /// </summary>
        public ThreadSafeRandom()
            : base()
        {
        }
        /// <summary>
        /// <see cref="Random(int)"/>
        /// </summary>
        public ThreadSafeRandom(int seed)
            : base(seed)
        {
        }

        /// <summary>
        /// <para>Thread-safe override of <see cref="Random.Next()"/>.</para>
        /// <see cref="Random.Next()"/>
        /// </summary>
        public override int Next()
        {
            // Every override locks the same object, so calls from different threads are
            // serialized.
            lock (this.sync)
                return base.Next();
        }
        /// <summary>
        /// <para>Thread-safe override of <see cref="Random.Next(int)"/>.</para>
        /// <see cref="Random.Next(int)"/>
        /// </summary>
        public override int Next(int maxValue)
        {
            // The base range rules still apply, and an out-of-range argument throws inside the
            // lock.
            lock (this.sync)
                return base.Next(maxValue);
        }
        /// <summary>
        /// <para>Thread-safe override of <see cref="Random.Next(int, int)"/>.</para>
        /// <see cref="Random.Next(int, int)"/>
        /// </summary>
        public override int Next(int minValue, int maxValue)
        {
            // Result lies in [minValue, maxValue), so Next(80, 100) yields 80 to 99.
            lock (this.sync)
                return base.Next(minValue, maxValue);
        }
        /// <summary>
        /// <para>Thread-safe override of <see cref="Random.NextBytes(byte[])"/>.</para>
        /// <see cref="Random.NextBytes(byte[])"/>
        /// </summary>
        public override void NextBytes(byte[] buffer)
        {
            // The whole buffer is filled under one lock, so concurrent callers never interleave
            // bytes within a buffer.
            lock (this.sync)
                base.NextBytes(buffer);
        }
        /// <summary>
        /// <para>Thread-safe override of <see cref="Random.NextDouble()"/>.</para>
        /// <see cref="Random.NextDouble()"/>
        /// </summary>
        public override double NextDouble()
        {
            // Result lies in [0.0, 1.0).
            lock (this.sync)
                return base.NextDouble();
        }
    }
}
