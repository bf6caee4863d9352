/*
 * PlayMaker action that, on entering its state, gathers every RandomEyes3D on the target
 * GameObject and asks them to auto-link custom shapes. Eye shapes can optionally be left out, as
 * can the mouth shapes of a linked Salsa3D. When there is one component, it is always used; when
 * there are several, only those set to custom shapes only are linked. The action finishes in the
 * same step.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using CrazyMinnow.SALSA.SamplesActions;

namespace CrazyMinnow.SALSA.PlayMaker
{
    /// <summary>
    /// Auto-links custom shapes, optionally excluding eye and mouth shapes.
    /// </summary>
    [ActionCategory("SALSA with RandomEyes")]
    [Tooltip("Enable or disable RandomEyes3D random custom shapes.")]
    public class RandomEyes3dAutoLinkCustomShapes : FsmStateAction
    {
        [RequiredField]
        [Tooltip("A GameObject with a RandomEyes3D component.")]
        [CheckForComponent(typeof(RandomEyes3D))]
        public FsmOwnerDefault gameObject;
        [Tooltip("Check to exclude eye shapes from the custom shapes auto-link.")]
        public FsmBool excludeEyeShapes = true;
        [Tooltip("Link a GameObject with a Salsa3D component to exclude mouth shapes from the custom shapes auto-link.")]
        public FsmGameObject excludeSalsaShapes;

        // cache
        private GameObject randomEyesObj;
        /// <summary>
        /// Holds every RandomEyes3D on the object, since the loop below handles an object carrying
        /// more than one.
        /// </summary>
        private RandomEyes3D[] randomEyes;
        private GameObject salsaObj;
        private Salsa3D salsa;
        
        public override void Reset()
        {
            gameObject = null;
            randomEyesObj = null;
            randomEyes = null;
            excludeEyeShapes = true;
            excludeSalsaShapes = null;
        }

        public override void OnEnter()
        {
            DoAction();
            Finish();
        }

        private void DoAction() {
            randomEyesObj = Fsm.GetOwnerDefaultTarget(gameObject);
            randomEyes = randomEyesObj.GetComponents<RandomEyes3D>();
            // Optional: when it is empty, salsa is null and no mouth shapes are excluded.
            salsaObj = excludeSalsaShapes.Value;
            
            if (salsaObj) {
                // A GameObject without Salsa3D yields no component here, so no mouth shapes are
                // excluded.
                salsa = salsaObj.GetComponent<Salsa3D>();
            }
            else {
                // Cleared explicitly so that a Salsa3D found on an earlier entry is not reused
                // once the field is empty.
                salsa = null;
            }
           
            if (randomEyes != null) {
                // A lone component is linked whatever its useCustomShapesOnly setting.
                if (randomEyes.Length == 1) {
                    randomEyes[0].AutoLinkCustomShapes(excludeEyeShapes.Value, salsa);
                }
                else if (randomEyes.Length > 1) {
                    // For example, with one eye instance and one custom-shapes-only instance, only
                    // the second is linked, and the eye instance is left untouched.
                    for (int i = 0; i < randomEyes.Length; i++) {
                        if (randomEyes[i].useCustomShapesOnly) {
                            randomEyes[i].AutoLinkCustomShapes(excludeEyeShapes.Value, salsa);
                        }
                    }
                }
            }
        }

    }

}
