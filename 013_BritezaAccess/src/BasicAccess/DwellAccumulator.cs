/*
 * Tracks per-region dwell time that builds up while the pointer stays in a region and decays after
 * it leaves. UpdateDwellTime adds a finished dwell span to a region's total.
 * GetAccumulatedDwellTimeInMilliseconds reads that total, first subtracting the time since
 * leaving. All work runs under one lock around a shared dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.Access.BasicAccess
{
    internal class DwellAccumulator
    {
        private readonly object _dictionaryLock = new object();

        private readonly Dictionary<int, DwellAccumulation> _dwellAccumulations = new Dictionary<int, DwellAccumulation>();


        public void UpdateDwellTime(int regionId, DateTime lastDwellStart)
        {
            lock (_dictionaryLock)
            {
                var now = DateTime.UtcNow;
                // A region with no entry records nothing; entries are only created by
                // GetAccumulatedDwellTimeInMilliseconds, so that call must come before updates
                // count.
                var accumulation = GetDwellAccumulation(regionId);
                if (accumulation != null)
                {
                    accumulation.AccumulatedTime += now - lastDwellStart;
                    accumulation.LeaveTime = now;
                }
            }
        }

        public double GetAccumulatedDwellTimeInMilliseconds(int regionId)
        {
            lock (_dictionaryLock)
            {
                // Cleanup runs before the lookup, so a fully decayed region is dropped here and
                // then re-added below with zero.
                CleanDwellTimeAccumulations();
                var now = DateTime.UtcNow;
                var accumulation = GetDwellAccumulation(regionId);
                if (accumulation == null)
                {
                    accumulation = new DwellAccumulation();
                    // The new zero entry gives later UpdateDwellTime calls a place to add time.
                    _dwellAccumulations.Add(regionId, accumulation);
                }
                else if (accumulation.LeaveTime.HasValue)
                {
                    // The decay is written back to the stored total; for example, 800 ms
                    // accumulated and left 300 ms ago leaves 500 ms stored and returned.
                    accumulation.AccumulatedTime -= now - accumulation.LeaveTime.Value;
                }
                return Math.Max(accumulation.AccumulatedTime.TotalMilliseconds, 0);
            }
        }

        public void Clear()
        {
            lock (_dictionaryLock)
            {
                _dwellAccumulations.Clear();
            }
        }

        public void Remove(int regionId)
        {
            lock (_dictionaryLock)
            {
                _dwellAccumulations.Remove(regionId);
            }
        }

        private void CleanDwellTimeAccumulations()
        {
            var keysToRemove = _dwellAccumulations.Where(kvp =>
            {
                var accumulation = kvp.Value.AccumulatedTime;
                var leaveTimeDifference = DateTime.UtcNow - kvp.Value.LeaveTime;
                // The lifted subtraction is null when LeaveTime is unset, so entries never left
                // are kept; otherwise an entry goes once the time since leaving exceeds its total.
                return leaveTimeDifference != null && accumulation < leaveTimeDifference;
            }).Select(kvp => kvp.Key).ToList();

            foreach (var key in keysToRemove)
            {
                _dwellAccumulations.Remove(key);
            }
        }

        private DwellAccumulation GetDwellAccumulation(int regionId)
        {
            _dwellAccumulations.TryGetValue(regionId, out var result);
            return result;
        }

        private class DwellAccumulation
        {

            public DwellAccumulation()
            {
                AccumulatedTime = TimeSpan.Zero;
            }

            public TimeSpan AccumulatedTime { get; set; }

            public DateTime? LeaveTime { get; set; }

        }
    }
}
