using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Locale
{
	/// <summary>
	/// Process-wide localizer created lazily through Instance; it keeps Strings.Culture and the UI
	/// culture aligned with the chosen locale.
	/// </summary>
	public class Localizer
	{
		/// <summary>
		/// Event args for locale changed event
		/// </summary>
		public class LocaleChangedEventArgs : EventArgs
		{
			/// <summary>
			/// Old locale
			/// </summary>
			public string OldLocale { get; set; }

			/// <summary>
			/// New locale
			/// </summary>
			public string NewLocale { get; set; }
		}

		/// <summary>
		/// Localized text provider.  Wraps the Localizer providing static-access to
		/// localized strings
		/// </summary>
		public class LocaleChangedWeakSubscription : IDisposable
		{
			/// <summary>
			/// Constructor.  Uses the current Localizer
			/// </summary>
			/// <param name="eventHandler">   Event handler. </param>
			public LocaleChangedWeakSubscription(EventHandler<LocaleChangedEventArgs> eventHandler)
				: this(Instance, eventHandler)
			{ }

			/// <summary>
			/// Constructor.  Uses the passed localizer
			/// </summary>
			/// <param name="localizer">   Localizer </param>
			/// <param name="eventHandler">   Event handler. </param>
			public LocaleChangedWeakSubscription(Localizer localizer, EventHandler<LocaleChangedEventArgs> eventHandler)
			{
				_subscription = new(localizer, nameof(Localizer.LocaleChanged), eventHandler);
			}

			/// <inheritdoc />
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			private void Dispose(bool disposing)
			{
				if (disposing)
				{
					_subscription.Dispose();
				}
			}

			private readonly WeakEventSubscription<Localizer, LocaleChangedEventArgs> _subscription;
		}

		private Localizer(ILocaleProvider localeProvider)
		{
			_localeProvider = localeProvider;
			_appLocales = _localeProvider.AppSupportedLocales;
			// Forces the system locale without raising LocaleChanged, since no subscriber can
			// exist while the constructor is running.
			ResetLocale(false);
		}

		/// <summary>
		/// The locale provider is resolved from the container on first use, so the container must
		/// be set up before anything localizes text.
		/// </summary>
		public static Localizer Instance => _instance ??= new Localizer(CoreIoc.Provider.Resolve<ILocaleProvider>());

		public CultureInfo CurrentLocale
		{
			get => Strings.Culture;
			set => SetLocale(value, false);
		}

		public string DefaultLocaleName => _defaultLocaleName;

		public bool IsDefaultLocale()
		{
			// Compares against the system locale name, not the closest supported culture actually
			// applied, so this can be false right after ResetLocale.
			return CurrentLocale.Name.Equals(_defaultLocaleName, StringComparison.OrdinalIgnoreCase);
		}

		public void ResetLocale(bool notify = true)
		{
			_defaultLocaleName = _localeProvider.SystemLocale;
			// force is true so the culture is reapplied even when the name already matches.
			SetLocale(new CultureInfo(_defaultLocaleName), true, notify);
		}

		public string Localize(string key, CultureInfo culture)
		{
			return Strings.ResourceManager.GetString(key, GetClosestExistingLocale(culture ?? CurrentLocale));
		}

		public bool TryLocalize(string key, out string localized)
		{
			// Unlike the overload below, this looks up the current culture without mapping it to
			// the closest supported locale.
			localized = Strings.ResourceManager.GetString(key, CurrentLocale);

			// A key that exists but holds an empty string counts as not found.
			return !string.IsNullOrEmpty(localized);
		}

		public bool TryLocalize(string key, CultureInfo culture, out string localized)
		{
			localized = Strings.ResourceManager.GetString(key, GetClosestExistingLocale(culture ?? CurrentLocale));

			return !string.IsNullOrEmpty(localized);
		}

		/// <summary>
		/// Get available app locales
		/// </summary>
		/// <returns> Locales supported by this application </returns>
		public IEnumerable<LanguageInfo> GetAppLocales()
		{
			return _appLocales.Select(l => new LanguageInfo(l, LanguageSupport.All));
		}

		private void SetLocale(CultureInfo newLocale, bool force, bool notify = true)
		{
			var oldCulture = Strings.Culture?.Name;
			if (force || !string.Equals(oldCulture, newLocale.Name, StringComparison.OrdinalIgnoreCase))
			{
				// The stored culture is the closest supported one, but the event reports the
				// requested name, so NewLocale can differ from CurrentLocale.Name.
				Strings.Culture = GetClosestExistingLocale(newLocale);
				// Keeps the UI culture in step, so code reading CurrentUICulture follows the same
				// locale.
				CultureInfo.CurrentUICulture = Strings.Culture;
				// fire event
				if (notify)
				{
					LocaleChanged?.Invoke(this, new LocaleChangedEventArgs { OldLocale = oldCulture, NewLocale = newLocale.Name });
				}
			}
		}

		private CultureInfo GetClosestExistingLocale(CultureInfo locale)
		{
			// Contains is an exact, case-sensitive match on the name, so "en-us" would not match
			// "en-US".
			if (_appLocales.Contains(locale.Name))
			{
				return locale;
			}

			// do some fuzzy logic to find match - ie if Australia is not supported fall back to English, etc
			var neutralLocale = locale.Name.GetNeutralLanguage();
			if (neutralLocale != null)
			{
				// The first supported locale with the same neutral language wins, so the order of
				// the app locale list decides the match.
				var match = _appLocales.FirstOrDefault(l => neutralLocale.Equals(l.GetNeutralLanguage(), StringComparison.Ordinal));
				locale = match != null ? new CultureInfo(match) : null;
			}
			else
			{
				locale = null;
			}

			if (locale == null)
			{
				// With no match, the culture already in use is kept, or en-US when none has been
				// set yet.
				locale = Strings.Culture ?? FallbackCulture;
			}

			return locale;
		}

		public event EventHandler<LocaleChangedEventArgs> LocaleChanged;

		private static readonly CultureInfo FallbackCulture = new CultureInfo("en-US");

		private static Localizer _instance;
		private readonly IReadOnlyList<string> _appLocales;
		private readonly ILocaleProvider _localeProvider;
		private string _defaultLocaleName;
	}
}
