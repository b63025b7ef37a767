/*
 * A resource dictionary whose Source setter reuses an already loaded dictionary. The first
 * instance to load a Uri on a thread registers itself in a static weak cache, and later instances
 * on that thread merge that live dictionary instead of loading the source again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace IxdeLia.Wpf.Common.ResourceDictionary
{
    public class CachedResourceDictionary : System.Windows.ResourceDictionary
    {
        private static readonly Dictionary<Tuple<Uri, int>, WeakReference> cache = new Dictionary<Tuple<Uri, int>, WeakReference>();

        private Uri source;
        public new Uri Source
        {
            get
            {
                return source;
            }

            set
            {
                source = value;
                // The key includes the thread as well as the Uri because WPF objects are bound to
                // the thread that created them.
                var key = new Tuple<Uri, int>(value, Dispatcher.CurrentDispatcher.Thread.ManagedThreadId);
                // The cache is shared by every UI thread, so it is read and written under a lock.
                lock (cache)
                {
                    if (!cache.ContainsKey(key))
                        AddToCache(key);
                    else
                    {
                        var wr = cache[key];
                        // The reference is weak, so a dictionary that nothing else uses can be
                        // collected; a dead entry causes a fresh load.
                        if (wr != null && wr.IsAlive)
                            MergedDictionaries.Add((System.Windows.ResourceDictionary)wr.Target);
                        else
                            AddToCache(key);
                    }
                }
            }
        }

        private void AddToCache(Tuple<Uri, int> key)
        {
            base.Source = source;
            // The stale entry is removed first because Dictionary.Add throws on an existing key.
            if (cache.ContainsKey(key))
                cache.Remove(key);
            cache.Add(key, new WeakReference(this, false));
        }
    }
}
