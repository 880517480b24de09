/*
 * Shares composition visuals among callers that ask for the same key at the same frame size. Get
 * hands out the source visual on first request and later returns redirect-based reference visuals
 * of it. Three dictionaries track state: live sources by bucket, released sources that still have
 * references, and each source's set of references. A source is only disposed when both it and all
 * its references have been released. Changing a frame invalidates the shared link so the changed
 * visual gets its own copy. Sources and references call back into their owning cache on Dispose
 * and Invalidate, so they must be created with that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Composition;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common;

public abstract class CompositionVisualCache
{
    /// <summary>
    /// Sources whose owner released them while references still point at them; Get can revive them.
    /// </summary>
    private readonly Dictionary<string, ISourceVisual> _cache;
    /// <summary>
    /// Outstanding references per source; an entry exists only once a reference has been made.
    /// </summary>
    private readonly Dictionary<ISourceVisual, HashSet<IReferenceVisual>> _lookup;
    /// <summary>
    /// Live sources by bucket string; a hit here means the next caller gets a reference, not the
    /// source.
    /// </summary>
    private readonly Dictionary<string, ISourceVisual> _visuals;

    protected CompositionVisualCache()
    {
        _visuals = new Dictionary<string, ISourceVisual>();
        _cache = new Dictionary<string, ISourceVisual>();
        _lookup = new Dictionary<ISourceVisual, HashSet<IReferenceVisual>>();
    }

    protected abstract ISourceVisual CreateSourceVisual(string key, Func<ICompositionVisual> factory);
    protected abstract IReferenceVisual CreateReferenceVisual(BritezaRect frame, ISourceVisual source);

    public ICompositionVisual Get(BritezaRect frame, string key, Func<ICompositionVisual> factory)
    {
        // Width and height are rounded to two decimals, so a 100x50.5 frame with key "a" gives
        // "100.00x50.50:a" and near-equal sizes share a bucket.
        var bucket = $"{frame.Width:0.00}x{frame.Height:0.00}:{key}";
        
        if (_visuals.TryGetValue(bucket, out var source)) return MakeReference(frame, source);
        // A released source that still has references is handed back as the live source and its
        // opacity is reset to 1.
        if (_cache.TryGetValue(bucket, out source)) 
        {
            _cache.Remove(bucket);
            _visuals[bucket] = source;
            source.Visual.Opacity = 1;
            return source;
        }
        
        // Cache miss: the first caller receives the new source itself.
        source = CreateSourceVisual(bucket, factory);
        _visuals[bucket] = source;
        
        return source;
    }

    /// <summary>
    /// If references exist, the source moves to _cache instead of being cleaned up, and is disposed
    /// later when its last reference goes; with an empty set, or when it was never referenced,
    /// cleanup runs at once.
    /// </summary>
    private void ReleaseSource(ISourceVisual source, Action cleanup)
    {
        if (_lookup.TryGetValue(source, out var set))
        {
            _visuals.Remove(source.Key);
            
            if (set.Count is 0)
            {
                _lookup.Remove(source);
                
                cleanup?.Invoke();
            }
            else
            {
                _cache[source.Key] = source;
            }
        }
        else
        {
            // The identity check keeps another source with the same key from being removed from
            // the live table.
            if (_visuals.TryGetValue(source.Key, out var live) && ReferenceEquals(live, source))
                _visuals.Remove(source.Key);
            
            cleanup?.Invoke();
        }
    }

    private void ReleaseReference(IReferenceVisual reference, Action cleanup)
    {
        ReleaseReference(reference, cleanup, true);
    }

    /// <summary>
    /// Cleanup runs only if the reference was still registered, so repeated releases do nothing.
    /// When the last reference leaves a source that sits in _cache, that source is disposed here.
    /// </summary>
    private void ReleaseReference(IReferenceVisual reference, Action cleanup, bool allowCacheCleanup)
    {
        var source = reference.Source;
        
        if (_lookup.TryGetValue(source, out var set))
        {
            if (set.Remove(reference))
            {
                cleanup?.Invoke();
            }

            if (allowCacheCleanup && set.Count is 0)
            {
                if (_cache.ContainsKey(source.Key))
                {
                    _cache.Remove(source.Key);
                    source.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Iterates over a copy because each reference's Invalidate removes it from this same set.
    /// </summary>
    private void InvalidateSource(ISourceVisual source)
    {
        if (_lookup.TryGetValue(source, out var set))
        {
            foreach (var reference in set.ToList())
            {
                reference.Invalidate();
            }
        }
    }

    /// <summary>
    /// Passing false keeps a cached source alive even when this was its last reference.
    /// </summary>
    private void InvalidateReference(IReferenceVisual reference, Action callback)
    {
        ReleaseReference(reference, callback, false);
    }

    /// <summary>
    /// The reference set is created lazily on the first reference to a source.
    /// </summary>
    private IReferenceVisual MakeReference(BritezaRect frame, ISourceVisual source)
    {
        if (!_lookup.TryGetValue(source, out var set))
        {
            set = new HashSet<IReferenceVisual>();
            _lookup[source] = set;
        }
        
        var reference = CreateReferenceVisual(frame, source);
        
        set.Add(reference);
        
        return reference;
    }

    /// <summary>
    /// Wraps the origin visual that references redirect to; the owner cache decides whether
    /// disposal happens now or later.
    /// </summary>
    public abstract class BaseSourceVisual : ISourceVisual
    {
        private readonly CompositionVisualCache _owner;
        private ICompositionVisual _origin;

        protected BaseSourceVisual(CompositionVisualCache owner, string key, ICompositionVisual origin)
        {
            _owner = owner;
            Key = key;
            _origin = origin;
        }

        public string Key { get; }

        public ICompositionVisual Origin => _origin;

        public Visual Visual => _origin.Visual;

        public BritezaRect Frame
        {
            get => Origin.Frame;
            set
            {
                // Detaches all references and drops this source from the cache before changing its
                // frame, so existing references don't silently follow the new size.
                if (!Frame.Equals(value))
                {
                    Invalidate(() =>
                    {
                        Origin.Frame = value;
                    });
                }
            }
        }

        /// <summary>
        /// References are invalidated first, which empties the set, so the following release
        /// removes the source from the cache without disposing it.
        /// </summary>
        public void Invalidate()
        {
            _owner.InvalidateSource(this);
            _owner.ReleaseSource(this, null);
        }

        /// <summary>
        /// The cleanup may be deferred: with live references the source is moved to _cache and
        /// disposed when the last reference is released.
        /// </summary>
        public void Dispose()
        {
            _owner.ReleaseSource(this, () =>
            {
                DoDispose();
                DisposeBase();
            });
        }

        protected void Invalidate(Action callback)
        {
            Invalidate();
            callback?.Invoke();
        }
        
        protected abstract void DoDispose();

        private void DisposeBase()
        {
            _origin?.Dispose();
            _origin = null;
        }
    }

    /// <summary>
    /// Mirrors a source through a RedirectVisual until invalidated, then switches to its own
    /// override visual from CreateOverrideVisual.
    /// </summary>
    public abstract class BaseReferenceVisual : IReferenceVisual
    {
        private readonly CompositionVisualCache _owner;
        private GeometricPathVisual? _debugVisual;
        private ICompositionVisual? _override;
        private RedirectVisual _reference;

        protected BaseReferenceVisual(CompositionVisualCache owner, BritezaRect frame, ISourceVisual source)
        {
            _owner = owner;

            Source = source;
            _reference = source.Visual.Compositor.CreateRedirectVisual(Source.Visual)!;
            _reference.SetFrame(frame);
        }

        /// <summary>
        /// Falls back to the shared source while no override exists.
        /// </summary>
        protected ICompositionVisual Instance => _override ?? Source;

        public ISourceVisual Source { get; }

        public RedirectVisual Reference => _reference;

        public Visual Visual => _override?.Visual ?? _reference;

        public BritezaRect Frame
        {
            get => _override?.Frame ?? _reference.GetFrame();
            set
            {
                if (!Frame.Equals(value))
                {
                    // After invalidation Instance is the new override, so the frame goes to this
                    // reference's own copy; if no override was produced it goes to the shared
                    // source.
                    Invalidate(() =>
                    {
                        Instance.Frame = value;
                    });
                }
            }
        }

        public void Invalidate()
        {
            // Runs InvalidateBase only if this reference was still registered with its source.
            _owner.InvalidateReference(this, InvalidateBase);
        }

        public void Dispose()
        {
            // The cleanup runs only while still registered; an invalidated reference is not, so
            // its override is disposed by the check below instead. DisposeBase clears the
            // override, so the two paths never both run.
            _owner.ReleaseReference(this, () =>
            {
                DoDispose();
                DisposeBase();
            });

            if (_override is not null)
            {
                DoDispose();
                DisposeBase();
            }
        }

        protected void Invalidate(Action callback)
        {
            Invalidate();
            callback?.Invoke();
        }

        /// <summary>
        /// Swaps the redirect for an override visual at the same position among its parent's
        /// children.
        /// </summary>
        private void InvalidateBase()
        {
            if (_override is not null) return;

            var instance = CreateOverrideVisual();
            if (instance is null) return;
            
            var parent = _reference.Parent;
            Visual? above = null;
            
            if (parent is not null)
            {
                // Finds the child enumerated just before the redirect so the replacement can be
                // inserted above it; with no such child it goes to the bottom.
                if (parent.Children.Count > 1)
                {
                    foreach (var child in parent.Children)
                    {
                        if (child == _reference) break;

                        above = child;
                    }
                }

                parent.Children.Remove(_reference);
            }
            
            // DisposeBase also clears _override, so the new instance must be assigned afterwards.
            DisposeBase();

            if (parent is not null)
            {
                if (above == null)
                {
                    parent.Children.InsertAtBottom(instance.Visual);
                }
                else
                {
                    parent.Children.InsertAbove(instance.Visual, above);
                }
            }

            _override = instance;
        }

        private void DisposeBase()
        {
            // Already null after an invalidation.
            if (_reference is not null)
            {
                _reference.Children.RemoveAll();
                _reference.Dispose();
                _reference = null!;
            }

            _override?.Dispose();
            _override = null;

            _debugVisual?.Dispose();
            _debugVisual = null;
        }

        /// <summary>
        /// Overlays a 50x50 black text path on the redirect visual showing a counter kept in the
        /// source visual's "refcount" scalar property.
        /// </summary>
        private void AddDebugVisual()
        {
            var compositor = Reference.Compositor;

            _debugVisual = new GeometricPathVisual(compositor, () =>
            {
                var format = new Microsoft.Graphics.Canvas.Text.CanvasTextFormat
                {
                    FontSize = 14,
                    FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                    HorizontalAlignment = Microsoft.Graphics.Canvas.Text.CanvasHorizontalAlignment.Center,
                    VerticalAlignment = Microsoft.Graphics.Canvas.Text.CanvasVerticalAlignment.Center
                };
                
                var refcount = 0;
                // The counter is read, incremented and written back each time the path is built.
                if (Source.Visual.Properties.TryGetScalar("refcount", out var count) is
                    CompositionGetValueStatus.Succeeded)
                {
                    refcount = (int)count;
                }

                refcount++;
                
                Source.Visual.Properties.InsertScalar("refcount", refcount);
                
                using var geometry = Microsoft.Graphics.Canvas.Geometry.CanvasGeometry.CreateText(
                    new Microsoft.Graphics.Canvas.Text.CanvasTextLayout(
                        Microsoft.Graphics.Canvas.CanvasDevice.GetSharedDevice(),
                        $"{refcount}",
                        format,
                        50,
                        50));
                
                return new CompositionPath(geometry);
            });
            
            _debugVisual.Frame = new BritezaRect(0, 0, 50, 50);
            _debugVisual.Shape.FillBrush = compositor.CreateColorBrush(Microsoft.UI.Colors.Black);
            
            Reference.Children.InsertAtTop(_debugVisual.Visual);
        }

        protected abstract ICompositionVisual? CreateOverrideVisual();
        
        protected abstract void DoDispose();
    }

    public abstract class BaseSourceVisual<TVisual> : BaseSourceVisual
        where TVisual : ICompositionVisual
    {
        protected BaseSourceVisual(CompositionVisualCache cache, string key, TVisual origin)
            : base(cache, key, origin)
        {
        }
        
        /// <summary>
        /// Typed view of the origin; the cast relies on the constructor having received a TVisual.
        /// </summary>
        public new TVisual Origin => (TVisual) base.Origin;
    }

    public abstract class BaseReferenceVisual<TVisual> : BaseReferenceVisual
        where TVisual : ICompositionVisual
    {
        protected BaseReferenceVisual(CompositionVisualCache cache, BritezaRect frame, ISourceVisual source)
            : base(cache, frame, source)
        {
        }
        
        protected new TVisual Instance => (TVisual) base.Instance;

        /// <summary>
        /// Sealed so derived types only supply a typed instance through CreateInstance.
        /// </summary>
        protected sealed override ICompositionVisual CreateOverrideVisual()
        {
            return CreateInstance();
        }

        protected abstract TVisual CreateInstance();
    }
}

/// <summary>
/// Typed layer over the cache that converts between ICompositionVisual and the concrete visual,
/// source and reference types.
/// </summary>
public abstract class CompositionVisualCache<TVisual, TSource, TReference> : CompositionVisualCache
    where TVisual : ICompositionVisual
    where TSource : ISourceVisual
    where TReference : IReferenceVisual
{
    protected abstract TSource CreateSource(string key, TVisual origin);
    protected abstract TReference CreateReference(BritezaRect frame, TSource source);
    
    public TVisual Get(BritezaRect frame, string key, Func<TVisual> factory)
    {
        // base.Get returns either the source or a reference, so both must be TVisual for this cast
        // to succeed.
        return (TVisual) base.Get(frame, key, () => factory());
    }
    
    protected sealed override ISourceVisual CreateSourceVisual(string key, Func<ICompositionVisual> factory)
    {
        return CreateSource(key, (TVisual) factory());
    }

    protected sealed override IReferenceVisual CreateReferenceVisual(BritezaRect frame, ISourceVisual source)
    {
        return CreateReference(frame, (TSource) source);
    }
}
