/*
 * Checks PlayMaker FSM actions that pass settings to the SALSA and RandomEyes components on the
 * FSM's owner. Enter wraps one action in a fresh Fsm, lets a lambda set its fields between
 * AddAction and Enter, and returns the action, so tests can check Finished and then read the
 * component state. When an object has two RandomEyes3D components, eye actions target the one
 * without useCustomShapesOnly, and custom-shape actions target the one with it. The assembly
 * attribute turns off parallel runs for every test class, since they share static engine and
 * server state.
 */
using CrazyMinnow.SALSA;
using CrazyMinnow.SALSA.PlayMaker;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SalsaActionsTests
{
    /// <summary>
    /// The lambda runs after AddAction and before Enter, so the action reads the test's values when
    /// it runs.
    /// </summary>
    static T Enter<T>(GameObject owner, T action, System.Action<T> set = null) where T : FsmStateAction
    {
        Fsm fsm = new Fsm(owner);
        fsm.AddAction(action);
        if (set != null) set(action);
        fsm.Enter();
        return action;
    }

    [Fact]
    public void RandomEyes2dSettingsReachTheComponentAndFinish()
    {
        GameObject go = new GameObject("sprite");
        RandomEyes2D eyes = go.AddComponent<RandomEyes2D>();
        GameObject target = new GameObject("target");
        // Every setter runs once on Enter and finishes. The final check compares boxed values, so
        // the types must match, for example 5 as an int and 7f as a float.
        Assert.True(Enter(go, new RandomEyes2dSetBlendSpeed(), a => a.speed = 7f).Finished);
        Enter(go, new RandomEyes2dSetBlink(), a => a.status = true);
        Enter(go, new RandomEyes2dSetBlinkDuration(), a => a.blinkDuration = 0.3f);
        Enter(go, new RandomEyes2dSetLookTarget(), a => a.lookTarget = target);
        Enter(go, new RandomEyes2dSetOrderInLayer(), a => { a.part = RandomEyes2D.SpriteRend.Eyes; a.orderInLayer = 5; });
        Enter(go, new RandomEyes2dSetRandomEyes(), a => a.status = true);
        Enter(go, new RandomEyes2dSetRangeOfMotion(), a => a.rangeOfMotion = 40f);
        Enter(go, new RandomEyes2dSetTargetAffinity(), a => a.status = true);
        // orderInLayer is keyed by sprite part, so only the Eyes entry is checked.
        Assert.Equal(new object[] { 7f, true, 0.3f, target, 5, true, 40f, true },
            new object[] { eyes.blendSpeed, eyes.blink, eyes.blinkDuration, eyes.lookTarget, eyes.orderInLayer[RandomEyes2D.SpriteRend.Eyes], eyes.randomEyes, eyes.rangeOfMotion, eyes.targetAffinity });
    }

    [Fact]
    public void WithoutTheComponentNothingHappensAndTheActionFinishes()
    {
        GameObject bare = new GameObject("bare");
        // With no matching component on the owner, each action still finishes and nothing throws.
        Assert.True(Enter(bare, new RandomEyes2dSetBlink(), a => a.status = true).Finished);
        Assert.True(Enter(bare, new RandomEyes3dLook()).Finished);
        Assert.True(Enter(bare, new Salsa2dPlay()).Finished);
    }

    [Fact]
    public void EyeActionsGoToTheOnlyInstanceOrToEyeInstancesAmongSeveral()
    {
        GameObject single = new GameObject("single");
        RandomEyes3D only = single.AddComponent<RandomEyes3D>();
        // A single instance gets eye actions even when it is flagged for custom shapes only.
        only.useCustomShapesOnly = true;
        Enter(single, new RandomEyes3dLook(), a => a.lookPosition = RandomEyesLook.Position.Down);
        Assert.Equal(RandomEyesLook.Position.Down, only.lookPosition);

        GameObject both = new GameObject("both");
        RandomEyes3D eyes = both.AddComponent<RandomEyes3D>();
        // With two instances, the eye actions should reach only eyes. Shapes is compared against a
        // newly added component, so any change to it fails the test.
        RandomEyes3D shapes = both.AddComponent<RandomEyes3D>();
        shapes.useCustomShapesOnly = true;
        Enter(both, new RandomEyes3dLook(), a => a.lookPosition = RandomEyesLook.Position.Up);
        // The blink duration is read back as blinkedFor.
        Enter(both, new RandomEyes3dBlink(), a => a.duration = 0.2f);
        Enter(both, new RandomEyes3dSetAffinityPercentage(), a => a.affinityPercentage = 0.5f);
        Enter(both, new RandomEyes3dSetBlendSpeed(), a => a.speed = 2f);
        Enter(both, new RandomEyes3dSetBlink(), a => a.status = true);
        Enter(both, new RandomEyes3dSetBlinkDuration(), a => a.blinkDuration = 0.1f);
        Enter(both, new RandomEyes3dSetBlinkSpeed(), a => a.blinkSpeed = 3f);
        Enter(both, new RandomEyes3dSetCloseMax(), a => a.amount = 80f);
        Enter(both, new RandomEyes3dSetOpenMax(), a => a.amount = 90f);
        Enter(both, new RandomEyes3dSetLookTarget(), a => a.lookTarget = single);
        Enter(both, new RandomEyes3dSetRandomEyes(), a => a.status = true);
        Enter(both, new RandomEyes3dSetRangeOfMotion(), a => a.range = 60f);
        Enter(both, new RandomEyes3dSetTargetAffinity(), a => a.status = true);
        System.Func<RandomEyes3D, object[]> state = r => new object[] { r.lookPosition, r.blinkedFor, r.affinityPercentage, r.blendSpeed, r.blink,
            r.blinkDuration, r.blinkSpeed, r.closeMax, r.openMax, r.lookTarget, r.randomEyes, r.rangeOfMotion, r.targetAffinity };
        Assert.Equal(new object[] { RandomEyesLook.Position.Up, 0.2f, 0.5f, 2f, true, 0.1f, 3f, 80f, 90f, single, true, 60f, true }, state(eyes));
        Assert.Equal(state(new GameObject().AddComponent<RandomEyes3D>()), state(shapes));
    }

    [Fact]
    public void CustomShapeActionsByNameOrIndexGoToCustomInstancesAmongSeveral()
    {
        GameObject both = new GameObject("both");
        RandomEyes3D eyes = both.AddComponent<RandomEyes3D>();
        RandomEyes3D shapes = both.AddComponent<RandomEyes3D>();
        shapes.useCustomShapesOnly = true;
        Salsa3D salsa = new GameObject("mouth").AddComponent<Salsa3D>();
        Enter(both, new RandomEyes3dAutoLinkCustomShapes(), a => a.excludeSalsaShapes = salsa.gameObject);
        // Name mode stores the name and sets the index to -1. Index mode below clears the name to
        // "" and stores the index, so the two fields never both select a shape.
        Enter(both, new RandomEyes3dSetCustomShape(), a => { a.shape = RandomEyes3dNameIndex.Shape.Name; a.shapeName = "smile"; a.shapeIndex = 4; });
        Assert.Equal("smile", shapes.customShapeName);
        Assert.Equal(-1, shapes.customShapeIndex);
        Enter(both, new RandomEyes3dSetCustomShapeDuration(), a => { a.shape = RandomEyes3dNameIndex.Shape.Index; a.shapeName = "smile"; a.shapeIndex = 2; a.duration = 3f; });
        Assert.Equal(new object[] { "", 2, 3f }, new object[] { shapes.customShapeName, shapes.customShapeIndex, shapes.customShapeDuration });
        Enter(both, new RandomEyes3dSetCustomShapeOverride(), a => { a.shape = RandomEyes3dNameIndex.Shape.Name; a.shapeName = "frown"; a.status = true; });
        // Overrides by index are keyed by the index as a string, "1". The 1.5 duration checked
        // later is not set by the test.
        Enter(both, new RandomEyes3dSetCustomShapeOverrideDuration(), a => { a.shape = RandomEyes3dSetCustomShapeOverrideDuration.Shape.Index; a.shapeIndex = 1; });
        Enter(both, new RandomEyes3dSetCustomShapeRandom(), a => a.status = true);
        Enter(both, new RandomEyes3dSetGroup(), a => { a.groupName = "brows"; a.status = true; });
        Enter(both, new RandomEyes3dSetGroupDuration(), a => { a.groupName = "cheeks"; a.duration = 2f; });
        // Auto-linking also sets excludeEyeShapes, and it stores the Salsa3D found on the given
        // object.
        Assert.True(shapes.autoLinked && shapes.excludeEyeShapes && shapes.excludeSalsaShapes == salsa && shapes.customShapeRandom);
        Assert.True(shapes.overrides["frown"].on);
        Assert.Equal(1.5f, shapes.overrides["1"].duration);
        Assert.True(shapes.groups["brows"].on);
        Assert.Equal(2f, shapes.groups["cheeks"].duration);
        // The eye instance stays at its defaults after every custom-shape action.
        Assert.False(eyes.autoLinked || eyes.customShapeRandom || eyes.overrides.Count > 0 || eyes.groups.Count > 0 || eyes.customShapeIndex != -1);

        GameObject single = new GameObject("single");
        RandomEyes3D only = single.AddComponent<RandomEyes3D>();
        // A lone instance without useCustomShapesOnly still takes custom-shape actions.
        Enter(single, new RandomEyes3dSetCustomShape(), a => { a.shape = RandomEyes3dNameIndex.Shape.Index; a.shapeIndex = 0; });
        Assert.Equal(0, only.customShapeIndex);
    }

    static Fsm LookSwitch(int position, bool none, out RandomEyesLookSwitch action)
    {
        Fsm fsm = new Fsm(new GameObject());
        action = fsm.AddAction(new RandomEyesLookSwitch());
        action.lookPosition = new FsmInt { Value = position, IsNone = none };
        // Left is listed twice with different events, so a result of only "left" proves that the
        // first match wins.
        action.compareTo = new[] { RandomEyesLook.Position.Up, RandomEyesLook.Position.Left, RandomEyesLook.Position.Left };
        action.eventName = new[] { new FsmEvent("up"), new FsmEvent("left"), new FsmEvent("left again") };
        fsm.Enter();
        return fsm;
    }

    [Fact]
    public void LookSwitchSendsTheFirstMatchOnlyAndNothingOnNoMatchOrNone()
    {
        Assert.Equal(new[] { "left" }, LookSwitch((int)RandomEyesLook.Position.Left, false, out _).EventsSent);
        Assert.Empty(LookSwitch((int)RandomEyesLook.Position.Right, false, out _).EventsSent);
        // With the position marked IsNone, no event is sent, yet the action still finishes.
        Assert.Empty(LookSwitch((int)RandomEyesLook.Position.Left, true, out RandomEyesLookSwitch finished).EventsSent);
        Assert.True(finished.Finished);

        Fsm fsm = new Fsm(new GameObject());
        RandomEyesLookTest test = fsm.AddAction(new RandomEyesLookTest());
        test.lookPosition = (int)RandomEyesLook.Position.Down;
        test.compareTo = RandomEyesLook.Position.Down;
        test.eventName = new FsmEvent("down");
        // With everyFrame set, the test action fires once on Enter and again on each Update, and
        // it never finishes.
        test.everyFrame = true;
        fsm.Enter();
        fsm.Update();
        Assert.Equal(new[] { "down", "down" }, fsm.EventsSent);
        Assert.False(test.Finished);
    }

    [Fact]
    public void ConvertGivesTheNameOrTheNumberAndEveryFrameKeepsItRunning()
    {
        Fsm fsm = new Fsm(new GameObject());
        RandomEyesConvertLookPositionToString convert = fsm.AddAction(new RandomEyesConvertLookPositionToString());
        convert.lookPosition = (int)RandomEyesLook.Position.UpRight;
        convert.stringVariable = new FsmString();
        fsm.Enter();
        Assert.Equal("UpRight", convert.stringVariable.Value);
        Assert.True(convert.Finished);

        convert.everyFrame = true;
        fsm.Enter();
        // The value changes after Enter, so only Update can pick it up. 42 is no named Position,
        // so enum formatting gives "42".
        convert.lookPosition.Value = 42;
        fsm.Update();
        Assert.Equal("42", convert.stringVariable.Value);
        Assert.False(convert.Finished);
    }

    [Fact]
    public void Salsa2dPlayAndPauseDriveTheAudio()
    {
        GameObject go = new GameObject("talker");
        // The Salsa2D actions control an AudioSource on the same object: play starts it, pause
        // stops it, and each finishes at once.
        go.AddComponent<Salsa2D>();
        AudioSource audio = go.AddComponent<AudioSource>();
        Assert.True(Enter(go, new Salsa2dPlay()).Finished);
        Assert.True(audio.isPlaying);
        Assert.True(Enter(go, new Salsa2dPause()).Finished);
        Assert.False(audio.isPlaying);
    }
}
