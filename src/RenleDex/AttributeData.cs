namespace RenleDex
{
	/// <summary>
	/// One UV map (2 values a vertex) or attribute map (4 values a vertex) to export.
	/// Values are stored as multiples of precision.
	/// </summary>
	public class AttributeData
	{
		public const float STANDARD_PRECISION = 1f / 256f;

		public readonly string name;
		public readonly string materialName;
		public readonly float precision;
		public readonly float[] values;

		public AttributeData(string name, string materialName, float precision, float[] values)
		{
			this.name = name;
			this.materialName = materialName;
			this.precision = precision;
			this.values = values;
		}
	}
}
