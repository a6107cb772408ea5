/*
 * On each step, waits secondsDelay and then flips the step trigger on every collected Animator.
 * Animators are set in the Inspector or come from lists and GameObjects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationDelegator : Delegator
{
        [SerializeField] private List<Animator> animators = new List<Animator>();


        /// <summary>
        /// Argument 0 resets step_r and sets step_l; any other value does the reverse. This way a
        /// trigger still pending from the previous step can't fire late.
        /// </summary>
        public override IEnumerator invokeStep(int optionalArgument = 0)
        {
                yield return new WaitForSeconds(secondsDelay);

                foreach (Animator animator in animators) {
                        animator.ResetTrigger(optionalArgument == 0 ? "step_r" : "step_l");
                        animator.SetTrigger(optionalArgument == 0 ? "step_l" : "step_r");
                }
        }

        public void addAnimators(List<Animator> newAnimators)
        {
                animators.AddRange(newAnimators);
        }

        public void addAnimator(GameObject obj)
        {
                animators.Add(obj.GetComponent<Animator>());
        }

        public void addAnimators(List<GameObject> objs)
        {
                foreach (GameObject obj in objs) {
                        addAnimator(obj);
                }
        }
}
