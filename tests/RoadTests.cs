/*
 * Checks how the endless road is built and how traffic moves through it, reading LevelGenerator
 * and VehicleManager's private lists through reflection. Every test starts a ride as a guest in
 * the constructor. Advance then moves the bike one piece forward by touching the current piece's
 * generate trigger and the new piece's move trigger. The tests follow the pieces list, the
 * per-piece traffic dictionary and the vehicle pools as pieces are added, made current and
 * retired.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RoadTests : RideTest
{
    public RoadTests()
    {
        Ride();
    }

    /// <summary>
    /// The live list of pieces, oldest first. Road()[0] is the piece about to be retired, and
    /// Last() is the newest.
    /// </summary>
    static List<LevelPiece> Road() { return Field<List<LevelPiece>>(LevelGenerator.instance, "pieces"); }

    static List<GameObject> Pool(string name) { return Field<List<GameObject>>(VehicleManager.instance, name); }

    /// <summary>Rides through the current piece's generate trigger and the next piece's move trigger.</summary>
    static LevelPiece Advance()
    {
        GameObject bike = Find("Bike");
        // Generating takes effect after a short wait, so the newest piece is read only after 0.2
        // seconds.
        Player.Contact(bike, LevelGenerator.instance.CurrentPiece.generateNextPieceTrigger.gameObject);
        Do("wait 0.2");
        LevelPiece next = Road().Last();
        Player.Contact(bike, next.moveToNextPieceTrigger.gameObject);
        Do("wait 0.1");
        return next;
    }

    [Fact]
    public void G5_TriggersGrowTheRoadWithFittingPiecesAndMoveOn()
    {
        LevelPiece start = LevelGenerator.instance.CurrentPiece;
        Do("hit StartingPiece/GenerateTrigger", "wait 0.2");
        LevelPiece next = Road().Last();
        Assert.Equal(AreaType.URBAN, next.entryType);
        Assert.Equal(start.exitPosition.position, next.transform.position);
        // The start piece's generate trigger is spent after one use, so a second hit adds nothing
        // and the road stays at two pieces.
        Assert.False(start.generateNextPieceTrigger.canTrigger);
        Assert.True(next.moveToNextPieceTrigger.canTrigger && next.generateNextPieceTrigger.canTrigger);
        Do("hit StartingPiece/GenerateTrigger", "wait 0.2");
        Assert.Equal(2, Road().Count);

        // The fuel box stands on one of the markers; each block of five coins is all on or all off.
        Transform fuel = next.transform.Find("FuelBox");
        Assert.True(fuel.gameObject.activeSelf);
        // Range(1, 3) gives Marker1 to Marker3. The box must sit within 0.01 of one of them.
        Assert.Contains(Enumerable.Range(1, 3), i => Vector3.Distance(next.transform.Find("Marker" + i).position, fuel.position) < 0.01f);
        List<GameObject> coins = Field<List<GameObject>>(next, "coinGroup");
        // Blocks start at indices 0 and 5. In each block of five coins, activeSelf must take a
        // single value.
        Assert.All(new[] { 0, 5 }, b => Assert.Single(coins.Skip(b).Take(5).Select(c => c.activeSelf).Distinct()));

        Player.Contact(Find("Bike"), next.moveToNextPieceTrigger.gameObject);
        Do("wait 0.1");
        Assert.Equal(next, LevelGenerator.instance.CurrentPiece);
        // Moving on makes the new piece current, but the start piece stays active one step behind
        // the bike.
        Assert.True(start.gameObject.activeSelf);

        // The area follows the current piece, and the road keeps one piece behind the bike.
        int moves = 0;
        // Each new piece's entry type must match the previous piece's exit type. The do-while
        // stops at a transition area or after 60 advances.
        do
        {
            LevelPiece piece = Advance();
            Assert.Equal(Road()[Road().Count - 2].exitType, piece.entryType);
            Assert.Equal(piece.areaType, LevelGenerator.instance.CurrentAreaType);
        } while (LevelGenerator.instance.CurrentAreaType != AreaType.TRANSITION && ++moves < 60);
        Assert.Equal(AreaType.TRANSITION, LevelGenerator.instance.CurrentAreaType);
        Assert.False(start.gameObject.activeSelf);
        // By then the start piece has been retired and hidden, and the road still holds two
        // pieces.
        Assert.Equal(2, Road().Count);
    }

    static IEnumerable<Transform> Tree(Transform t)
    {
        // Returns the transform itself, then every descendant depth-first. Transform enumerates
        // its direct children.
        return new[] { t }.Concat(t.Cast<Transform>().SelectMany(Tree));
    }

    [Fact]
    public void G5_ASecondGenerateWhileOneRunsIsDropped()
    {
        Do("hit StartingPiece/GenerateTrigger", "wait 0.2");
        LevelPiece piece = Road().Last();
        System.Func<string> scenery = () => string.Join(",", Tree(piece.transform).Select(t => t.name + t.gameObject.activeSelf + t.localPosition));

        // Snapshots every part of the piece so the scenery can be put back exactly before the
        // second trial.
        var before = Tree(piece.transform).Select(t => new { t, active = t.gameObject.activeSelf, position = t.localPosition, rotation = t.localRotation, scale = t.localScale }).ToList();

        // The same seed makes Generate draw the same random values. One call and two back-to-back
        // calls must then leave identical scenery, which holds only if the second call changes
        // nothing.
        Random.InitState(7);
        piece.Generate();
        Do("wait 0.2");
        string once = scenery();
        foreach (var b in before)
        {
            b.t.gameObject.SetActive(b.active);
            b.t.localPosition = b.position;
            b.t.localRotation = b.rotation;
            b.t.localScale = b.scale;
        }
        Random.InitState(7);
        piece.Generate();
        piece.Generate();
        Do("wait 0.2");
        Assert.Equal(once, scenery());
    }

    [Fact]
    public void G4_NoRainInTheDesertOrATransition()
    {
        // At most 60 advances to reach a transition area. Waiting 80 seconds then covers the time
        // that G4_DayNightAndRainCycle allows for the rain to build.
        for (int i = 0; i < 60 && LevelGenerator.instance.CurrentAreaType != AreaType.TRANSITION; i++) Advance();
        Assert.Equal(AreaType.TRANSITION, LevelGenerator.instance.CurrentAreaType);
        Do("wait 80");
        Assert.Equal(0, Find("Rain").GetComponent<ParticleSystem>().emission.rate.constantMax);
    }

    [Fact]
    public void G6_PiecesTakeTrafficFromTheirAreaAndGiveItBack()
    {
        // The urban pools' combined size before any urban piece takes its traffic.
        int urbanCars = Pool("urbanVehicles").Count + Pool("urbanTrucks").Count;
        LevelPiece piece = null;
        // Advances at most 20 times until the current piece is urban.
        for (int i = 0; i < 20 && (piece == null || piece.areaType != AreaType.URBAN); i++) piece = Advance();
        List<GameObject> traffic = Field<Dictionary<LevelPiece, List<GameObject>>>(LevelGenerator.instance, "traffic")[piece];
        Assert.NotEmpty(traffic);
        GameObject car = traffic[0];
        Assert.True(car.activeSelf);
        Assert.Equal(AreaType.URBAN, car.GetComponent<AICar>().areaType);
        // The pools shrink by exactly the number of cars the piece took.
        Assert.Equal(urbanCars - traffic.Count, Pool("urbanVehicles").Count + Pool("urbanTrucks").Count);

        // A car drives on and takes the heading of the marker its sensor enters.
        Vector3 from = car.transform.position;
        Do("wait 1");
        // Over one second a car covers topSpeed units, compared to one decimal place.
        Assert.Equal(VehicleManager.topSpeed, Vector3.Distance(from, car.transform.position), 1);
        Transform marker = piece.transform.Find("Marker2");
        // The marker is turned 40 degrees off the car's heading. Touching the car's
        // DirectionSensor with it must make the car take the marker's heading.
        marker.rotation = Quaternion.Euler(0, car.transform.eulerAngles.y + 40, 0);
        Player.Contact(car.transform.Find("DirectionSensor").gameObject, marker.gameObject);
        Assert.Equal(marker.eulerAngles.y, car.transform.eulerAngles.y, 1);

        // Two pieces on, the piece retires and its traffic is back in its pools, out of sight.
        while (Road()[0] != piece) Advance();
        Advance();
        Assert.False(car.activeSelf);
        Assert.Contains(car, car.GetComponent<AICar>().isTruck ? Pool("urbanTrucks") : Pool("urbanVehicles"));
    }

    [Fact]
    public void G6_TrucksComeOnlyOffSharpTurnsAndGoBackToTheirOwnPool()
    {
        // Two hundred draws from the forest pool, with true as the second argument, must never
        // give a truck. Each car is returned before the next draw.
        for (int i = 0; i < 200; i++)
        {
            GameObject car = VehicleManager.instance.GetVechicle(AreaType.FOREST, true);
            Assert.False(car.GetComponent<AICar>().isTruck);
            VehicleManager.instance.ResetVehicle(AreaType.FOREST, car, false);
        }

        var traffic = Field<Dictionary<LevelPiece, List<GameObject>>>(LevelGenerator.instance, "traffic");
        GameObject truck = null;
        LevelPiece piece = null;
        // Up to 80 advances to find a piece carrying a truck. The piece holding it must not be a
        // sharp turn.
        for (int i = 0; i < 80 && truck == null; i++)
        {
            piece = Advance();
            truck = traffic[piece].FirstOrDefault(v => v.GetComponent<AICar>().isTruck);
        }
        Assert.NotNull(truck);
        Assert.False(piece.IsSharpTurn);
        Advance();
        Advance();
        Assert.False(truck.activeSelf);
        // Two advances retire the piece. The pool name is built from its area, so URBAN gives
        // urbanTrucks.
        Assert.Contains(truck, Pool(piece.areaType.ToString().ToLower() + "Trucks"));
    }
}
