// The FSM host's part for 001: a character with face components, and states whose actions the FSM enters.
using System;
using CrazyMinnow.SALSA;
using CrazyMinnow.SALSA.PlayMaker;
using HutongGames.PlayMaker;
using UnityEngine;

static class SalsaExample
{
    public static void Run()
    {
        GameObject character = new GameObject("Character");
        RandomEyes3D eyes = character.AddComponent<RandomEyes3D>();
        // Two RandomEyes3D sit on one object, and only the second uses custom shapes only. The
        // loop after fsm3d.Enter prints both, showing which settings reached which instance.
        RandomEyes3D shapes = character.AddComponent<RandomEyes3D>();
        shapes.useCustomShapesOnly = true;
        GameObject sprite = new GameObject("Sprite");
        RandomEyes2D eyes2d = sprite.AddComponent<RandomEyes2D>();
        sprite.AddComponent<Salsa2D>();
        AudioSource audio = sprite.AddComponent<AudioSource>();
        // The target's name is read back through eyes2d.lookTarget once the look-target action has
        // run.
        GameObject target = new GameObject("Target");

        // A state on the 2D sprite: RandomEyes2D settings and Salsa2D.
        Fsm fsm2d = new Fsm(sprite);
        // AddAction returns the action with the type it was given, so a field can be set in the
        // same expression or the action kept in a typed variable.
        fsm2d.AddAction(new RandomEyes2dSetBlink()).status = true;
        fsm2d.AddAction(new RandomEyes2dSetLookTarget()).lookTarget = target;
        RandomEyes2dSetOrderInLayer order = fsm2d.AddAction(new RandomEyes2dSetOrderInLayer());
        order.part = RandomEyes2D.SpriteRend.Lids;
        order.orderInLayer = 3;
        fsm2d.AddAction(new Salsa2dPlay());
        fsm2d.Enter();
        Console.WriteLine("RandomEyes2D: blink " + eyes2d.blink + ", look target " + eyes2d.lookTarget.name + ", Lids order " + eyes2d.orderInLayer[RandomEyes2D.SpriteRend.Lids]);
        Console.WriteLine("Salsa2D: audio playing " + audio.isPlaying);

        // A state on the character with an eye instance and a custom-shapes instance.
        Fsm fsm3d = new Fsm(character);
        fsm3d.AddAction(new RandomEyes3dLook()).lookPosition = RandomEyesLook.Position.UpLeft;
        fsm3d.AddAction(new RandomEyes3dSetBlinkSpeed()).blinkSpeed = 4f;
        RandomEyes3dSetCustomShape shape = fsm3d.AddAction(new RandomEyes3dSetCustomShape());
        // Shape.Name makes the action use shapeName, "smile" here, rather than shapeIndex.
        shape.shape = RandomEyes3dNameIndex.Shape.Name;
        shape.shapeName = "smile";
        RandomEyes3dSetGroup group = fsm3d.AddAction(new RandomEyes3dSetGroup());
        group.groupName = "brows";
        group.status = true;
        fsm3d.Enter();
        foreach (RandomEyes3D r in new[] { eyes, shapes })
            Console.WriteLine("RandomEyes3D (custom shapes only " + r.useCustomShapesOnly + "): look " + r.lookPosition + ", blink speed " + r.blinkSpeed
                + ", custom shape '" + r.customShapeName + "', groups " + string.Join(",", r.groups.Keys));

        // Look-position events and conversion.
        Fsm fsmLook = new Fsm(character);
        RandomEyesLookSwitch lookSwitch = fsmLook.AddAction(new RandomEyesLookSwitch());
        // The int look position is checked against compareTo. compareTo and eventName both hold
        // two entries, given in matching order: Up with LookedUp and Left with LookedLeft.
        lookSwitch.lookPosition = (int)RandomEyesLook.Position.Left;
        lookSwitch.compareTo = new[] { RandomEyesLook.Position.Up, RandomEyesLook.Position.Left };
        lookSwitch.eventName = new[] { new FsmEvent("LookedUp"), new FsmEvent("LookedLeft") };
        RandomEyesConvertLookPositionToString convert = fsmLook.AddAction(new RandomEyesConvertLookPositionToString());
        convert.lookPosition = (int)RandomEyesLook.Position.Right;
        convert.stringVariable = new FsmString();
        // With everyFrame set, the conversion is meant to keep running after Enter, so
        // fsmLook.Update converts again after the value changes below.
        convert.everyFrame = true;
        fsmLook.Enter();
        Console.WriteLine("Look position as text: " + convert.stringVariable.Value);
        // 99 is not one of the positions used in this example, so the next print shows what the
        // action produces for such an int.
        convert.lookPosition.Value = 99;
        fsmLook.Update();
        Console.WriteLine("Look position 99 as text: " + convert.stringVariable.Value + " (still running: " + !convert.Finished + ")");
        // EventsSent lists the events that the switch sent during Enter and Update.
        Console.WriteLine("Events sent: " + string.Join(", ", fsmLook.EventsSent));
    }
}
