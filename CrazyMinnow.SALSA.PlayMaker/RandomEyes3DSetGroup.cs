/*
 * PlayMaker action that switches a named RandomEyes3D shape group on or off, once per state entry,
 * and then finishes. DoAction looks up the owner target, fetches all its RandomEyes3D components
 * and calls SetGroup with groupName and status. A lone component is always updated. When there are
 * several, only those with useCustomShapesOnly set receive the call.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes3D shape groups.")]
    public class RandomEyes3dSetGroup : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Name of group to toggle.
        /// </summary>
        public FsmString groupName;
        /// <summary>
        /// Group status; true=on, false=off.
        /// </summary>
        public FsmBool status = true;

        /// <summary>
        /// Both lookups are overwritten on every DoAction, so no lookup carries over between state
        /// entries.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            // Only the target and the cached lookups are cleared here; groupName and status keep
            // their current values.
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
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();

            if (randomEyes != null)
            {
                // Length 1 takes the unfiltered path. Length 0 skips both branches, so the action
                // does nothing.
                if (randomEyes.Length == 1)
                {
                    randomEyes[0].SetGroup(groupName.Value, status.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        // A second RandomEyes3D on the same object without useCustomShapesOnly set
                        // is skipped, so the group call reaches only custom-shape components.
                        if (randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetGroup(groupName.Value, status.Value);
                        }
                    }
                }
            }
        }
    }
}
