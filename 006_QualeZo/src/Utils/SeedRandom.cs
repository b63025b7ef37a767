/*
 * Keeps one shared Random behind a lock, so threads can call Next concurrently.
 */
using System;

namespace QualeZo.Utils
{
    public static class SeedRandom
    {
        private static Random rng = new Random();

        public static int Next()
        {
            lock (rng)
            {
                return rng.Next();
            }
        }
    }
}
