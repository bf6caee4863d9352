/*
 * PlayMaker action that starts playback on the Salsa2D component of the target GameObject once per
 * state entry and then finishes. DoAction resolves the owner target and calls Play on its first
 * Salsa2D when one exists.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CrazyMinnow.SALSA.PlayMaker
{
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Play Salsa2D audio clip.")]
    public class Salsa2dPlay : FsmStateAction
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
        /// Rewritten by each DoAction; no state is kept between entries.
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
            // Finish runs right after the call, so the state does not wait for the clip to end.
            Finish();
        }

        private void DoAction()
        {
            salsaObj = Fsm.GetOwnerDefaultTarget(gameObject);
            salsa = salsaObj.GetComponent<Salsa2D>();

            // The implicit bool conversion skips Play when the Salsa2D is missing or destroyed.
            if (salsa)
            {
                salsa.Play();
            }
        }
    }
}
