using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using static PelteMex.Atom.InputMethodScanning;
using PelteMex.Common.AtlasTypes;
using PelteMex.Common.Utilities;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Process-wide singleton. Input goes to the injected interface when one is set, otherwise to
	/// the app interface. Injected screen items are kept here so they can be replayed into
	/// whichever input method becomes current.
	/// </summary>
	[RubiconObjectProxyable]
	public sealed class InputManager : IInputCommander, IDisposable
    {
		public event HotKeyChangedEventHandler HotKeyChanged;
		private static readonly InputManager instance = new InputManager();
		private IInputInterface _currentInterface = null;            // A user injected interface (ex: Proxy).  May be null
		private IInputInterface _appInterface;                      // A application driven interface that receives application events.  Never null
		private VirtualMainWindowHost _virtualMainWindowHost;       // The host that handles application driven events.
		
		/// <summary>
		/// The explicit static constructor keeps the type from being beforefieldinit. Setting
		/// AppMngr is itself a first access, so the instance is usually built while AppMngr is
		/// still null.
		/// </summary>
		static InputManager()
		{
		}
		
		private InputManager()
		{
			TryInitialization();
		}

		public static InputManager Instance => instance;

		/// <summary>
		/// Idempotent. It is retried on every InputInterface read because AppMngr may have been
		/// null when the singleton was constructed.
		/// </summary>
		private void TryInitialization()
		{
			if (_virtualMainWindowHost != null)
			{
				return;
			}

			if (AppMngr == null)
			{
				return;
			}

			_virtualMainWindowHost = new VirtualMainWindowHost(AppMngr);
			_appInterface = new InputInterface(_virtualMainWindowHost, new KeyboardStateTracker(), new MouseStateTracker(), null);

			// A new input method on the app interface triggers a replay of the injected screen
			// items.
			_appInterface.InputMethodChanged += HandleInputMethodChanged;
		}

        #region Class Data

        public static AppMngr AppMngr
        {
            get; set;
        }

        private Rectangle _bounds = new Rectangle( 0, 0, 0, 0 );
		private Size _Screen = new Size( 0, 0 );
		private bool _isVirtualScreenModelModal = false;
		#endregion

		#region Public Methods
		public IInputInterface GetInputInterface()
		{
			return this.InputInterface;
		}

		/// <summary>
		/// An injected interface always takes precedence. Setting it back to null falls back to the
		/// app interface.
		/// </summary>
		internal IInputInterface InputInterface
		{
			get
			{
				TryInitialization();

				if (_currentInterface != null)
				{
					return _currentInterface;
				}
				else
				{
					return _appInterface;
				}
			}

			set
			{
				_currentInterface = value;

				if (_currentInterface != null)
				{
					_currentInterface.InputMethodChanged += HandleInputMethodChanged;
				}
				// Replays the stored items into the now current interface's input method (the app
				// interface's after a null), so scan regions carry over across the switch.
				ReloadInjectedScreenModelItems();

				InputInterfaceChanged?.Invoke();
			}
		}

		public void Dispose()
		{
			this.HotKeyChanged = null;
		}

		public void SysButtonDown(SysButton e)
		{
			this.InputInterface?.SysButtonDown(e);
		}
		public void SysButtonUp(SysButton e)
		{
			this.InputInterface?.SysButtonUp(e);
		}

		public void ChangeHotKey(string key, HotkeySwitch hotkeySwitch)
		{
			this.HotKeyChanged?.Invoke(key, hotkeySwitch);
		}

		/// <summary>
		/// Keyed by externalId. This is the store that every reload replays from.
		/// </summary>
		private Dictionary<string, VirtualScreenModelItem> _virtualScreenItems = new Dictionary<string, VirtualScreenModelItem>();

		/// <summary>
		/// Reloads all virtual screen model items and expiration times
		/// </summary>
		public void ReloadInjectedScreenModelItems()
		{
			// The method is cleared before re-injecting so that items are not added twice.
			// Modality is applied before the items.
			if (this.InputInterface != null && this.InputInterface.CurrentInputMethod != null)
			{
				this.InputInterface?.CurrentInputMethod.ClearInjectedScreenModel();
				this.InputInterface.CurrentInputMethod.IsVirtualScreenModelModal = _isVirtualScreenModelModal;
				foreach (var item in _virtualScreenItems.Values)
				{
					this.InputInterface.CurrentInputMethod.InjectScreenModelItem(item);
				}
			}
		}

		/// <summary>
		/// Clears all virtual screen model items
		/// </summary>
		public void ClearInjectedScreenModel()
		{
			this.InputInterface?.CurrentInputMethod?.ClearInjectedScreenModel();
			_virtualScreenItems.Clear();
		}

		/// <summary>
		/// Injects a screen model item. This screen model item will be merged with the
		/// active screen model. The newly merged screen model will affect future scan behavior
		/// of the input method.
		/// </summary>
		/// <param name="x">X coordinate of top left corner of the item's bounding box</param>
		/// <param name="y">Y coordinate of top left corner of the item's bounding box</param>
		/// <param name="width">width of the item's bounding box</param>
		/// <param name="height">height of the item's bounding box</param>
		/// <param name="externalId">String ID corresponding to this screen model item</param>
		/// <param name="audioCue">Where applicable, a string containing wav or an xml playlist describing the audio cue to associate with this item</param>
		public VirtualScreenModelItem AddInjectedScreenModelItem(int x, int y, int width, int height, string externalId, string audioCue)
		{
			Rectangle bounds = new Rectangle(x, y, width, height);

			// A repeated externalId updates the stored item in place and returns it. It is not
			// injected a second time.
			if (_virtualScreenItems.ContainsKey(externalId))
			{
				//update the bounding box
				var existingItem = _virtualScreenItems[externalId];
				existingItem.BoundingBox = bounds;
				existingItem.AudioCue = audioCue;
				return existingItem;
			}

			var item = CreateInjectedScreenModelItem(x, y, width, height, externalId, audioCue);
			_virtualScreenItems.Add(externalId, item);
			this.InputInterface?.CurrentInputMethod?.InjectScreenModelItem(item);

			return item;
		}

		private VirtualScreenModelItem CreateInjectedScreenModelItem(int x, int y, int width, int height, string externalId, string audioCue)
		{
			Rectangle bounds = new Rectangle(x, y, width, height);

			// Environment.TickCount is in milliseconds since system start and wraps to negative
			// after about 24.9 days. Every injected and scan-menu item is flagged ModifierKey.
			return new VirtualScreenModelItem(bounds, Environment.TickCount, externalId, audioCue, ScreenModelItemFlags.ModifierKey);
		}

		/// <summary>
		/// Removes an injected screen model item
		/// </summary>
		/// <param name="externalId">String ID corresponding to this screen model item.  All like items will be removed</param>
		public void RemoveInjectedScreenModelItem(string externalId)
		{
			VirtualScreenModelItem item;
			if (_virtualScreenItems.TryGetValue(externalId, out item))
			{
				this.InputInterface?.CurrentInputMethod?.RemoveInjectedScreenModelItem(item);
				// The item was stored under its own ExternalId, so this removes the same entry
				// that was found.
				_virtualScreenItems.Remove(item.ExternalId);
			}
		}

		/// <summary>
		/// set to true if you want all remote items removed when the virtual screen model is injected into the real screen model
		/// </summary>
		/// <param name="isModal">truer for removing all remote items from real screen model</param>
		public void SetVirtualScreenModelModality(bool isModal)
		{
			// Stored so that a later reload applies the same modality to whatever input method is
			// current then.
			_isVirtualScreenModelModal = isModal;
			if (this.InputInterface != null && this.InputInterface.CurrentInputMethod != null)
			{
				this.InputInterface.CurrentInputMethod.IsVirtualScreenModelModal = isModal;
			}
		}
		#endregion
		#region Scan menu methods
		public event ShowScanMenuHandler ShowScanMenu;
		/// <summary>
		/// At most one item per ScanAction. These items are only stored and never injected into an
		/// input method here.
		/// </summary>
		private Dictionary<ScanAction, VirtualScreenModelItem> _scanMenuItems = new Dictionary<ScanAction, VirtualScreenModelItem>();

		public event InputInterfaceChangedHandler InputInterfaceChanged;
		public event Action<ScanAction> OnScanMenuAction;

		/// <summary>
		/// A null method is ignored because there is nothing to reload into.
		/// </summary>
		private void HandleInputMethodChanged(InputMethod method)
		{
			if (method != null)
			{
				ReloadInjectedScreenModelItems();
			}
		}
		/// <summary>
		/// Registers bounding boxes over the scan menu items
		/// </summary>
		/// <param name="action">action type (back, reset, cancel)</param>
		/// <param name="x">x-pos of the top left corner of the items bounding box</param>
		/// <param name="y">y-pos of the top left corner of the items bounding box</param>
		/// <param name="width">width of the items bounding box</param>
		/// <param name="height">height of the items bounding box</param>
		/// <param name="externalId">id assigned by the scan menu so responses can be matched back up</param>
		/// <param name="audioCue">audio cue path, xml or wav</param>
		public VirtualScreenModelItem RegisterScanMenuItem(ScanAction action, int x, int y, int width, int height, string externalId, string audioCue)
		{
            // A new item is created on every call, and it replaces any earlier item for the action
            // instead of updating it.
            VirtualScreenModelItem item = CreateInjectedScreenModelItem(x, y, width, height, externalId, audioCue);
			if (_scanMenuItems.ContainsKey(action))
			{
				_scanMenuItems[action] = item;
			}
			else
			{
				_scanMenuItems.Add(action, item);
			}
			return item;
		}

		public VirtualScreenModelItem GetScanMenuItem(ScanAction scanAction)
		{
			if (_scanMenuItems.ContainsKey(scanAction))
			{
				return _scanMenuItems[scanAction];
			}
			// An unregistered action gives null.
			return null;
		}

		/// <summary>
		/// Will off the scan menu on calling it when not on screen. If the scan menu is
		/// displayed while the scan menu calls this code it will simply turn the menu off
		/// </summary>
		/// <param name="showBack">show the back button if true</param>
		/// <param name="showReset">show the reset button if true</param>
		/// <param name="showCancel">show the cancel button if true</param>
		/// <param name="xPos">x position of the top left corner of the scan menu</param>
		/// <param name="yPos">y position of the top left corner of the scan menu</param>
		public void ToggleScanMenu(bool showBack, bool showReset, bool showCancel, int xPos, int yPos)
		{
			ShowScanMenu?.Invoke(showBack, showReset, showCancel, xPos, yPos);
		}

		/// <summary>
		/// Causes the scan menu to go back as if an input has selected the back button
		/// while scanning
		/// </summary>
		public void DoScanMenuBack()
		{
			OnScanMenuAction?.Invoke(ScanAction.Back);
		}

		/// <summary>
		/// Causes the scan menu to reset as if an input has selected the reset button
		/// while scanning
		/// </summary>
		public void DoScanMenuReset()
		{
			OnScanMenuAction?.Invoke(ScanAction.Reset);
		}

		/// <summary>
		/// Causes the scan menu to cancel as if the user has selected the cancel button
		/// while scanning
		/// </summary>
		public void DoScanMenuCancel()
		{
			OnScanMenuAction?.Invoke(ScanAction.Cancel);
		}
		#endregion

		#region Window Methods
		/// <summary>
		/// All four sizes must be positive. Positions may be zero or negative.
		/// </summary>
		public void SetWindowLayout(int screenWidth, int screenHeight, int width, int height, int xPos, int yPos)
		{
			if (screenWidth <= 0)
			{
				throw (new ArgumentException("Screen width must be greater than zero."));
			}
			if (screenHeight <= 0)
			{
				throw (new ArgumentException("Screen height must be greater than zero."));
			}
			if (width <= 0)
			{
				throw (new ArgumentException("Application window width must be greater than zero."));
			}
			if (height <= 0)
			{
				throw (new ArgumentException("Application window height must be greater than zero."));
			}

			// The previous values are kept so they can be compared after the overwrite.
			var screenSize = _Screen;
			var bounds = _bounds;

			_Screen = new Size(screenWidth, screenHeight);
			_bounds = new Rectangle(xPos, yPos, width, height);

			// A screen-size change raises all three events even if the window itself did not move.
			// Otherwise only the changed parts are raised. For example, with the screen unchanged,
			// bounds going from 0,0,800,600 to 10,0,800,600 raise only OnPositionChanged.
			if (!screenSize.Equals(_Screen))
			{
				OnScreenSizeChanged?.Invoke(this, EventArgs.Empty);
				OnPositionChanged?.Invoke(this, EventArgs.Empty);
				OnSizeChanged?.Invoke (this, EventArgs.Empty);
			}
			else
			{
				if (!bounds.Location.Equals(_bounds.Location))
				{
					OnPositionChanged?.Invoke(this, EventArgs.Empty); 
				}
				if (!bounds.Size.Equals(_bounds.Size))
				{
					OnSizeChanged?.Invoke(this, EventArgs.Empty); 
				}
			}

			// Before initialization there is no host to resize. Drawing is suspended while the
			// host takes the window size, not the screen size.
			if (_virtualMainWindowHost != null)
			{
				using (_virtualMainWindowHost.MainWindow.DoSuspendDrawing(true))
				{
					_virtualMainWindowHost.OnSizeChange(new Size(width, height));
				}
			}
		}

		public event EventHandler OnSizeChanged;
		public event EventHandler OnPositionChanged;
		public event EventHandler OnScreenSizeChanged;

		public Rectangle Bounds
		{
			get
			{
				return _bounds;
			}
		}

		public Size ScreenSize
		{
			get
			{
				return _Screen;
			}
		}
		#endregion
		#region Eye Tracker Methods
		// eye tracking state methods
		public bool HasEyeTracker()
		{
			return false;
		}
		public void PauseEyeTracker(bool paused)
		{
		}
		public void ShowCalibration()
		{
		}
		public void ShowTrackStatus()
		{
		}

		public EyeTrackingSettings EyeTrackingSettings()
		{
			return PelteMex.Rubicon.Input.EyeTrackingSettings.Factory();
		}
		#endregion
		public void ReloadSettings()
		{
			// Both interfaces are reloaded because either one may be current now or become current
			// later.
			_appInterface?.CurrentInputMethod?.ReloadSettings();
			_currentInterface?.CurrentInputMethod?.ReloadSettings();
		}
		public void SetVirtualWindowInputMethod(InputMethodType inputType)
		{
			// Before initialization the input type is ignored and not stored.
			if (_virtualMainWindowHost == null)
			{
				return;
			}

			_virtualMainWindowHost.InputType = inputType;
		}
	}
}
