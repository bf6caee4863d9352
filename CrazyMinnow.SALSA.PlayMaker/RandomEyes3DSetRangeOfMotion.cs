/*
 * PlayMaker action that sets the RandomEyes3D eye range of motion from range once on state entry
 * and then finishes. DoAction resolves the owner target, reads all RandomEyes3D components from it
 * and calls SetRangeOfMotion. A lone component is always updated; when there are several, those
 * marked useCustomShapesOnly are skipped.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D eye range of motion.")]
    public class RandomEyes3dSetRangeOfMotion : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Range of motion amount.
        /// </summary>
        public FsmFloat range;

        /// <summary>
        /// Overwritten on each run; nothing carries over between entries.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            // range keeps its value through Reset; only the target and the lookups are cleared.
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
                if (randomEyes.Length == 1)
                {
                    // range.Value is passed through unchanged, with no scaling or limits applied
                    // here.
                    randomEyes[0].SetRangeOfMotion(range.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        // Skipping custom-shape-only components limits the change to the remaining
                        // components when several share the object.
                        if (!randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetRangeOfMotion(range.Value);
                        }
                    }
                }
            }
        }
    }
}
