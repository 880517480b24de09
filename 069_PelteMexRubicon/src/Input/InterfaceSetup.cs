namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Sets up, once per process, how the engine's input side reaches the platform. What the two
	/// values are is shown nowhere; plainest form: whether the engine's own input helper serves
	/// the screen-model highlights and hotkeys (false leaves them to the platform to register), and
	/// the commander that takes hotkey changes (null for none).
	/// </summary>
	public static class InterfaceSetup
	{
		public static void Initialize(bool registerInputHelpers, IInputCommander inputCommander)
		{
			if (registerInputHelpers)
			{
				InputHelperRegistry.Register();
			}

			InputHelper.InputCommander = inputCommander;
		}
	}
}
