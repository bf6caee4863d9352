/*
 * PlayMaker action that enables a named RandomEyes3D shape group for a set number of seconds, then
 * finishes in the same frame it started. DoAction resolves the owner target and calls the SetGroup
 * overload that takes a float duration instead of a bool status. Components are picked as in the
 * other custom-shape actions: a single one always, and when there are several, only those with
 * useCustomShapesOnly set. The action itself does not wait for the duration to pass.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable RandomEyes3D shape groups for a specified duration.")]
    public class RandomEyes3dSetGroupDuration : FsmStateAction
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
        /// Duration in seconds for a group to remain active.
        /// </summary>
        public FsmFloat duration = 1.5f;

        /// <summary>
        /// Lookup results, refilled on each run.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            // Clears the target and the cached lookups; groupName and duration keep their current
            // values.
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
        }

        public override void OnEnter()
        {
            DoAction();
            // Finish follows immediately, so the state can move on while the group is still active
            // for its duration.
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
                    // Example: with one component and duration 1.5, SetGroup is called once with
                    // groupName and 1.5. Both branches pass the same values and differ only in
                    // which components receive them.
                    randomEyes[0].SetGroup(groupName.Value, duration.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        if (randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetGroup(groupName.Value, duration.Value);
                        }
                    }
                }
            }
        }
    }
}
