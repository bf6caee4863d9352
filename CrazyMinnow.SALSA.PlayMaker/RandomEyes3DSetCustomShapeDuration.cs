using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Applies a custom shape for a set time to the target's RandomEyes3D components, then finishes
    /// in the same frame.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D current custom shape for a specified duration (disables all non-override shapes).")]
    public class RandomEyes3dSetCustomShapeDuration : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;

        /// <summary>
        /// Specify either a custom named shape to set, or a custom shape index.
        /// </summary>
        public RandomEyes3dNameIndex.Shape shape;

        /// <summary>
        /// Specify a shape name from the Current Custom Shape drop-down list, or leave
        /// blank to set None.
        /// </summary>
        [Tooltip("Specify a shape name from the Current Custom Shape drop-down list, or leave blank to set None.")]
        public FsmString shapeName;

        /// <summary>
        /// Specify a shape index from the Current Custom Shape drop-down list, or -1 to
        /// set None.
        /// </summary>
        [Tooltip("Specify a shape index from the Current Custom Shape drop-down list, or -1 to set None.")]
        public FsmInt shapeIndex;

        /// <summary>
        /// Duration in seconds for a custom shape to remain active.
        /// </summary>
        public FsmFloat duration = 1.5f;

        /// <summary>
        /// Refilled on every entry, so a changed owner or component set is picked up each time the
        /// state runs.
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
        /// With one component, it gets the call whatever its useCustomShapesOnly flag. With
        /// several, only those flagged useCustomShapesOnly get it, so an eye-movement instance on
        /// the same object is left alone. With none, nothing happens.
        /// </summary>
        private void DoAction()
        {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                if (randomEyes.Length == 1)
                {
                    // The shape field picks which overload runs: by name, or by index.
                    if (shape == RandomEyes3dNameIndex.Shape.Name)
                        randomEyes[0].SetCustomShape(shapeName.Value, duration.Value);
                    else
                        randomEyes[0].SetCustomShape(shapeIndex.Value, duration.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    // On a character split into an eye instance and a custom-shape instance, only
                    // the custom-shape one changes.
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        if (randomEyes[i].useCustomShapesOnly)
                        {
                            if (shape == RandomEyes3dNameIndex.Shape.Name)
                                randomEyes[i].SetCustomShape(shapeName.Value, duration.Value);
                            else
                                randomEyes[i].SetCustomShape(shapeIndex.Value, duration.Value);
                        }
                    }
                }
            }
        }
    }
}
