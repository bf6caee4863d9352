/*
 * PlayMaker action that turns RandomEyes3D look target affinity on or off, applying status through
 * SetTargetAffinity once when the state starts and then finishing. DoAction resolves the owner
 * target and fetches its RandomEyes3D components. With exactly one component, that component is
 * set. With several, only those not flagged useCustomShapesOnly are set, and with none, nothing
 * happens.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes3D look target affinity (works like an attention span when tracking a target).")]
    public class RandomEyes3dSetTargetAffinity : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Target affinity status; true=on, false=off.
        /// </summary>
        public FsmBool status;

        /// <summary>
        /// Cached lookups, replaced by each DoAction.
        /// </summary>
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
            // Finish runs directly after DoAction and there is no OnUpdate, so affinity is set
            // once per entry.
            Finish();
        }

        private void DoAction()
        {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                if (randomEyes.Length == 1)
                {
                    // status.Value is read at call time, so a bound FSM variable supplies its
                    // current value.
                    randomEyes[0].SetTargetAffinity(status.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        // Same inverted filter as the other eye settings: custom-shape-only
                        // components are left alone.
                        if (!randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetTargetAffinity(status.Value);
                        }
                    }
                }
            }
        }
    }
}
