/*
 * Deactivates its own object after the base-layer animation finishes playing once.
 */
using UnityEngine;

public class AvatarScript : MonoBehaviour
{
    Animator animator;
    void Awake()
    {
        animator = this.gameObject.GetComponent<Animator>();
    }
    void Update()
    {
        // A normalizedTime past 1.0 means the current state has played one full cycle.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f && !animator.IsInTransition(0))
        {            
            this.gameObject.SetActive(false);
        }
    }
}
