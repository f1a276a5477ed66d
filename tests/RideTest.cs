using System.Reflection;
using UnityEngine;

/// <summary>Starts a ride from the menu, as a guest or as a new player.</summary>
public abstract class RideTest : GameTest
{
    protected static BikeController Bike { get { return BikeController.instance; } }

    protected static void Ride(bool guest = true, int coins = 0, bool wait = true)
    {
        Phone.Start();
        if (guest) Do("tap LoginAsGuest");
        else SignUpAndLogIn(coins);
        PlayerPrefs.SetInt("TutorialPlayed", 1);
        Do("wait 2.1", "tap Play", "wait 0.5");
        if (wait) Do("wait 3.5");
    }

    protected static T Field<T>(object target, string name)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        return default(T);
    }

    protected static GameObject Car()
    {
        foreach (GameObject go in Player.Objects)
            if (go.activeInHierarchy && go.GetComponent<AICar>() != null) return go;
        return null;
    }

    /// <summary>Crashes into a car, placing one on the road first if none is there.</summary>
    protected static void Crash()
    {
        GameObject car = Car() ?? VehicleManager.instance.GetVechicle(AreaType.URBAN, true);
        car.SetActive(true);
        Player.Contact(Find("Bike"), car);
    }
}
