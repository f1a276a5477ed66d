using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Paints one bike model: the body material's colour and which decal shows.
/// </summary>
public class BikeModifier : MonoBehaviour {

	public Material bodyMaterial;
	// One object per decal, named "1" to "10".
	public List<GameObject> decals;

	public void SetBike(BikeType bikeType, string color, string decal) {
		bodyMaterial.color = GetColor (color);
		foreach (GameObject d in decals) {
			d.SetActive (d.name == decal);
		}
	}

	Color GetColor(string color) {
		switch (color) {
		case "green":
			return Color.green;
		case "yellow":
			return Color.yellow;
		case "gray":
			return Color.gray;
		case "blue":
			return Color.blue;
		case "white":
			return Color.white;
		case "black":
			return Color.black;
		}
		return Color.red;
	}
}
