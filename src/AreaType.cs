/// <summary>
/// Names the kind of area a road piece and the traffic placed on it belong to.
/// </summary>
public enum AreaType
{
	URBAN,
	FOREST,
	DESERT,
	TRANSITION
}
