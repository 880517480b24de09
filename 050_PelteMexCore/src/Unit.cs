namespace PelteMex.Core
{
	/// <summary>
	/// A length in one of the UnitTypes. Pixels are taken at 96 per inch and printer units at 100
	/// per inch, so 96 pixels are 1 inch, 2.54 centimeters or 100 printer units.
	/// </summary>
	public struct Unit
	{
		public Unit(float value, UnitType type)
		{
			Value = value;
			Type = type;
		}

		public float Value { get; }

		public UnitType Type { get; }

		/// <summary>
		/// The same length in another unit.
		/// </summary>
		public Unit To(UnitType type)
		{
			return new Unit(Value / PerInch(Type) * PerInch(type), type);
		}

		private static float PerInch(UnitType type)
		{
			switch (type) {
				case UnitType.Centimeters:
					return 2.54f;
				case UnitType.Millimeters:
					return 25.4f;
				case UnitType.Pixels:
					return 96f;
				case UnitType.Printer:
					return 100f;
				default:
					return 1f;
			}
		}
	}
}
