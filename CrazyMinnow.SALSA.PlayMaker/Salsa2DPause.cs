/*
 * PlayMaker action that pauses the Salsa2D component on the target GameObject once per state entry
 * and then finishes. DoAction resolves the owner target, takes its first Salsa2D and calls Pause
 * only if one was found.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Pause Salsa2D audio clip.")]
    public class Salsa2dPause : FsmStateAction
    {
        /// <summary>
        /// A GameObject with a Salsa2D component.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(AudioSource))]
        [CheckForComponent(typeof(Salsa2D))]
        [Tooltip("A GameObject with a Salsa2D component.")]
        public FsmOwnerDefault gameObject;

        /// <summary>
        /// Filled on each run and cleared by Reset.
        /// </summary>
        private GameObject salsaObj;
        private Salsa2D salsa;

        public override void Reset()
        {
            gameObject = null;
            salsaObj = null;
            salsa = null;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        private void DoAction()
        {
            salsaObj = Fsm.GetOwnerDefaultTarget(gameObject);
            salsa = salsaObj.GetComponent<Salsa2D>();

            // Unity's object truth test skips the call when no Salsa2D is attached or it has been
            // destroyed.
            if (salsa)
            {
                salsa.Pause();
            }
        }
    }
}
