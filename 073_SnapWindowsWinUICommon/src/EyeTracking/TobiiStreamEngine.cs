/*
 * Wraps the native stream engine library through P/Invoke to publish per-eye positions from the
 * first locally attached eye tracker. The constructor creates the API context, takes the first
 * enumerated device URL, creates the device with one license key and starts a background thread
 * that waits for and dispatches native callbacks. Adding the first EyePositionAvailable handler
 * reads the enabled eye and subscribes to gaze data, and removing the last handler unsubscribes.
 * Gaze callbacks therefore run on that background thread, and Dispose stops the thread before the
 * device and API are destroyed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.EyeTracking
{
	public class TobiiStreamEngineException : Exception
	{
		public TobiiStreamEngineException(int errorCode, string message)
			: base(message)
		{
			TobiiErrorCode = errorCode;
		}

		/// <summary>
		/// Holds the native error value as an int. The no-tracker and rejected-license cases report
		/// 0, because the underlying call itself returned NO_ERROR.
		/// </summary>
		public int TobiiErrorCode { get; }
	}

	public class TobiiStreamEngine : IDisposable
	{
		/// <summary>
		/// Kept in a field so the delegate handed to native code stays referenced for the object's
		/// lifetime. A delegate created inline at subscribe time could be garbage-collected while
		/// native code still holds its function pointer.
		/// </summary>
		private readonly tobii_gaze_data_callback_t _gazeDataCallback;
		/// <summary>
		/// Signalled by Dispose. The pump loop polls it with a zero timeout between waits.
		/// </summary>
		private readonly ManualResetEvent _streamEngineStopEvent;
		private readonly Thread _streamEngineThread;
		private readonly IntPtr _tobiiApi;
		private readonly IntPtr _tobiiDevice;

		/// <summary>
		/// Null before the first subscriber arrives and after the last one leaves. It is also null
		/// when the enabled eye could not be read, and then both eyes are reported as not enabled.
		/// </summary>
		private EnabledEye? _eyePositionEnabledEye;

		public TobiiStreamEngine(string license)
		{
			// Neither a custom allocator nor a custom log is supplied. The null log marshals as a
			// null pointer.
			var result = tobii_api_create(out _tobiiApi, IntPtr.Zero, null);

			if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
				throw new TobiiStreamEngineException((int)result, $"TobiiStreamEngine ctor - tobii_api_create error {result}");

			result = tobii_enumerate_local_device_urls(_tobiiApi, out var deviceUrls);

			// Zero URLs is treated as a failure even when enumeration succeeded. The API context
			// is released before throwing, so this failed constructor does not leave it allocated.
			if (result != tobii_error_t.TOBII_ERROR_NO_ERROR || deviceUrls.Count == 0)
			{
				tobii_api_destroy(_tobiiApi);

				_tobiiApi = IntPtr.Zero;

				if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
					throw new TobiiStreamEngineException((int)result, $"TobiiStreamEngine ctor - tobii_enumerate_local_device_urls error {result}");

				throw new TobiiStreamEngineException((int)result, "TobiiStreamEngine ctor - tobii_enumerate_local_device_urls error - No eye trackers attached");
			}

			var licenseValidationResult = new List<tobii_license_validation_result_t>();

			// When several trackers are attached, only deviceUrls[0] is used. The single license
			// string is wrapped in a one-element array.
			result = tobii_device_create_ex(_tobiiApi, deviceUrls[0], tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, [license], licenseValidationResult, out _tobiiDevice);

			// Exactly one validation result is expected for the one key. Any other count is
			// treated as tampered, so the check below rejects it.
			var licenseResult = licenseValidationResult.Count == 1 ? licenseValidationResult[0] : tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_TAMPERED;

			// Construction is rejected if either the API call failed or the license was not OK. In
			// the second case the device call may have succeeded.
			if (result != tobii_error_t.TOBII_ERROR_NO_ERROR || licenseResult != tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_OK)
			{
				tobii_api_destroy(_tobiiApi);

				_tobiiApi = IntPtr.Zero;

				if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
					throw new TobiiStreamEngineException((int)result, $"TobiiStreamEngine ctor - tobii_device_create_ex error {result}");

				throw new TobiiStreamEngineException((int)result, $"TobiiStreamEngine ctor - tobii_device_create_ex license invalid {licenseResult}");
			}

			_gazeDataCallback = OnGazeDataCallback;

			_streamEngineStopEvent = new ManualResetEvent(false);

			// Marked as a background thread so it does not keep the process alive. It starts
			// pumping straight away, before any handler has subscribed.
			_streamEngineThread = new Thread(StreamEngineThreadProc)
			{
				IsBackground = true
			};

			_streamEngineThread.Start();
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_api_create", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_api_create(out IntPtr api, IntPtr customAlloc, tobii_custom_log_t custom_log);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_api_destroy", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_api_destroy(IntPtr api);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_device_create_ex", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_device_create_ex_internal(IntPtr api, string url, tobii_field_of_use_t field_of_use, tobii_license_key_t[] license_keys, int license_count, [MarshalAs(UnmanagedType.LPArray)] tobii_license_validation_result_t[] licenseResults, out IntPtr device);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_device_destroy", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_device_destroy(IntPtr device);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_enumerate_local_device_urls", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_enumerate_local_device_urls_internal(IntPtr api, tobii_device_url_receiver_t receiverFunction, IntPtr userData);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_get_enabled_eye", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_get_enabled_eye(IntPtr device, out tobii_enabled_eye_t enabled_eye);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_wait_for_callbacks", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_wait_for_callbacks_internal(int device_count, IntPtr[] devices);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_device_process_callbacks", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_device_process_callbacks(IntPtr device);

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_gaze_data_subscribe", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_gaze_data_subscribe(IntPtr device, tobii_gaze_data_callback_t callback, IntPtr user_data = new IntPtr());

		[DllImport("tobii_stream_engine", EntryPoint = "tobii_gaze_data_unsubscribe", CallingConvention = CallingConvention.Cdecl)]
		private static extern tobii_error_t tobii_gaze_data_unsubscribe(IntPtr device);

		private event EyePositionAvailable _onEyePositionAvailable;

		/// <summary>
		/// The native gaze subscription is tied to having at least one handler. Only the first add
		/// subscribes and only the last remove unsubscribes, so adding a second handler does not
		/// subscribe again.
		/// </summary>
		public event EyePositionAvailable EyePositionAvailable
		{
			add
			{
				var isFirstSubscriber = _onEyePositionAvailable == null;

				_onEyePositionAvailable += value;

				if (isFirstSubscriber && _tobiiDevice != IntPtr.Zero)
				{
					// The enabled eye is read once per subscription, before data starts flowing,
					// so the callback sees a cached value from the first sample.
					_eyePositionEnabledEye = GetEnabledEye();

					tobii_gaze_data_subscribe(_tobiiDevice, _gazeDataCallback);
				}
			}
			remove
			{
				_onEyePositionAvailable -= value;

				if (_onEyePositionAvailable == null && _tobiiDevice != IntPtr.Zero)
				{
					tobii_gaze_data_unsubscribe(_tobiiDevice);

					_eyePositionEnabledEye = null;
				}
			}
		}

		/// <summary>
		/// Loops until the stop event is set. Each pass waits for the device to have callbacks
		/// ready, then processes them, which invokes OnGazeDataCallback on this thread. A timeout
		/// just loops, so the stop event is rechecked. Any other error ends the thread for good,
		/// and no further data arrives.
		/// </summary>
		private void StreamEngineThreadProc()
		{
			while (!_streamEngineStopEvent.WaitOne(0))
			{
				var error = tobii_wait_for_callbacks(new[] { _tobiiDevice });

				if (error == tobii_error_t.TOBII_ERROR_TIMED_OUT) continue;

				if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
					break;

				error = tobii_device_process_callbacks(_tobiiDevice);

				if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
					break;
			}
		}

		/// <summary>
		/// Runs on the pump thread. The enabled flags come from the cached setting: for example,
		/// LeftEye gives left true and right false, and null gives false for both. Each eye's
		/// validity is taken from gaze_origin_validity, and its position from the normalized
		/// track-box position.
		/// </summary>
		private void OnGazeDataCallback(ref tobii_gaze_data_t gaze_data, IntPtr user_data)
		{
			var leftEyeValid = false;
			var rightEyeValid = false;

			if (_eyePositionEnabledEye.HasValue)
			{
				leftEyeValid = _eyePositionEnabledEye.Value == EnabledEye.Both || _eyePositionEnabledEye.Value == EnabledEye.LeftEye;
				rightEyeValid = _eyePositionEnabledEye.Value == EnabledEye.Both || _eyePositionEnabledEye.Value == EnabledEye.RightEye;
			}

			_onEyePositionAvailable?.Invoke(new EyePosition(gaze_data.left.gaze_origin_validity == tobii_validity_t.TOBII_VALIDITY_VALID,
															new EyeGaze3dPoint(gaze_data.left.eye_position_in_track_box_normalized_xyz.x,
																			   gaze_data.left.eye_position_in_track_box_normalized_xyz.y,
																			   gaze_data.left.eye_position_in_track_box_normalized_xyz.z),
															leftEyeValid,
															gaze_data.right.gaze_origin_validity == tobii_validity_t.TOBII_VALIDITY_VALID,
															new EyeGaze3dPoint(gaze_data.right.eye_position_in_track_box_normalized_xyz.x,
																			   gaze_data.right.eye_position_in_track_box_normalized_xyz.y,
																			   gaze_data.right.eye_position_in_track_box_normalized_xyz.z),
															rightEyeValid));
		}

		/// <summary>
		/// Maps the device setting to EnabledEye. NOT_SUPPORTED counts as both eyes, any other
		/// error returns null, and the BOTH value, like any unrecognized value, falls through to
		/// Both.
		/// </summary>
		private EnabledEye? GetEnabledEye()
		{
			var result = tobii_get_enabled_eye(_tobiiDevice, out var enabledEye);

			if (result == tobii_error_t.TOBII_ERROR_NOT_SUPPORTED)
				return EnabledEye.Both;

			if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
				return null;

			if (enabledEye == tobii_enabled_eye_t.TOBII_ENABLED_EYE_LEFT)
				return EnabledEye.LeftEye;

			if (enabledEye == tobii_enabled_eye_t.TOBII_ENABLED_EYE_RIGHT)
				return EnabledEye.RightEye;

			return EnabledEye.Both;
		}

		/// <summary>
		/// Order matters: stop the pump thread, wait for it to exit, then destroy the
		/// device before the API it was created from.
		/// </summary>
		private void Dispose(bool disposing)
		{
			// Join blocks until the pump thread leaves its loop. If the thread is inside a native
			// wait, Dispose waits until that call returns.
			if (disposing)
			{
				_eyePositionEnabledEye = null;

				_streamEngineStopEvent.Set();

				_streamEngineThread.Join();

				_streamEngineStopEvent.Dispose();

				// Destroy the tobii objects.
				if (_tobiiDevice != IntPtr.Zero)
					tobii_device_destroy(_tobiiDevice);

				if (_tobiiApi != IntPtr.Zero)
					tobii_api_destroy(_tobiiApi);
			}
		}

		/// <summary>
		/// Adapts a string array to the native key struct array. Each size is the key's UTF-16 byte
		/// length, for example 200 for a 100-character key, which matches the wide-string
		/// marshalling. Native results fill a preallocated array with one slot per key, which is
		/// then copied to the front of the caller's list.
		/// </summary>
		private static tobii_error_t tobii_device_create_ex(IntPtr api,
															string url,
															tobii_field_of_use_t field_of_use,
															string[] license_keys,
															List<tobii_license_validation_result_t> license_results,
															out IntPtr device)
		{
			var licenses = new List<tobii_license_key_t>();

			foreach (var license_key in license_keys)
				licenses.Add(new tobii_license_key_t
				{
					license_key = license_key,
					size_in_bytes = new IntPtr(license_key.Length * 2)
				});

			var results = new tobii_license_validation_result_t[license_keys.Length];

			var error = tobii_device_create_ex_internal(api, url, field_of_use, licenses.ToArray(), licenses.Count, results, out device);

			license_results.InsertRange(0, results);

			return error;
		}

		/// <summary>
		/// Collects every URL that the native enumeration passes to the lambda, and returns the
		/// list through the out parameter together with the error code.
		/// </summary>
		private static tobii_error_t tobii_enumerate_local_device_urls(IntPtr api, out List<string> device_urls)
		{
			var urls = new List<string>();

			var errorCode = tobii_enumerate_local_device_urls_internal(api, (url, _) => { urls.Add(url); }, IntPtr.Zero);

			device_urls = urls;

			return errorCode;
		}

		/// <summary>
		/// A null array is passed through with a count of 0.
		/// </summary>
		private static tobii_error_t tobii_wait_for_callbacks(IntPtr[] devices)
		{
			return tobii_wait_for_callbacks_internal(devices != null ? devices.Length : 0, devices);
		}

		/// <summary>
		/// Declared as a class rather than a struct, so null can be passed to mean "no custom log".
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class tobii_custom_log_t
		{
			// context - optional user provided context, passed unmodified as first
			//           parameter back to custom log function
			public IntPtr log_context;

			// log_func - The custom log function, called when writing log messages
			public tobii_log_func_t log_func;
		}

		private struct TobiiVector2
		{
			public float x;
			public float y;
		}

		private struct TobiiVector3
		{
			public float x;
			public float y;
			public float z;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void tobii_device_url_receiver_t(string url, IntPtr user_data);

		/// <summary>
		/// These values are read straight from native output, so declaration order fixes their
		/// numbers: LEFT is 0, RIGHT is 1 and BOTH is 2.
		/// </summary>
		private enum tobii_enabled_eye_t
		{
			TOBII_ENABLED_EYE_LEFT,
			TOBII_ENABLED_EYE_RIGHT,
			TOBII_ENABLED_EYE_BOTH
		}

		/// <summary>
		/// The numeric codes follow declaration order, so NO_ERROR is 0 and TIMED_OUT is 6.
		/// Inserting a member would shift every later code and break the checks that compare
		/// against them.
		/// </summary>
		private enum tobii_error_t
		{
			TOBII_ERROR_NO_ERROR, // Successful
			TOBII_ERROR_INTERNAL, // Internal error in Tobii Service or API
			TOBII_ERROR_INSUFFICIENT_LICENSE, // Insufficient license supplied
			TOBII_ERROR_NOT_SUPPORTED, // Operation not supported
			TOBII_ERROR_NOT_AVAILABLE, // Operation not enabled or accessible
			TOBII_ERROR_CONNECTION_FAILED, // Operation failed due to broken connection
			TOBII_ERROR_TIMED_OUT, // Operation timed out
			TOBII_ERROR_ALLOCATION_FAILED, // Memory allocation failed
			TOBII_ERROR_INVALID_PARAMETER, // Bad input parameters

			TOBII_ERROR_CALIBRATION_ALREADY_STARTED, // Calibration has already been started
			TOBII_ERROR_CALIBRATION_NOT_STARTED, // Calibration was not yet started

			TOBII_ERROR_ALREADY_SUBSCRIBED, // Already subscribed to stream
			TOBII_ERROR_NOT_SUBSCRIBED, // Stream not subscribed

			TOBII_ERROR_OPERATION_FAILED, // Operation failed, take look at logs for details
			TOBII_ERROR_CONFLICTING_API_INSTANCES, // Multiple API instances

			TOBII_ERROR_CALIBRATION_BUSY, // Server is busy with calibration

			TOBII_ERROR_CALLBACK_IN_PROGRESS, // Callbacks unable to complete
			TOBII_ERROR_TOO_MANY_SUBSCRIBERS, // Maximum number of subscribers already reached for the stream
			TOBII_ERROR_CONNECTION_FAILED_DRIVER, // Driver failed to connect
			TOBII_ERROR_UNAUTHORIZED, // Client is unauthorized for this operation
			TOBII_ERROR_FIRMWARE_UPGRADE_IN_PROGRESS // Firmware is currently being upgraded
		}

		private enum tobii_field_of_use_t
		{
			TOBII_FIELD_OF_USE_INTERACTIVE = 1,
			TOBII_FIELD_OF_USE_ANALYTICAL = 2
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void tobii_gaze_data_callback_t(ref tobii_gaze_data_t gaze_data, IntPtr user_data);

		/// <summary>
		/// Field order and types define the marshalled layout of one eye's data. Of these fields,
		/// the code reads only gaze_origin_validity and the track-box position.
		/// </summary>
		private struct tobii_gaze_data_eye_t
		{
			public tobii_validity_t gaze_origin_validity;
			public TobiiVector3 gaze_origin_from_eye_tracker_mm_xyz;

			public tobii_validity_t eye_position_validity;
			public TobiiVector3 eye_position_in_track_box_normalized_xyz;

			public tobii_validity_t gaze_point_validity;

			public TobiiVector3 gaze_point_from_eye_tracker_mm_xyz;
			public TobiiVector2 gaze_point_on_display_normalized_xy;

			public tobii_validity_t eyeball_center_validity;
			public TobiiVector3 eyeball_center_from_eye_tracker_mm_xyz;

			public tobii_validity_t pupil_validity;
			public float pupil_diameter_mm;
		}

		private struct tobii_gaze_data_t
		{
			public long timestamp_tracker_us;
			public long timestamp_system_us;

			public tobii_gaze_data_eye_t left;
			public tobii_gaze_data_eye_t right;
		}

		/// <summary>
		/// The key is marshalled as a pointer to a wide string, with its size in bytes passed as a
		/// pointer-sized value.
		/// </summary>
		private struct tobii_license_key_t
		{
			[MarshalAs(UnmanagedType.LPWStr)] public string license_key;

			public IntPtr size_in_bytes;
		}

		private enum tobii_license_validation_result_t
		{
			TOBII_LICENSE_VALIDATION_RESULT_OK,
			TOBII_LICENSE_VALIDATION_RESULT_TAMPERED,
			TOBII_LICENSE_VALIDATION_RESULT_INVALID_APPLICATION_SIGNATURE,
			TOBII_LICENSE_VALIDATION_RESULT_NONSIGNED_APPLICATION,
			TOBII_LICENSE_VALIDATION_RESULT_EXPIRED,
			TOBII_LICENSE_VALIDATION_RESULT_PREMATURE,
			TOBII_LICENSE_VALIDATION_RESULT_INVALID_PROCESS_NAME,
			TOBII_LICENSE_VALIDATION_RESULT_INVALID_SERIAL_NUMBER,
			TOBII_LICENSE_VALIDATION_RESULT_INVALID_MODEL,
			TOBII_LICENSE_VALIDATION_RESULT_INVALID_PLATFORM_TYPE
		}

		// Callback for receiving log messages. This function could for instance
		// push the log messages to a log file, or ignore the messages by discarding
		// them (which could be useful for performance at higher log levels).
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void tobii_log_func_t(IntPtr log_context, tobii_log_level_t level, string text);

		private enum tobii_log_level_t
		{
			TOBII_LOG_LEVEL_ERROR, // Error log level
			TOBII_LOG_LEVEL_WARN, // Warning log level
			TOBII_LOG_LEVEL_INFO, // General information log level
			TOBII_LOG_LEVEL_DEBUG, // Information useful for debugging
			TOBII_LOG_LEVEL_TRACE // Extremely detailed and frequent logging information
		}

		private enum tobii_validity_t
		{
			TOBII_VALIDITY_INVALID,
			TOBII_VALIDITY_VALID
		}
	}
}
