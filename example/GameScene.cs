// "Game Scene": the bike and its cameras, the sky, the road pieces and traffic pools, and the
// ride's panels, with the first commit's scripts on them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;

static class GameScene
{
    public static void Create()
    {
        GameObject managers = Obj("Managers", null);
        managers.AddComponent<BikePropertyManager>();
        var score = managers.AddComponent<ScoreManager>();
        managers.AddComponent<RecordingHelper>();
        var vehicles = managers.AddComponent<VehicleManager>();
        var level = managers.AddComponent<LevelGenerator>();
        var environment = managers.AddComponent<EnvironmentManager>();
        Transform prefabs = Obj("Prefabs", null, false).transform;

        GameObject bike = Obj("Bike", null).At(0, 0, 5);
        bike.tag = "Player";
        bike.AddComponent<Collider>();
        bike.AddComponent<BikeCollider>();
        var rider = bike.AddComponent<BikeController>();
        Set(rider, "bikeModels", Enumerable.Range(1, 3).Select(i => BikeModel("Bike" + i, bike.transform)).ToArray());
        Characters(rider, prefabs);
        GameObject[] cameras = { Obj("Back Camera", bike.transform).At(0, 3, -6), Obj("PerspectiveCam", bike.transform).At(4, 4, -4), Obj("Top Camera", bike.transform).At(0, 20, 0) };
        Obj("ShadowLight", null).AddComponent<LightFollow>().followTarget = bike.transform;

        Transform sky = Obj("Sky", null).transform;
        Add<Light>("sun", sky);
        Add<Light>("moon", sky);
        ParticleSystem rain = Add<ParticleSystem>("Rain", null);
        Set(environment, "lightObject", sky);
        Set(environment, "rainParticles", rain);
        Set(environment, "timeForDay", 300f);

        // The ride's panels
        Transform canvas = Obj("Canvas", null).transform;
        var ui = Obj("GameUI", null).AddComponent<GameUIManager>();
        Transform start = Obj("landingPanel", canvas).transform;
        GameObject countdown = Obj("Countdown", start);
        countdown.AddComponent<CountdownScript>();
        Animator countdownAnimation = countdown.AddComponent<Animator>();
        for (int s = 0; s < 3; s++) countdownAnimation.AddEvent("Start", s, "PlayTimerSound");
        countdownAnimation.AddEvent("Start", 3, "StartGame");
        Btns(start, ui, "InitiateBurnout");

        Transform game = Obj("gamePanel", canvas, false).transform;
        var controller = Obj("Controller", null).AddComponent<Controller>();
        ui.controller = controller;
        Btns(game, ui, "Pause");
        Btns(game, controller, "SwitchCamera");
        foreach (string pedal in new[] { "accelImg", "brakeImg", "driftAccel", "driftImg", "driftBrake" })
        {
            GameObject p = Obj(pedal, game);
            p.AddComponent<Image>();
            p.AddComponent<PointerDownScript>();
            p.AddComponent<PointerUpScript>();
            p.AddComponent<PointerEnterScript>();
            p.AddComponent<PointerExitScript>();
        }
        Transform wheel = Obj("steeringWheel", Obj("steeringButton", game).transform).transform;
        Set(controller, "steeringWheel", wheel.gameObject.AddComponent<EventTrigger>());
        Set(controller, "steeringWheelTransform", wheel);
        Set(controller, "bike", rider);
        Set(controller, "rainObject", rain.gameObject);
        Set(controller, "fullAlpha", Color.white);
        Set(controller, "halfAlpha", new Color(1, 1, 1, 0.5f));
        controller.backCam = cameras[0];
        controller.perspectiveCam = cameras[1];
        controller.topCam = cameras[2];
        Txt("distanceText", game);
        Txt("coinsText", game, "0");
        Set(rider, "fuelText", Txt("fuelText", game));
        Txt("magnetTimerText", Obj("magnetIndicator", game, false).transform);
        Txt("shieldCountText", Obj("shieldIndicator", game, false).transform);

        Transform crash = Obj("crashPanel", canvas, false).transform;
        Obj("crashedImage", crash, false);
        Obj("outOfFuelImage", crash, false);
        Txt("crashScoreText", crash);

        Transform next = Obj("continuePanel", canvas, false).transform;
        Txt("requiredCoinsText", next);
        ui.continueCoinsButton = Btn("ContinueUsingCoins", next, ui.ContinueUsingCoins);
        ui.continueAdsButton = Btn("ViewVideoAd", next, ui.ViewVideoAd);
        Btns(next, ui, "CancelContinue");
        ui.loginRequiredButton = Btn("loginRequiredButton", next, ui.QuitToLogin, false).gameObject;

        GameObject over = Obj("gameOverPanel", canvas, false);
        over.AddComponent<GameOverSounds>();
        Animator overAnimation = over.AddComponent<Animator>();
        overAnimation.AddEvent("OnEnable", 0.2f, "PlayPopSound");
        overAnimation.AddEvent("OnEnable", 0.5f, "PlayShortDrag");
        overAnimation.AddEvent("OnEnable", 0.9f, "PlayLongDrag");
        foreach (string text in new[] { "gameOverScoreText", "bestScoreText", "longestDriftText", "gameOverCoinsText" }) Txt(text, over.transform);
        Btns(over.transform, ui, "Restart", "Quit", "QuitToLogin", "Share", "VideoShare", "Leaderboard");

        Transform pause = Obj("pausePanel", canvas, false).transform;
        Btns(pause, ui, "Resume", "Restart", "Quit", "Share");
        ToggleGroup controls = Add<ToggleGroup>("Controls", pause);
        Tgl("TiltControls", controls.transform, true, controls, ui.SwitchToTilt);
        Tgl("SteeringControls", controls.transform, false, controls, ui.SwitchToSteering);

        Add<Animator>("Spinner", Obj("loader", canvas, false).transform);
        Add<Image>("screenshotTarget", Obj("screenshotFrame", canvas, false).transform);
        Txt("loadingtext", canvas);
        GameObject toast = Obj("toast", canvas, false);
        toast.AddComponent<ToastAnimator>();
        Txt("toastText", toast.transform);

        // The road and its traffic
        Transform road = Obj("Road", null).transform;
        Set(level, "startingPiece", Piece("StartingPiece", road, AreaType.URBAN, AreaType.URBAN, AreaType.URBAN, tunnel: true));
        Set(level, "levelPiecePrefabs", new List<LevelPiece>
        {
            Piece("UrbanStraight", prefabs, AreaType.URBAN, AreaType.URBAN, AreaType.URBAN, tunnel: true),
            Piece("UrbanTurn", prefabs, AreaType.URBAN, AreaType.URBAN, AreaType.URBAN, 30),
            Piece("UrbanSharpTurn", prefabs, AreaType.URBAN, AreaType.URBAN, AreaType.URBAN, 90, true),
            Piece("UrbanToForest", prefabs, AreaType.URBAN, AreaType.FOREST, AreaType.TRANSITION),
            Piece("ForestStraight", prefabs, AreaType.FOREST, AreaType.FOREST, AreaType.FOREST, farm: true),
            Piece("ForestToDesert", prefabs, AreaType.FOREST, AreaType.DESERT, AreaType.TRANSITION),
            Piece("DesertStraight", prefabs, AreaType.DESERT, AreaType.DESERT, AreaType.DESERT),
            Piece("DesertToUrban", prefabs, AreaType.DESERT, AreaType.URBAN, AreaType.TRANSITION)
        });
        Set(level, "magnetPickup", Trigger("magnetPickup", null, "Magnet", false).gameObject);
        Set(level, "shieldPickup", Trigger("shieldPickup", null, "Shield", false).gameObject);
        Transform traffic = Obj("Traffic", null).transform;
        foreach (string area in new[] { "urban", "forest", "desert" })
        {
            Set(vehicles, area + "Vehicles", Enumerable.Range(1, 4).Select(i => Vehicle(area + "Car" + i, traffic, false)).ToList());
            Set(vehicles, area + "Trucks", new List<GameObject> { Vehicle(area + "Truck", traffic, true) });
        }

        Fill(ui, canvas);
        Fill(controller, canvas);
        Fill(score, canvas);
        Fill(level, canvas);
        Fill(environment, sky);
        Fill(rider, bike.transform);
        Fill(countdown.GetComponent<CountdownScript>(), countdown.transform);
        Fill(over.GetComponent<GameOverSounds>(), over.transform);
    }

