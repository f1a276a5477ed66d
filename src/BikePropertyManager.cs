using UnityEngine;
using SimpleJSON;

/// <summary>
/// Reads each bike's figures (MaxAcceleration, TopSpeed) from Resources/BikeProperties.
/// </summary>
public class BikePropertyManager : MonoBehaviour {

	public static BikePropertyManager Instance;

	private JSONNode properties;

	void Awake () {
		Instance = this;
		properties = JSON.Parse (Resources.Load<TextAsset> ("BikeProperties").text);
	}

	public object ReadBikeProperty(string bikeName, string propertyName) {
		return properties [bikeName] [propertyName].AsFloat;
	}
}
