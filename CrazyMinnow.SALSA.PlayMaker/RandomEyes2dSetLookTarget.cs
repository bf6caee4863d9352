/*
 * PlayMaker action that, on entering its state, hands the GameObject held in lookTarget to the
 * target's RandomEyes2D through SetLookTarget and then finishes in the same step.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets a look target to which the eyes can be directed.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes2D look target (for eye tracking).")]
    public class RandomEyes2dSetLookTarget : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Its Value is passed to SetLookTarget as it stands, with no check in this action for an
        /// empty reference.
        /// </summary>
        public FsmGameObject lookTarget;

        // cache
        private GameObject randomEyesObj;
        private RandomEyes2D randomEyes;

        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
            // Unlike the other RandomEyes2D setters, Reset also clears the look target field here.
            lookTarget = null;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        private void DoAction() {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponent<RandomEyes2D>();
           
            // A missing or destroyed RandomEyes2D skips the call, and the state still finishes.
            if (randomEyes) {
                randomEyes.SetLookTarget(lookTarget.Value);
            }
        }
    }
}
