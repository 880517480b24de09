/*
 * Shows queued notifications one at a time. The head of the queue becomes CurrentNotification, a
 * timer runs for its TimeToNotify, and on expiry that notification is dequeued and the next one is
 * shown. Nothing is shown until RegisterDisplayManager supplies a manager whose
 * CanDisplayNotifications is true. Changes to that flag arrive through a weak property
 * subscription: the current notification is cleared when display stops and publishing resumes when
 * display returns. Listeners watch CurrentNotification via PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;


namespace Snap.Core.Common
{
	public class UINotificationPublishingService : IUINotificationPublishingService, INotifyPropertyChanged
	{
		// Using a PCLTimer instead of a Timer, to get around various issues with the 
		// .NET Stardard Timer class, as well as using System.Threading.*
		private PCLTimer _dismissTimer;
		/// <summary>
		/// The shown notification stays at the head until its timer expires, so one cleared because
		/// display was disabled is shown again, with its full duration, once display resumes.
		/// </summary>
		private readonly Queue<UINotification> _queue = new Queue<UINotification>();
		private IDisposable _canDisplayNotificationSubscription;
		private IUINotificationDisplayManager _displayManager;
		private UINotification _currentNotification;

		public event PropertyChangedEventHandler PropertyChanged;

		public void Dispose()
		{
			_canDisplayNotificationSubscription?.Dispose();
			_canDisplayNotificationSubscription = null;

			_dismissTimer?.Dispose();
			_dismissTimer = null;
		}

		public void RegisterDisplayManager(IUINotificationDisplayManager manager)
		{
			if (manager == null)
			{
				return;
			}

			_displayManager = manager;
			_canDisplayNotificationSubscription = _displayManager
                .SafeWeakSubscribe<bool>(nameof(IUINotificationDisplayManager.CanDisplayNotifications), OnCanDisplayNotificationsChanged);
		}

		public UINotification CurrentNotification
		{
			get => _currentNotification;
			private set
			{
				// Reference comparison, since UINotification does not override Equals; assigning
				// the same instance again raises no event.
				if (Equals(_currentNotification, value))
				{
					return;
				}

				_currentNotification = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentNotification)));
			}
		}

		public void QueueNotification(UINotification notification)
		{
			lock (_queue)
			{
				_queue.Enqueue(notification);
			}

			MaybePublishNextNotification();
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}

		private void MaybePublishNextNotification()
		{
			// A notification already on screen blocks publishing; the next one starts only from
			// the timer callback after this is cleared.
			if (CurrentNotification != null)
			{
				return;
			}

			_dismissTimer?.Dispose();
			_dismissTimer = null;

			if (_displayManager == null)
			{
				return;
			}

			if (_displayManager.CanDisplayNotifications)
			{
				lock (_queue)
				{
					if (_queue.Any())
					{
						CurrentNotification = _queue.Peek();
						_dismissTimer = new PCLTimer(CurrentNotification.TimeToNotify,
							OnNotificationTimerExpired);
						_dismissTimer.Start();
					}
				}
			}
		}

		private void OnNotificationTimerExpired()
		{
			lock (_queue)
			{
				if (_queue.Any())
				{
					_queue.Dequeue();
				}
			}

			// Cleared before publishing again, since MaybePublishNextNotification returns early
			// while a notification is current.
			CurrentNotification = null;
			MaybePublishNextNotification();
		}

		private void OnCanDisplayNotificationsChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (!_displayManager.CanDisplayNotifications)
			{
				_dismissTimer?.Dispose();
				_dismissTimer = null;
				CurrentNotification = null;
				return;
			}

			MaybePublishNextNotification();
		}
	}
}
