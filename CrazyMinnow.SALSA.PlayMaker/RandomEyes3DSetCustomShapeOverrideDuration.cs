using System;
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Like the override action, but it passes a duration in place of an on/off status. It uses its
    /// own nested Shape enum instead of RandomEyes3dNameIndex.Shape.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Activate or deactivate a RandomEyes3D custom shape regardless of the status of other custom shapes for a specified duration.")]
    public class RandomEyes3dSetCustomShapeOverrideDuration : FsmStateAction
    {
        /// <summary>
        /// Serialized values in the inspector map to this enum's order. Reordering Name and Index
        /// would swap saved selections.
        /// </summary>
        public enum Shape
        {
            Name,
            Index
        };

        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Specify either a custom named shape to override, or a custom shape index.
        /// </summary>
        public Shape shape;
        /// <summary>
        /// Specify custom shape to override.
        /// </summary>
        public FsmString shapeName;
        /// <summary>
        /// Specify custom shape index to override.
        /// </summary>
        public FsmInt shapeIndex;
        /// <summary>
        /// Speed of the custom shape transition (in and out).
        /// </summary>
        public FsmFloat blendSpeed = 5f;
        /// <summary>
        /// Maximum value of the custom shape override.
        /// </summary>
        public FsmFloat rangeOfMotion = 100f;
        /// <summary>
        /// Duration in seconds for a custom shape override to remain active.
        /// </summary>
        public FsmFloat duration = 1.5f;

        /// <summary>
        /// Assigned fresh in DoAction on every entry.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
            duration = 1.5f;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        /// <summary>
        /// One component is always called. With more than one, only useCustomShapesOnly instances
        /// are called. With none, nothing is done.
        /// </summary>
        private void DoAction()
        {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                if (randomEyes.Length == 1)
                {
                    // Chooses between the name overload and the index overload.
                    if (shape == Shape.Name)
                        randomEyes[0].SetCustomShapeOverride(shapeName.Value, blendSpeed.Value, rangeOfMotion.Value, duration.Value);
                    else
                        randomEyes[0].SetCustomShapeOverride(shapeIndex.Value, blendSpeed.Value, rangeOfMotion.Value, duration.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    // Skips eye-movement instances so only custom-shape components react.
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        if (randomEyes[i].useCustomShapesOnly)
                        {
                            if (shape == Shape.Name)
                                randomEyes[i].SetCustomShapeOverride(shapeName.Value, blendSpeed.Value, rangeOfMotion.Value, duration.Value);
                            else
                                randomEyes[i].SetCustomShapeOverride(shapeIndex.Value, blendSpeed.Value, rangeOfMotion.Value, duration.Value);
                        }
                    }
                }
            }
        }
    }
}
