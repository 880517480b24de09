/*
 * Holds one record mapped to a SQLite table with an auto-incremented key, storing bit flags and
 * the UTC time of the last review prompt. Each setter compares before storing and raises
 * PropertyChanged only on a real change, with the property name supplied by CallerMemberName.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite.Net.Attributes;
using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
	public class Breadcrumbs : INotifyPropertyChanged
    {
        private int _id;

		private BreadcrumbFlags _flags;

		private DateTime _lastReviewPromptUtc;

		public Breadcrumbs ()
		{
			DateTime minValue = DateTime.MinValue;
			// Starts from DateTime.MinValue so a record that has never shown a prompt holds the
			// earliest possible time.
			this._lastReviewPromptUtc = minValue.ToUniversalTime ();
		}

        #region Properties
		[PrimaryKey]
		[AutoIncrement]
		public int Id {
            get => this._id;
            private set
            {
                if (this._id == value)
                {
                    return;
                }
                _id = value;
                OnPropertyChanged();
            }
        }

		public BreadcrumbFlags Flags {
			get => this._flags;
			set {
				if (this._flags == value) {
					return;
				}
				this._flags = value;
				this.OnPropertyChanged();
			}
		}

		public DateTime LastReviewPromptUtc {
			get => this._lastReviewPromptUtc;
			set {
				// DateTime.Equals compares ticks only and ignores Kind, so values with equal ticks
				// but a different Kind count as unchanged and raise no event.
				if (DateTime.Equals (this._lastReviewPromptUtc, value)) {
					return;
				}
				this._lastReviewPromptUtc = value;
				this.OnPropertyChanged ();
			}
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged ([CallerMemberName] string propertyName = null)
		{
			this.OnPropertyChanged (new PropertyChangedEventArgs (propertyName));
		}

		protected virtual void OnPropertyChanged (PropertyChangedEventArgs eventArgs)
		{
			// The null-conditional call skips raising when nothing is subscribed.
			this.PropertyChanged?.Invoke (this, eventArgs);
		}
	}
}
