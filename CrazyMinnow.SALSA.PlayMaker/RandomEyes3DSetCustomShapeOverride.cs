using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Turns one custom shape on or off, regardless of the other custom shapes, and finishes at
    /// once. The status value is passed straight to the component.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Activate or deactivate a RandomEyes3D custom shape regardless of the status of other custom shapes.")]
    public class RandomEyes3dSetCustomShapeOverride : FsmStateAction
    {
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
        public RandomEyes3dNameIndex.Shape shape;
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
        /// Specify the override status (true=active, false=inactive).
        /// </summary>
        public FsmBool status = true;

        /// <summary>
        /// Looked up again on each entry rather than cached across entries.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
            // Only status is restored to its default here. Blend speed and range of motion keep
            // their field initializers (5 and 100) only when the action is first created.
            status = true;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        /// <summary>
        /// With a single RandomEyes3D, it is always targeted. With several, only instances with
        /// useCustomShapesOnly set receive the override. With an empty array, no call is made.
        /// </summary>
        private void DoAction()
        {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                if (randomEyes.Length == 1)
                {
                    // Shape.Name uses shapeName; any other selection uses shapeIndex.
                    if (shape == RandomEyes3dNameIndex.Shape.Name)
                        randomEyes[0].SetCustomShapeOverride(shapeName.Value, blendSpeed.Value, rangeOfMotion.Value, status.Value);
                    else
                        randomEyes[0].SetCustomShapeOverride(shapeIndex.Value, blendSpeed.Value, rangeOfMotion.Value, status.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    // Components used for eye movement (flag clear) are skipped, so the override
                    // reaches only shape-driving instances.
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        if (randomEyes[i].useCustomShapesOnly)
                        {
                            if (shape == RandomEyes3dNameIndex.Shape.Name)
                                randomEyes[i].SetCustomShapeOverride(shapeName.Value, blendSpeed.Value, rangeOfMotion.Value, status.Value);
                            else
                                randomEyes[i].SetCustomShapeOverride(shapeIndex.Value, blendSpeed.Value, rangeOfMotion.Value, status.Value);
                        }
                    }
                }
            }
        }
    }
}
