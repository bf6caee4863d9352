/*
 * PlayMaker action that, on entering its state, directs the eyes of the target's RandomEyes3D
 * components to a chosen preset position and then finishes. One component is always told to look.
 * With several, only the ones not flagged useCustomShapesOnly are, which keeps custom-shape
 * instances out of eye movement.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Looks the eyes to the specified position.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D look position.")]
    public class RandomEyes3dLook : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// An enum chosen in the action's settings, not an Fsm variable, so an FSM variable cannot
        /// change it; Reset leaves it as it is.
        /// </summary>
        public RandomEyesLook.Position lookPosition;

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
                    // A single component is told to look whatever its useCustomShapesOnly flag.
                    randomEyes[0].Look(lookPosition);
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // Custom-shapes-only components are skipped, so only eye instances move;
                        // with no eye instance among several, nothing moves.
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].Look(lookPosition);
                        }
                    }
                }
            }
        }

    }

}
