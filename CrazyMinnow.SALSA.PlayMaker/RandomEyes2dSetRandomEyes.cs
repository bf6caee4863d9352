/*
 * PlayMaker action that switches RandomEyes2D random eye movement on or off from a bool when its
 * state is entered, then finishes. The component is fetched from the target GameObject on every
 * entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Toggles random eye movements on and off.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes2D random eye movement.")]
    public class RandomEyes2dSetRandomEyes : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Passed unchanged to SetRandomEyes; per the tooltip, true enables random movement and
        /// false disables it.
        /// </summary>
        public FsmBool status;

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
           
            // This test is false when the GameObject has no RandomEyes2D or the component was
            // destroyed; the state then finishes with nothing changed.
            if (randomEyes) {
                randomEyes.SetRandomEyes(status.Value);
            }
        }

    }

}
