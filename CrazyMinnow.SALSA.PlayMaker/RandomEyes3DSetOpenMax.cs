/*
 * PlayMaker action that limits how far RandomEyes3D lets the eyes open. It passes amount to
 * SetOpenMax once when the state is entered and finishes at once. The owner target is resolved and
 * its RandomEyes3D components are fetched. A single component is always updated; with several,
 * only those lacking useCustomShapesOnly are.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D max eye open size (0=max).")]
    public class RandomEyes3dSetOpenMax : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a RandomEyes3D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(RandomEyes3D))]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Max amount to restrict eye-opening amount; 0=max.
        /// </summary>
        public FsmFloat amount = 0f;

        /// <summary>
        /// Lookup cache, rewritten on each run.
        /// </summary>
        private GameObject randomEyesObj;
        private RandomEyes3D[] randomEyes;

        public override void Reset()
        {
            // amount keeps its value; only the target and the lookups are cleared.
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
                    // amount.Value is passed unchanged; no clamping or range check happens here.
                    randomEyes[0].SetOpenMax(amount.Value);
                }
                else if (randomEyes.Length > 1)
                {
                    for (int i = 0; i < randomEyes.Length; i++)
                    {
                        // Same inverted filter as the look-target action: components with
                        // useCustomShapesOnly set are skipped.
                        if (!randomEyes[i].useCustomShapesOnly)
                        {
                            randomEyes[i].SetOpenMax(amount.Value);
                        }
                    }
                }
            }
        }
    }
}
