using UnityEngine;
using UnityEngine.Animations;

//manages aiming and parents objects that should be held in the hand to the aim
public class Aim_Musket : MonoBehaviour
{
    [SerializeField]
    private Transform aim_target;

    //constraints that are adjusted before reloading
    [SerializeField]
    private ParentConstraint[] constraints;

    //constraints that are adjusted by aimstrength
    [SerializeField]
    private ParentConstraint[] weightedConstraints;

    [SerializeField]
    private object_parenter parenter;

    //last stage of reloading can lock the adjustment to the rifle to prevent unwanted changes
    private bool locked = false;

    public void aimAt(Transform target)
    {
        // Only the position is copied, so later movement of target is not followed.
        aim_target.position = target.position;
    }

    public void aimAt(Vector3 position)
    {
        aim_target.position = position;
    }

    public Vector3 getCurrentPos()
    {
        return aim_target.position;
    }

    //reactivate constraints
    public void activateAim()
    {
        // Once lockdeactivatedAim has run, this always returns early; nothing here clears the lock
        // again.
        if (locked)
        {
            return;
        }
        foreach (ParentConstraint constraint in constraints)
        {
            constraint.constraintActive = true;
        }
        // Parent index 1 pairs with index 0 in deactivateAim; the two calls must keep using
        // matching slots.
        parenter.setParent(1);
    }

    //deactivate constraints and do not allow reactivation (because another soldier should take control)
    public void lockdeactivatedAim()
    {
        locked = true;
        deactivateAim();
    }

    //deactivate constraints
    public void deactivateAim()
    {
        foreach (ParentConstraint constraint in constraints)
        {
            constraint.constraintActive = false;
        }
        parenter.setParent(0);
    }

    //adjust the constraints affected by the aimstrength
    public void setWeight(float val)
    {
        foreach (ParentConstraint constraint in weightedConstraints)
        {
            // Only weightedConstraints take the weight; constraints keep theirs.
            constraint.weight = val;
        }
    }
}
