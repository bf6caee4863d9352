/*
 * PlayMaker action that, on entering its state, makes one shape the current custom shape on the
 * target's RandomEyes3D components, choosing it by name or by index according to the shape
 * selector, then finishes. A single component is always updated. With several, only those set to
 * custom shapes only are updated, the reverse of the eye-related actions. Per the tooltips, a
 * blank name or an index of -1 selects None.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the specified shape as active in the Current Custom Shape field.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D current custom shape (disables all non-override shapes).")]
    public class RandomEyes3dSetCustomShape : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Decides which of the two fields below is read; the other is ignored on this entry.
        /// </summary>
        public RandomEyes3dNameIndex.Shape shape;
        /// <summary>
        /// Read only when the selector is Name.
        /// </summary>
        [Tooltip("Specify a shape name from the Current Custom Shape drop-down list, or leave blank to set None.")]
        public FsmString shapeName;
        /// <summary>
        /// Read only when the selector is anything other than Name.
        /// </summary>
        [Tooltip("Specify a shape index from the Current Custom Shape drop-down list, or -1 to set None.")]
        public FsmInt shapeIndex;

        // cache
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        private void DoAction()
        {
            randomEyesObj =  Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();
            
            if (randomEyes != null) {
                if (randomEyes.Length == 1) {
                    // Name routes to the string overload of SetCustomShape; every other selector
                    // value uses the int overload.
                    if (shape == RandomEyes3dNameIndex.Shape.Name) {
                        randomEyes[0].SetCustomShape(shapeName.Value);
                    }
                    else {
                        randomEyes[0].SetCustomShape(shapeIndex.Value);
                    }
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // Eye instances are skipped here. For example, with an eye component, a
                        // custom-shapes-only component and index 2, only the custom-shapes
                        // component receives SetCustomShape(2).
                        if (randomEyes[i].useCustomShapesOnly) {
                            if (shape == RandomEyes3dNameIndex.Shape.Name) {
                                randomEyes[i].SetCustomShape(shapeName.Value);
                            }
                            else {
                                randomEyes[i].SetCustomShape(shapeIndex.Value);
                            }
                        }
                    }
                }
            }
        }

    }
}