    static GameObject Vehicle(string name, Transform parent, bool truck)
    {
        GameObject vehicle = Obj(name, parent, false);
        vehicle.AddComponent<Collider>();
        vehicle.AddComponent<AICar>().isTruck = truck;
        Trigger("DirectionSensor", vehicle.transform).gameObject.AddComponent<AIDirectionTrigger>();
        return vehicle;
    }

    /// <summary>
    /// A 100 m piece: entry at its start, exit at its end turned by the angle, two lanes, three
    /// direction markers, ten coins in two blocks, a fuel box, scenery and its two triggers.
    /// </summary>
    static LevelPiece Piece(string name, Transform parent, AreaType entry, AreaType exit, AreaType area, float angle = 0, bool sharp = false, bool tunnel = false, bool farm = false)
    {
        GameObject go = Obj(name, parent);
        Transform t = go.transform;
        var piece = go.AddComponent<LevelPiece>();
        piece.entryType = entry;
        piece.exitType = exit;
        piece.areaType = area;
        piece.entryPosition = Obj("Entry", t).transform;
        piece.exitPosition = Obj("Exit", t).At(0, 0, 100, angle).transform;
        piece.rightLane = Obj("RightLane", t).At(2, 0, 30).transform;
        piece.leftLane = Obj("LeftLane", t).At(-2, 0, 70, 180).transform;
        Set(piece, "isTurn", angle != 0 && !sharp);
        Set(piece, "isSharpTurn", sharp);
        Set(piece, "angleChange", angle);
        Set(piece, "bounds", Obj("Bounds", t));
        Set(piece, "fuelBox", Trigger("FuelBox", t, "Fuel", false).gameObject);
        Set(piece, "farmhouse", farm ? Obj("Farmhouse", t, false).At(-20, 0, 60) : null);
        Set(piece, "sideChangeableObjects", new List<GameObject> { Obj("Tree", t).At(-12, 0, 20), Obj("Bush", t, false).At(12, 0, 40) });
        Set(piece, "sideSpecificObjects", new List<GameObject> { Obj("Sign", t, false).At(6, 0, 80) });
        Set(piece, "overheadOjects", new List<GameObject> { Obj("Bridge", t, false).At(0, 8, 50) });
        Set(piece, "immovableOjects", new List<GameObject> { Obj("Rock", t).At(-15, 0, 90) });
        Set(piece, "coinGroup", Enumerable.Range(1, 10).Select(i =>
        {
            GameObject coin = Trigger("Coin" + i, t, "Coin").gameObject.At(0, 1, 5 + 5 * i);
            coin.AddComponent<DisableObject>();
            coin.AddComponent<Animator>().AddEvent("Collect", 0.3f, "Disable");
            return coin;
        }).ToList());
        Set(piece, "directionTriggers", Enumerable.Range(1, 3).Select(i => Trigger("Marker" + i, t, "DirectionTrigger").gameObject.At(0, 0, 25 * i, angle * i / 4).transform).ToList());
        piece.moveToNextPieceTrigger = Trigger("MoveTrigger", t).gameObject.At(0, 0, 2).AddComponent<MoveToNextPieceTrigger>();
        piece.generateNextPieceTrigger = Trigger("GenerateTrigger", t).gameObject.At(0, 0, 50).AddComponent<GenerateNextPieceTrigger>();
        if (tunnel) Trigger("Tunnel", t, "Tunnel").gameObject.At(0, 0, 60);
        return piece;
    }
}
