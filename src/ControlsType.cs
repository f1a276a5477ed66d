/// <summary>
/// Two control schemes: Tilt and Steering.
/// </summary>
public enum ControlsType
{
	Tilt,
	Steering
}
