/*
 * PlayMaker action that, when its state is entered, sets the look-target affinity percentage on
 * the target GameObject's RandomEyes3D components, then finishes in the same step. A single
 * component always receives the value. With several components, only those not set to custom
 * shapes only receive it. The components are looked up again on each entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Increasing values greater than 0 will push gaze persistence to work more like an attention span
    /// while tracking a target.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes3D look target affinity percentage (works like an attention span when tracking a target).")]
    public class RandomEyes3dSetAffinityPercentage : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// The inspector slider limits entry to the range 0 to 1, but a value fed from an FSM
        /// variable reaches SetAffinityPercentage without a check here. For example, 0.75 is passed
        /// as 0.75, not rescaled.
        /// </summary>
        [HasFloatSlider(0f, 1f)]
        public FsmFloat affinityPercentage;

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
            
            // An empty component array runs neither branch, so the state finishes with nothing
            // changed.
            if (randomEyes != null) {
                if (randomEyes.Length == 1) {
                    randomEyes[0].SetAffinityPercentage(affinityPercentage.Value);
                }
                else if (randomEyes.Length > 1) {
                    for (int i = 0; i < randomEyes.Length; i++) {
                        // Custom-shapes-only instances keep their own affinity; only eye instances
                        // are updated.
                        if (!randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].SetAffinityPercentage(affinityPercentage.Value);
                        }
                    }
                }
            }
        }

    }

}
