using UnityEngine;

//parents and unparents a given object to a given game object when needed. curved parenting then defines how the object should move while in or out of hand.
public class object_parenter : MonoBehaviour
{
    [SerializeField]
    private GameObject obj;
    [SerializeField]
    private Transform[] parent;

    [SerializeField]
    private int currentParent;

    [SerializeField]
    private bool initialize;

    private void Start()
    {
        // currentParent is only applied at start when initialize is set; otherwise the scene
        // placement stays.
        if (initialize)
            setParent(currentParent);
    }
    public void setParent(int index)
    {
        // With worldPositionStays false, the local pose is kept, so the object snaps into the new
        // parent's frame. index must be within parent.
        obj.transform.SetParent(parent[index], false);
    }

    public void switchParent()
    {
        // Cycles through all parents and wraps back to 0.
        currentParent = (currentParent + 1) % parent.Length;
        setParent(currentParent);
    }
}
