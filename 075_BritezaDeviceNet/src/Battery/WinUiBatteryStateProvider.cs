/*
 * Supplies battery state from the Windows App SDK PowerManager as a cached IBatteryState snapshot.
 * Reading CurrentState takes a new sample when there is no snapshot yet or the last one is older
 * than five minutes. While BatteryStateChanged has subscribers, three PowerManager change events
 * are hooked. Each of them rebuilds the snapshot and raises the event with it.
 */
using Microsoft.Windows.System.Power;
using System;
using Briteza.Device.Battery;
using BatteryStatus = Microsoft.Windows.System.Power.BatteryStatus;
using DeviceBatteryStatus = Briteza.Device.Battery.BatteryStatus;

namespace Briteza.Device.Net.Battery;

public class WinUiBatteryStateProvider : IBatteryStateProvider, IDisposable
{
	private static readonly TimeSpan StateLifetime = TimeSpan.FromMinutes(5d);
	private WinUiBatteryState? _currentState;

	private event EventHandler<IBatteryState>? _batteryStateChanged;

	public IBatteryState? CurrentState
	{
		get
		{
			// A snapshot taken at 10:00 is still returned at 10:04, but at 10:06 it is replaced by
			// a fresh read.
			if (_currentState is null || DateTime.Now - _currentState.SampleTime > StateLifetime)
			{
				_currentState = CreateBatteryState();
			}

			return _currentState;
		}
	}

	/// <summary>
	/// Battery status changed event
	/// </summary>
	/// <remarks>
	/// Platform-specific providers can capture lifecycle events to update the internal state
	/// a bit faster before the value changes.
	/// </remarks>
	public event EventHandler<IBatteryState>? BatteryStateChanged
	{
		add
		{
			// Checked before adding, so the PowerManager handlers are attached only on the change
			// from zero subscribers to one.
			bool firstSubscriber = _batteryStateChanged is null;
			_batteryStateChanged += value;

			if (firstSubscriber)
			{
				PowerManager.BatteryStatusChanged += OnPowerManagerBatteryStatusChanged;
				PowerManager.RemainingDischargeTimeChanged += OnPowerManagerRemainingDischargeTimeChanged;
				PowerManager.RemainingChargePercentChanged += OnPowerManagerRemainingChargePercentChanged;
			}
		}
		remove
		{
			_batteryStateChanged -= value;

			// The delegate becomes null once the last handler is removed, and the PowerManager
			// handlers are detached at that point.
			if (_batteryStateChanged is null)
			{
				PowerManager.BatteryStatusChanged -= OnPowerManagerBatteryStatusChanged;
				PowerManager.RemainingDischargeTimeChanged -= OnPowerManagerRemainingDischargeTimeChanged;
				PowerManager.RemainingChargePercentChanged -= OnPowerManagerRemainingChargePercentChanged;
			}
		}
	}

	public void Dispose()
	{
		if (_batteryStateChanged is not null)
		{
			PowerManager.BatteryStatusChanged -= OnPowerManagerBatteryStatusChanged;
			PowerManager.RemainingDischargeTimeChanged -= OnPowerManagerRemainingDischargeTimeChanged;
			PowerManager.RemainingChargePercentChanged -= OnPowerManagerRemainingChargePercentChanged;
		}
	}

	private void OnPowerManagerBatteryStatusChanged(object? sender, object e) => UpdateCurrentState();
	private void OnPowerManagerRemainingDischargeTimeChanged(object? sender, object e) => UpdateCurrentState();
	private void OnPowerManagerRemainingChargePercentChanged(object? sender, object e) => UpdateCurrentState();

	private void UpdateCurrentState()
	{
		// Pushed updates also refresh the cache, so CurrentState callers see the new values and
		// the five-minute lifetime starts again.
		_currentState = CreateBatteryState();
		_batteryStateChanged?.Invoke(this, _currentState);
	}

	private static WinUiBatteryState CreateBatteryState()
	{
		// Each property is read on its own. A read that throws yields NotPresent, 0 or zero time,
		// which later appear as NoBattery and a null remaining time.
		var status = TryGetValue(() => PowerManager.BatteryStatus, BatteryStatus.NotPresent);
		int chargePercentage = TryGetValue(() => PowerManager.RemainingChargePercent, 0);
		TimeSpan dischargeTime = TryGetValue(() => PowerManager.RemainingDischargeTime, TimeSpan.FromMinutes(0));

		// A remaining time of 0 minutes or less becomes null, and 90.4 minutes becomes 90.
		return new WinUiBatteryState
		{
			SampleTime = DateTime.Now,
			BatteryPercentage = chargePercentage,
			BatteryRemainingMinutes = dischargeTime.TotalMinutes <= 0
				? null
				: (int?)Math.Round(dischargeTime.TotalMinutes),
			Status = ToDeviceStatus(status)
		};
	}

	/// <summary>
	/// Any status other than the four listed maps to Unknown.
	/// </summary>
	private static DeviceBatteryStatus ToDeviceStatus(BatteryStatus status) =>
		status switch
		{
			BatteryStatus.NotPresent => DeviceBatteryStatus.NoBattery,
			BatteryStatus.Idle => DeviceBatteryStatus.Idle,
			BatteryStatus.Discharging => DeviceBatteryStatus.Discharging,
			BatteryStatus.Charging => DeviceBatteryStatus.Charging,
			_ => DeviceBatteryStatus.Unknown,
		};

	/// <summary>
	/// Catches any exception thrown by the getter and returns the supplied fallback in its place.
	/// </summary>
	private static T TryGetValue<T>(Func<T> propGetter, T defaultValue)
	{
		try
		{
			return propGetter();
		}
		catch (Exception)
		{
			return defaultValue;
		}
	}

	private class WinUiBatteryState : IBatteryState
	{
		public DateTime SampleTime { get; set; }
		public float BatteryPercentage { get; set; }
		public int? BatteryRemainingMinutes { get; set; }
		public DeviceBatteryStatus Status { get; set; }
	}
}
