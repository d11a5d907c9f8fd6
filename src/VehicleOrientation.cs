/// <summary>
/// The still image types of a vehicle, used as int keys of its images. A missing type falls back
/// by parity to Down (even) or Up (odd).
/// </summary>
public static class VehicleOrientation
{
	public const int Down = 0;
	public const int Up = 1;
	public const int SnowDown = 2;
	public const int SnowUp = 3;
	public const int ShadowDown = 4;
	public const int ShadowUp = 5;
}
