/*
 * PlayMaker action that, when its state is entered, turns random custom shapes on or off on the
 * RandomEyes3D components of the target GameObject and then finishes at once. OnEnter calls
 * DoAction, which resolves the owner target, gathers the RandomEyes3D components on it and passes
 * status to SetCustomShapeRandom. A single component is always used. When there are several, only
 * those flagged useCustomShapesOnly are changed, and components without that flag are left alone.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes3D random custom shapes.")]
    public class RandomEyes3dSetCustomShapeRandom : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Random custom shapes status; true=on, false=off.
        /// </summary>
        public FsmBool status = true;

        /// <summary>
        /// Both lookups are overwritten each time DoAction runs and cleared by Reset.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
            // Reset puts status back to on, matching its field default.
            status = true;
        }

        public override void OnEnter()
        {
            DoAction();
            // Finish is called right after a single DoAction, so the work happens once per state
            // entry and never per frame.
            Finish();
        }

        private void DoAction()
        {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                // A single component is changed whatever its useCustomShapesOnly flag is. An empty
                // array matches neither branch, so nothing happens.
                if (randomEyes.Length == 1)
                {
                    randomEyes[0].SetCustomShapeRandom(status.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        // Example: with two components where only the second has
                        // useCustomShapesOnly set, only the second receives the status.
                        if (randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetCustomShapeRandom(status.Value);
                        }
                    }
                }
            }
        }
    }
}
