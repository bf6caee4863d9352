/*
 * PlayMaker action that, on entering its state, gives the RandomEyes2D component on the target
 * GameObject a new range of motion through SetRangeOfMotion, then finishes in the same step. The
 * component is looked up again on each entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the limit (one way) of eye movement in the visually available directions;
    /// Left-to-right or up/down or left-to-right/up/down.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes2D eye range of motion.")]
    public class RandomEyes2dSetRangeOfMotion : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Given directly to SetRangeOfMotion; this action applies no clamping or sign check.
        /// </summary>
        public FsmFloat rangeOfMotion;

        // cache
        private GameObject randomEyesObj;
        private RandomEyes2D randomEyes;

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

        private void DoAction() {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponent<RandomEyes2D>();
           
            // Skipped when the object lacks RandomEyes2D; Finish is still called afterwards.
            if (randomEyes) {
                randomEyes.SetRangeOfMotion(rangeOfMotion.Value);
            }
        }

    }

}
