/*
 * PlayMaker state action that, when its state is entered, finds the RandomEyes2D component on the
 * chosen GameObject, passes it the speed value through SetBlendSpeed, and then finishes at once.
 * Nothing runs per frame, and the component is looked up again on every entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the speed delivery of eye movement between targets
    /// (speed of blend, when the eyes are moving).
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes2D eye movement speed.")]
    public class RandomEyes2dSetBlendSpeed : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        public FsmFloat speed;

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
            // The owner default resolves either to the FSM's own GameObject or to one set in the
            // action. The cached fields are overwritten here each time, so they only hold the
            // result of the last entry.
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponent<RandomEyes2D>();
           
            // Unity's object test is false for a missing or destroyed component; the call is then
            // skipped and the state still finishes.
            if (randomEyes) {
                randomEyes.SetBlendSpeed(speed.Value);
            }
        }

    }

}
