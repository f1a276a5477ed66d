/*
 * Pools vehicle objects for each area, keeping cars and trucks in separate lists. Awake publishes
 * the instance and sets the area on every object in the three car lists. GetVechicle takes a
 * random object out of its area's list, and ResetVehicle adds it back and deactivates it, so an
 * object is out of the pool between the two calls. A truck is handed out only on a non-sharp turn,
 * with a one-in-ten chance, and only while that area still has cars.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleManager : MonoBehaviour
{

	public static VehicleManager instance;

	[SerializeField] List<GameObject> urbanVehicles;
	[SerializeField] List<GameObject> forestVehicles;
	[SerializeField] List<GameObject> desertVehicles;

	[SerializeField] List<GameObject> urbanTrucks;
	[SerializeField] List<GameObject> forestTrucks;
	[SerializeField] List<GameObject> desertTrucks;

	public static float topSpeed = 5f;

	void Awake()
	{
		instance = this;

		foreach(GameObject go in urbanVehicles)
		{
			// Only car lists are tagged here; truck objects keep their existing areaType.
			go.GetComponent<AICar>().areaType = AreaType.URBAN;
		}
		foreach(GameObject go in forestVehicles)
		{
			go.GetComponent<AICar>().areaType = AreaType.FOREST;
		}
		foreach(GameObject go in desertVehicles)
		{
			go.GetComponent<AICar>().areaType = AreaType.DESERT;
		}
	}

	// Use this for initialization
	void Start()
	{

	}
		
	public GameObject GetVechicle(AreaType areaType, bool isSharpTurn)
	{

		// Stays null when the area's car list is empty, so callers must check for null.
		GameObject go = null;
		switch (areaType)
		{
			case	AreaType.FOREST:
					if(forestVehicles.Count > 0)
					{
						// Integer Random.Range(0, 10) yields 0 to 9, so == 5 is a one-in-ten
						// chance; a sharp turn or an empty truck list always gives a car.
						if(!isSharpTurn && Random.Range(0, 10) == 5 && forestTrucks.Count > 0)
						{
							go = forestTrucks[Random.Range(0, forestTrucks.Count)];
							// Removal keeps the object from being handed out twice before
							// ResetVehicle returns it.
							forestTrucks.Remove(go);
						}
						else
						{
							go = forestVehicles[Random.Range(0, forestVehicles.Count)];
							forestVehicles.Remove(go);
						}
					}
					break;

			case	AreaType.URBAN:
					if(urbanVehicles.Count > 0)
					{
						if(!isSharpTurn && Random.Range(0, 10) == 5 && urbanTrucks.Count > 0)
						{
							go = urbanTrucks[Random.Range(0, urbanTrucks.Count)];
							urbanTrucks.Remove(go);
						}
						else
						{
							go = urbanVehicles[Random.Range(0, urbanVehicles.Count)];
							urbanVehicles.Remove(go);
						}
					}
					break;

			case	AreaType.DESERT:
					if(desertVehicles.Count > 0)
					{
						if(!isSharpTurn && Random.Range(0, 10) == 5 && desertTrucks.Count > 0)
						{
							go = desertTrucks[Random.Range(0, desertTrucks.Count)];
							desertTrucks.Remove(go);
						}
						else
						{
							go = desertVehicles[Random.Range(0, desertVehicles.Count)];
							desertVehicles.Remove(go);
						}
					}
					break;
		}
		return go;
	}

	public void ResetVehicle(AreaType areaType, GameObject go, bool isTruck)
	{
		// isTruck decides which list receives the object, so it must match the list the object
		// came from.
		if(!isTruck)
		{
			switch(areaType)
			{
				case	AreaType.FOREST:
						forestVehicles.Add(go);
					break;

				case	AreaType.URBAN:
						urbanVehicles.Add(go);
					break;

				case	AreaType.DESERT:
						desertVehicles.Add(go);
					break;
			}
		}
		else
		{
			switch(areaType)
			{
				case	AreaType.FOREST:
						forestTrucks.Add(go);
					break;

				case	AreaType.URBAN:
						urbanTrucks.Add(go);
					break;

				case	AreaType.DESERT:
						desertTrucks.Add(go);
					break;
			}
		}
		// GetVechicle does not reactivate objects, so the caller must do it.
		go.SetActive(false);
	}

}
