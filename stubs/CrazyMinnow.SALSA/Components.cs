// Stand-in for the CrazyMinnow.SALSA face components that the FSM actions drive. Each setter keeps
// what it is given in a public field so a reader can see it; nothing is animated. Written from the
// actions' calls only.
using System.Collections.Generic;
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class RandomEyesLook
    {
        public enum Position { Forward, Up, Down, Left, Right, UpLeft, UpRight, DownLeft, DownRight }
    }

    /// <summary>A custom shape override or group setting: on or off, or on for a duration.</summary>
    public class ShapeSetting
    {
        public bool on;
        public float duration;
        public float blendSpeed;
        public float rangeOfMotion;
    }

    public class RandomEyes2D : MonoBehaviour
    {
        public enum SpriteRend { Eyes, Lids }

        public float blendSpeed, blinkDuration, rangeOfMotion;
        public bool blink, randomEyes, targetAffinity;
        public GameObject lookTarget;
        public Dictionary<SpriteRend, int> orderInLayer = new Dictionary<SpriteRend, int>();

        public void SetBlendSpeed(float speed) { blendSpeed = speed; }
        public void SetBlink(bool status) { blink = status; }
        public void SetBlinkDuration(float duration) { blinkDuration = duration; }
        public void SetLookTarget(GameObject target) { lookTarget = target; }
        public void SetOrderInLayer(SpriteRend part, int order) { orderInLayer[part] = order; }
        public void SetRandomEyes(bool status) { randomEyes = status; }
        public void SetRangeOfMotion(float range) { rangeOfMotion = range; }
        public void SetTargetAffinity(bool status) { targetAffinity = status; }
    }

    public class RandomEyes3D : MonoBehaviour
    {
        public bool useCustomShapesOnly;

        public RandomEyesLook.Position lookPosition;
        public float blinkedFor = -1, affinityPercentage, blendSpeed, blinkDuration, blinkSpeed, closeMax, openMax, rangeOfMotion;
        public bool blink, randomEyes, targetAffinity, customShapeRandom;
        public GameObject lookTarget;
        public bool autoLinked, excludeEyeShapes;
        public Salsa3D excludeSalsaShapes;
        /// <summary>The current custom shape by name ("" for none) or index (-1 for none), and how long it stays.</summary>
        public string customShapeName = "";
        public int customShapeIndex = -1;
        public float customShapeDuration;
        /// <summary>Overrides keyed by shape name or by index as text.</summary>
        public Dictionary<string, ShapeSetting> overrides = new Dictionary<string, ShapeSetting>();
        public Dictionary<string, ShapeSetting> groups = new Dictionary<string, ShapeSetting>();

        public void Look(RandomEyesLook.Position position) { lookPosition = position; }
        public void Blink(float duration) { blinkedFor = duration; }
        public void SetAffinityPercentage(float percentage) { affinityPercentage = percentage; }
        public void SetBlendSpeed(float speed) { blendSpeed = speed; }
        public void SetBlink(bool status) { blink = status; }
        public void SetBlinkDuration(float duration) { blinkDuration = duration; }
        public void SetBlinkSpeed(float speed) { blinkSpeed = speed; }
        public void SetCloseMax(float amount) { closeMax = amount; }
        public void SetOpenMax(float amount) { openMax = amount; }
        public void SetLookTarget(GameObject target) { lookTarget = target; }
        public void SetRandomEyes(bool status) { randomEyes = status; }
        public void SetRangeOfMotion(float range) { rangeOfMotion = range; }
        public void SetTargetAffinity(bool status) { targetAffinity = status; }
        public void SetCustomShapeRandom(bool status) { customShapeRandom = status; }

        public void AutoLinkCustomShapes(bool excludeEyes, Salsa3D salsa)
        {
            autoLinked = true;
            excludeEyeShapes = excludeEyes;
            excludeSalsaShapes = salsa;
        }

        public void SetCustomShape(string shapeName) { SetCustomShape(shapeName, 0); }
        public void SetCustomShape(int shapeIndex) { SetCustomShape(shapeIndex, 0); }
        public void SetCustomShape(string shapeName, float duration)
        {
            customShapeName = shapeName ?? "";
            customShapeIndex = -1;
            customShapeDuration = duration;
        }
        public void SetCustomShape(int shapeIndex, float duration)
        {
            customShapeIndex = shapeIndex;
            customShapeName = "";
            customShapeDuration = duration;
        }

        public void SetCustomShapeOverride(string shapeName, float blendSpeed, float rangeOfMotion, bool status)
        {
            overrides[shapeName] = new ShapeSetting { on = status, blendSpeed = blendSpeed, rangeOfMotion = rangeOfMotion };
        }
        public void SetCustomShapeOverride(int shapeIndex, float blendSpeed, float rangeOfMotion, bool status)
        {
            SetCustomShapeOverride(shapeIndex.ToString(), blendSpeed, rangeOfMotion, status);
        }
        public void SetCustomShapeOverride(string shapeName, float blendSpeed, float rangeOfMotion, float duration)
        {
            overrides[shapeName] = new ShapeSetting { on = true, duration = duration, blendSpeed = blendSpeed, rangeOfMotion = rangeOfMotion };
        }
        public void SetCustomShapeOverride(int shapeIndex, float blendSpeed, float rangeOfMotion, float duration)
        {
            SetCustomShapeOverride(shapeIndex.ToString(), blendSpeed, rangeOfMotion, duration);
        }

        public void SetGroup(string groupName, bool status) { groups[groupName] = new ShapeSetting { on = status }; }
        public void SetGroup(string groupName, float duration) { groups[groupName] = new ShapeSetting { on = true, duration = duration }; }
    }

    /// <summary>
    /// Salsa3D has no members in this stub and only serves as the type passed to
    /// AutoLinkCustomShapes, whereas the real component does lip sync from audio.
    /// </summary>
    public class Salsa3D : MonoBehaviour { }

    /// <summary>Play and Pause drive the AudioSource on the same object.</summary>
    public class Salsa2D : MonoBehaviour
    {
        public void Play() { AudioSource audio = GetComponent<AudioSource>(); if (audio) audio.Play(); }
        public void Pause() { AudioSource audio = GetComponent<AudioSource>(); if (audio) audio.Pause(); }
    }
}
