using UnityEngine;

namespace GalriDex
{
    public class BasicMotionsRootmotionResetSMB : StateMachineBehaviour
    {
        // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Only animators with a BasicMotionsRootmotionReset component get their position
            // reset. Others are left unchanged.
            if (animator.GetComponent<BasicMotionsRootmotionReset>() != null)
            {
                animator.GetComponent<BasicMotionsRootmotionReset>().ResetPositionFromSMB();
            }
        }
    }
}
