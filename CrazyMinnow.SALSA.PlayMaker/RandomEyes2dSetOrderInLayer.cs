/*
 * PlayMaker action that, when its state is entered, sets the sprite sorting order of one chosen
 * part of a RandomEyes2D character to the given integer, then finishes immediately.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Sets the order in layer for the specified eye part.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Set RandomEyes2D order in layer by character component.")]
    public class RandomEyes2dSetOrderInLayer : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes2D component.")]
        [CheckForComponent(typeof(RandomEyes2D))]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// A plain enum rather than an Fsm variable, so the part is fixed in the action's settings
        /// and cannot be driven by an FSM variable. Reset leaves it unchanged.
        /// </summary>
        public RandomEyes2D.SpriteRend part;
        public FsmInt orderInLayer;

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
           
            if (randomEyes) {
                // The part and the order go to SetOrderInLayer together. A missing component skips
                // this call, and the state still finishes.
                randomEyes.SetOrderInLayer(part, orderInLayer.Value);
            }
        }

    }
}
