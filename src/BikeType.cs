/// <summary>
/// Bike models in the order of BikeController's bikeModels, which ApplyBike casts indices to.
/// </summary>
public enum BikeType
{
	Bike1,
	Bike2,
	Bike3
}
