using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Toggles between a non-persistence and a persistence target affinity.
    /// Non-persistent means the eyes randomly move when set to a look target.
    /// Persistent means the eyes work like an attention span and will remain
    /// looking at the target longer.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes2D look target affinity (works like an attention span when tracking a target).")]
    public class RandomEyes2dSetTargetAffinity : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// True makes the gaze persist on the look target and false lets it keep wandering; read
        /// once on state entry.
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

        /// <summary>
        /// Sets affinity and finishes immediately; it does not set or need a look target itself.
        /// </summary>
        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        private void DoAction() {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponent<RandomEyes2D>();
           
            // Only a live component is updated; otherwise the action finishes with no effect.
            if (randomEyes) {
                randomEyes.SetTargetAffinity(status.Value);
            }
        }
    }
}
